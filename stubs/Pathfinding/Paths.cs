// Stand-in for the A* Pathfinding Project (namespace Pathfinding): paths and the search that fills
// them. An ABPath runs A* over the graph's nodes from the node nearest its start to the node
// nearest its end, then keeps only the waypoints a straight walk cannot skip.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	public abstract class Path {
		/// <summary>The waypoints, from the start point to the end point.</summary>
		public List<Vector3> vectorPath;
		public OnPathDelegate callback;
		public PathCompleteState CompleteState;
		/// <summary>The extra cost of entering a node, by the node's tag (in thousandths of a unit).</summary>
		public int[] tagPenalties = new int[0];

		public bool error => CompleteState == PathCompleteState.Error;

		public void Error() {
			CompleteState = PathCompleteState.Error;
		}

		internal abstract void Calculate(AstarPath astar);
	}

	/// <summary>Tells the search whether a node ends the path.</summary>
	public abstract class PathEndingCondition {
		public abstract bool TargetFound(PathNode node);
	}

	public class ABPath : Path {
		public Vector3 startPoint, endPoint;
		public GraphNode startNode, endNode;
		public PathEndingCondition endingCondition;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback) {
			ABPath p = new ABPath { startPoint = start, endPoint = end, callback = callback };
			p.endingCondition = new ABPathEndingCondition(p);
			return p;
		}

		internal override void Calculate(AstarPath astar) {
			NNInfo start = astar.GetNearest(startPoint, NNConstraint.Walkable), end = astar.GetNearest(endPoint, NNConstraint.Walkable);
			startNode = start.node;
			endNode = end.node;
			if (startNode == null || endNode == null) {
				Error();
				return;
			}
			if (startNode.Graph != endNode.Graph) {
				Error();
				return;
			}
			startPoint = start.clampedPosition;
			endPoint = end.clampedPosition;

			PathNode found = Search();
			if (found == null) {
				Error();
				return;
			}
			// The nodes the path crosses.
			List<GraphNode> path = new List<GraphNode>();
			for (PathNode n = found; n != null; n = n.parent) path.Insert(0, n.node);

			List<Vector3> points = new List<Vector3> { startPoint };
			for (int i = 1; i < path.Count - 1; i++) points.Add((Vector3)path[i].position);
			points.Add(endPoint);
			vectorPath = Straighten(points, startNode.Graph as IRaycastableGraph);
			CompleteState = PathCompleteState.Complete;
		}

		PathNode Search() {
			Dictionary<GraphNode, PathNode> seen = new Dictionary<GraphNode, PathNode>();
			PriorityQueue<PathNode, float> open = new PriorityQueue<PathNode, float>();
			PathNode first = new PathNode { node = startNode, H = Distance(startNode, endPoint) };
			seen[startNode] = first;
			open.Enqueue(first, first.F);
			while (open.TryDequeue(out PathNode current, out float _)) {
				if (current.closed) continue;
				current.closed = true;
				if (endingCondition.TargetFound(current)) return current;
				current.node.GetConnections(other => {
					if (!other.Walkable) return;
					float g = current.G + Distance(current.node, (Vector3)other.position) + Penalty(other) / (float)Int3.Precision;
					if (!seen.TryGetValue(other, out PathNode next)) {
						next = new PathNode { node = other, H = Distance(other, endPoint) };
						seen[other] = next;
					}
					else if (next.closed || g >= next.G) return;
					next.G = g;
					next.parent = current;
					open.Enqueue(next, next.F);
				});
			}
			return null;
		}

		int Penalty(GraphNode node) => node.Tag < tagPenalties.Length ? tagPenalties[node.Tag] : 0;

		static float Distance(GraphNode node, Vector3 point) {
			Vector3 p = (Vector3)node.position;
			return new Vector2(p.x - point.x, p.z - point.z).magnitude;
		}

		/// <summary>From each kept waypoint, goes straight to the farthest later one that a linecast reaches.</summary>
		static List<Vector3> Straighten(List<Vector3> points, IRaycastableGraph graph) {
			if (graph == null) return points;
			List<Vector3> kept = new List<Vector3> { points[0] };
			for (int from = 0, to; from < points.Count - 1; from = to) {
				to = from + 1;
				while (to + 1 < points.Count && !graph.Linecast(points[from], points[to + 1], null, out GraphHitInfo _)) to++;
				kept.Add(points[to]);
			}
			return kept;
		}
	}
}
