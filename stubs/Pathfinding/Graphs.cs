// Stand-in for the A* Pathfinding Project (namespace Pathfinding): graphs, nearest-node queries
// and linecasts. A map's navmesh lives in its scene, which is not here, so RecastGraph is a plain
// flat navmesh: a grid of triangles over its bounds, open ground unless graph updates mark nodes
// unwalkable.
using System;
using UnityEngine;

namespace Pathfinding {
	public abstract class NavGraph {
		public abstract void Scan();
		public abstract void GetNodes(NodeDelegate del);
		public abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint);
	}

	public interface INavmesh {
	}

	public interface IRaycastableGraph {
		/// <summary>True when the segment leaves the walkable ground; hit then tells where, and along which edge.</summary>
		bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit);
		NNInfo GetNearest(Vector3 position, NNConstraint constraint);
		bool ContainsPoint(TriangleMeshNode node, Vector3 point);
	}

	public struct GraphHitInfo {
		public Vector3 point;
		public Vector3 tangent;
		public GraphNode node;
	}

	public struct NNInfo {
		public GraphNode node;
		public Vector3 clampedPosition;

		public NNInfo(GraphNode node, Vector3 clampedPosition) {
			this.node = node;
			this.clampedPosition = clampedPosition;
		}
	}

	/// <summary>Which nodes a nearest-node query may return.</summary>
	public class NNConstraint {
		public bool constrainWalkability = true;
		public bool walkable = true;

		public static NNConstraint Default => new NNConstraint();
		public static NNConstraint Walkable => new NNConstraint();
		public static NNConstraint None => new NNConstraint { constrainWalkability = false };

		public virtual bool Suitable(GraphNode node) => !constrainWalkability || node.Walkable == walkable;
	}

	public class RecastGraph : NavGraph, INavmesh, IRaycastableGraph {
		/// <summary>The ground the graph covers, on the plane y = forcedBoundsCenter.y.</summary>
		public Vector3 forcedBoundsCenter = Vector3.zero;
		public Vector3 forcedBoundsSize = new Vector3(200, 10, 200);
		public float cellSize = 2;
		public TriangleMeshNode[] nodes = new TriangleMeshNode[0];

		int cellsX, cellsZ;
		float minX, minZ;

		/// <summary>
		/// Each square cell holds two triangles split along its diagonal: node 2i below it, node
		/// 2i + 1 above it, counter-clockwise seen from above.
		/// </summary>
		public override void Scan() {
			cellsX = Math.Max(1, (int)Math.Ceiling(forcedBoundsSize.x / cellSize));
			cellsZ = Math.Max(1, (int)Math.Ceiling(forcedBoundsSize.z / cellSize));
			minX = forcedBoundsCenter.x - cellsX * cellSize / 2;
			minZ = forcedBoundsCenter.z - cellsZ * cellSize / 2;
			nodes = new TriangleMeshNode[cellsX * cellsZ * 2];
			for (int z = 0; z < cellsZ; z++) {
				for (int x = 0; x < cellsX; x++) {
					int i = (z * cellsX + x) * 2;
					nodes[i] = new TriangleMeshNode(this, i, Corner(x, z), Corner(x + 1, z), Corner(x + 1, z + 1));
					nodes[i + 1] = new TriangleMeshNode(this, i + 1, Corner(x, z), Corner(x + 1, z + 1), Corner(x, z + 1));
				}
			}
			for (int z = 0; z < cellsZ; z++) {
				for (int x = 0; x < cellsX; x++) {
					TriangleMeshNode below = nodes[(z * cellsX + x) * 2], above = nodes[(z * cellsX + x) * 2 + 1];
					below.connections[0] = Node(x, z - 1, 1);
					below.connections[1] = Node(x + 1, z, 1);
					below.connections[2] = above;
					above.connections[0] = below;
					above.connections[1] = Node(x, z + 1, 0);
					above.connections[2] = Node(x - 1, z, 0);
				}
			}
		}

		Int3 Corner(int x, int z) => (Int3)new Vector3(minX + x * cellSize, forcedBoundsCenter.y, minZ + z * cellSize);

		TriangleMeshNode Node(int x, int z, int half) => x < 0 || z < 0 || x >= cellsX || z >= cellsZ ? null : nodes[(z * cellsX + x) * 2 + half];

		public override void GetNodes(NodeDelegate del) {
			foreach (TriangleMeshNode node in nodes) del(node);
		}

		/// <summary>
		/// Searches outwards from the cell under the position, ring by ring, until no nearer node
		/// can lie in the next ring.
		/// </summary>
		public override NNInfo GetNearest(Vector3 position, NNConstraint constraint) {
			if (constraint == null) constraint = NNConstraint.None;
			int cx = Mathf.Clamp((int)Math.Floor((position.x - minX) / cellSize), 0, cellsX - 1);
			int cz = Mathf.Clamp((int)Math.Floor((position.z - minZ) / cellSize), 0, cellsZ - 1);
			NNInfo best = new NNInfo();
			float bestSqrDist = float.PositiveInfinity;
			for (int r = 0; r <= Math.Max(cellsX, cellsZ) && (r - 1) * cellSize * (r - 1) * cellSize <= bestSqrDist; r++) {
				for (int z = cz - r; z <= cz + r; z++) {
					for (int x = cx - r; x <= cx + r; x++) {
						if (Math.Max(Math.Abs(x - cx), Math.Abs(z - cz)) != r || Node(x, z, 0) == null) continue;
						for (int half = 0; half < 2; half++) {
							TriangleMeshNode node = Node(x, z, half);
							if (!constraint.Suitable(node)) continue;
							Vector3 point = ClosestPointOnNode(node, position);
							float sqrDist = (point.x - position.x) * (point.x - position.x) + (point.z - position.z) * (point.z - position.z);
							if (sqrDist < bestSqrDist) {
								bestSqrDist = sqrDist;
								best = new NNInfo(node, point);
							}
						}
					}
				}
			}
			return best;
		}

		public bool ContainsPoint(TriangleMeshNode node, Vector3 point) {
			for (int i = 0; i < 3; i++) {
				Vector2 a = XZ(node.GetVertex(i)), b = XZ(node.GetVertex((i + 1) % 3));
				if (Cross(b - a, new Vector2(point.x, point.z) - a) < -1e-5f) return false;
			}
			return true;
		}

		/// <summary>The point of the triangle nearest to position, on the graph's plane.</summary>
		Vector3 ClosestPointOnNode(TriangleMeshNode node, Vector3 position) {
			Vector2 p = new Vector2(position.x, position.z), best = p;
			if (!ContainsPoint(node, position)) {
				float bestSqrDist = float.PositiveInfinity;
				for (int i = 0; i < 3; i++) {
					Vector2 a = XZ(node.GetVertex(i)), edge = XZ(node.GetVertex((i + 1) % 3)) - a;
					Vector2 q = a + edge * AstarMath.Clamp01(Vector2.Dot(p - a, edge) / edge.sqrMagnitude);
					if ((q - p).sqrMagnitude < bestSqrDist) {
						bestSqrDist = (q - p).sqrMagnitude;
						best = q;
					}
				}
			}
			return new Vector3(best.x, forcedBoundsCenter.y, best.y);
		}

		/// <summary>
		/// Walks the triangles the segment crosses, from the hint (or the node under start) on, and
		/// stops at the first edge that leads off the graph or into an unwalkable node.
		/// </summary>
		public bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit) {
			hit = new GraphHitInfo { point = end };
			TriangleMeshNode node = hint as TriangleMeshNode ?? GetNearest(start, NNConstraint.None).node as TriangleMeshNode;
			if (node == null) return false;
			if (!ContainsPoint(node, start)) {
				Vector3 onNode = ClosestPointOnNode(node, start);
				start = new Vector3(onNode.x, start.y, onNode.z);
			}
			if (!node.Walkable) {
				hit.point = start;
				hit.node = node;
				return true;
			}
			Vector2 s = new Vector2(start.x, start.z), d = new Vector2(end.x, end.z) - s;
			TriangleMeshNode previous = null;
			for (int steps = 0; steps < nodes.Length && !ContainsPoint(node, end); steps++) {
				int exit = -1;
				float exitT = -1;
				for (int i = 0; i < 3; i++) {
					if (node.connections[i] != null && node.connections[i] == previous) continue;
					Vector2 a = XZ(node.GetVertex(i)), edge = XZ(node.GetVertex((i + 1) % 3)) - a;
					float denom = Cross(d, edge);
					if (Math.Abs(denom) < 1e-9f) continue;
					float t = Cross(a - s, edge) / denom, u = Cross(a - s, d) / denom;
					if (t >= -1e-5f && t <= 1 + 1e-5f && u >= -1e-5f && u <= 1 + 1e-5f && t > exitT) {
						exit = i;
						exitT = t;
					}
				}
				if (exit < 0) return false;
				TriangleMeshNode next = node.connections[exit];
				if (next == null || !next.Walkable) {
					hit.point = start + (end - start) * exitT;
					hit.tangent = (Vector3)node.GetVertex((exit + 1) % 3) - (Vector3)node.GetVertex(exit);
					hit.node = node;
					return true;
				}
				previous = node;
				node = next;
			}
			return false;
		}

		static Vector2 XZ(Int3 i) {
			Vector3 v = (Vector3)i;
			return new Vector2(v.x, v.z);
		}

		static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
	}
}
