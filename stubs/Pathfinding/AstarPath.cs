// Stand-in for the A* Pathfinding Project's AstarPath component: the scene's pathfinding core. It
// holds the graphs (a plain RecastGraph unless the start sets others), answers nearest-node queries,
// applies graph updates at once and calculates the paths that seekers ask for at once.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour {
	public static AstarPath active;

	public NavGraph[] graphs;

	void Awake() {
		active = this;
		if (graphs == null || graphs.Length == 0) graphs = new NavGraph[] { new RecastGraph() };
		Scan();
	}

	void OnDestroy() {
		if (active == this) active = null;
	}

	/// <summary>Builds every graph's nodes again, dropping earlier graph updates.</summary>
	public void Scan() {
		foreach (NavGraph graph in graphs) graph.Scan();
	}

	public NNInfo GetNearest(Vector3 position) => GetNearest(position, NNConstraint.Default);

	public NNInfo GetNearest(Vector3 position, NNConstraint constraint) => GetNearest(position, constraint, null);

	/// <summary>The nearest suitable node of all graphs; the hint only speeds up the real library's search.</summary>
	public NNInfo GetNearest(Vector3 position, NNConstraint constraint, GraphNode hint) {
		NNInfo best = new NNInfo();
		float bestSqrDist = float.PositiveInfinity;
		foreach (NavGraph graph in graphs) {
			NNInfo nearest = graph.GetNearest(position, constraint);
			if (nearest.node == null) continue;
			Vector3 offset = nearest.clampedPosition - position;
			offset.y = 0;
			if (offset.sqrMagnitude < bestSqrDist) {
				bestSqrDist = offset.sqrMagnitude;
				best = nearest;
			}
		}
		return best;
	}

	/// <summary>Applies the update to the nodes it names by index.</summary>
	public void UpdateGraphs(GraphUpdateObject ob) {
		if (ob.NodesToUpdate == null) return;
		HashSet<int> indices = new HashSet<int>(ob.NodesToUpdate);
		foreach (NavGraph graph in graphs)
			graph.GetNodes(node => {
				if (indices.Contains(node.NodeIndex)) ob.Apply(node);
			});
	}

	/// <summary>Calculates the path now and hands it to its callback.</summary>
	public static void StartPath(Path p) {
		if (active == null) p.Error();
		else p.Calculate(active);
		if (p.callback != null) p.callback(p);
	}
}
