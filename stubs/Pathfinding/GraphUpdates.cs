// Stand-in for the A* Pathfinding Project's graph updates: a GraphUpdateObject changes the
// walkability and tag of the nodes it names; a GraphUpdateScene component does so for the nodes
// inside its polygon.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	public class GraphUpdateObject {
		/// <summary>The indices of the nodes to change.</summary>
		public int[] NodesToUpdate;
		public bool modifyWalkability;
		public bool setWalkability;
		public bool modifyTag;
		public int setTag;

		public virtual void Apply(GraphNode node) {
			if (modifyWalkability) node.Walkable = setWalkability;
			if (modifyTag) node.Tag = (uint)setTag;
		}
	}

	public class GraphUpdateScene : MonoBehaviour {
		/// <summary>The polygon's corners, in world space.</summary>
		public Vector3[] points = new Vector3[0];
		public bool setWalkability;

		public Vector2[] points2D {
			get {
				Vector2[] result = new Vector2[points.Length];
				for (int i = 0; i < points.Length; i++) result[i] = new Vector2(points[i].x, points[i].z);
				return result;
			}
		}

		/// <summary>Sets the walkability of every node whose centre lies inside the polygon.</summary>
		public void Apply(AstarPath active) {
			Vector2[] poly = points2D;
			List<int> inside = new List<int>();
			foreach (NavGraph graph in active.graphs)
				graph.GetNodes(node => {
					Vector3 p = (Vector3)node.position;
					if (Contains(poly, new Vector2(p.x, p.z))) inside.Add(node.NodeIndex);
				});
			active.UpdateGraphs(new GraphUpdateObject { NodesToUpdate = inside.ToArray(), modifyWalkability = true, setWalkability = setWalkability });
		}

		static bool Contains(Vector2[] poly, Vector2 p) {
			bool inside = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
				if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
					inside = !inside;
			return inside;
		}
	}
}
