// Stand-in for the A* Pathfinding Project (namespace Pathfinding): the nodes of a graph, the
// integer coordinates they are stored in, the per-search node data and the math helpers the
// scripts call.
using System;
using UnityEngine;

namespace Pathfinding {
	/// <summary>A position in thousandths of a unit.</summary>
	public struct Int3 {
		public const int Precision = 1000;

		public int x, y, z;

		public Int3(int x, int y, int z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static explicit operator Vector3(Int3 i) => new Vector3(i.x / (float)Precision, i.y / (float)Precision, i.z / (float)Precision);
		public static explicit operator Int3(Vector3 v) => new Int3((int)Math.Round(v.x * Precision), (int)Math.Round(v.y * Precision), (int)Math.Round(v.z * Precision));
	}

	public static class AstarMath {
		public static float Clamp01(float a) => a < 0 ? 0 : a > 1 ? 1 : a;

		/// <summary>
		/// How far along lineStart-lineEnd the point nearest to point lies: 0 at the start, 1 at
		/// the end, outside 0..1 beyond them.
		/// </summary>
		public static float NearestPointFactor(Vector3 lineStart, Vector3 lineEnd, Vector3 point) {
			Vector3 line = lineEnd - lineStart;
			float sqrLength = line.sqrMagnitude;
			return sqrLength == 0 ? 0 : Vector3.Dot(point - lineStart, line) / sqrLength;
		}
	}

	/// <summary>How far a scan has come.</summary>
	public struct Progress {
	}

	public abstract class GraphNode {
		/// <summary>The node's index in its graph, the number GraphUpdateObject.NodesToUpdate names.</summary>
		public int NodeIndex;
		public NavGraph Graph;
		public bool Walkable = true;
		public uint Tag;
		public Int3 position;

		public abstract void GetConnections(NodeDelegate del);
	}

	/// <summary>A triangle of a navmesh; connection i lies across the edge from vertex i to vertex i + 1.</summary>
	public class TriangleMeshNode : GraphNode {
		public Int3 v0, v1, v2;
		public TriangleMeshNode[] connections = new TriangleMeshNode[3];

		public TriangleMeshNode(NavGraph graph, int index, Int3 v0, Int3 v1, Int3 v2) {
			Graph = graph;
			NodeIndex = index;
			this.v0 = v0;
			this.v1 = v1;
			this.v2 = v2;
			position = new Int3((v0.x + v1.x + v2.x) / 3, (v0.y + v1.y + v2.y) / 3, (v0.z + v1.z + v2.z) / 3);
		}

		public Int3 GetVertex(int i) => i == 0 ? v0 : i == 1 ? v1 : v2;

		public override void GetConnections(NodeDelegate del) {
			foreach (TriangleMeshNode other in connections)
				if (other != null) del(other);
		}
	}

	/// <summary>What one search knows of a node: its cost so far, its estimate to the end and where it came from.</summary>
	public class PathNode {
		public GraphNode node;
		public PathNode parent;
		public float G, H;
		public bool closed;

		public float F => G + H;
	}
}
