// Stand-in for the A* Pathfinding Project's Seeker component: asks AstarPath for a path from one
// point to another and hands the result to the callback, or else to pathCallback, where movement
// scripts listen.
using Pathfinding;
using UnityEngine;

public class Seeker : MonoBehaviour {
	/// <summary>The extra cost of entering a node, by the node's tag.</summary>
	public int[] tagPenalties = new int[32];

	public OnPathDelegate pathCallback;

	public Path StartPath(Vector3 start, Vector3 end) => StartPath(start, end, null);

	public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback) {
		ABPath p = ABPath.Construct(start, end, callback ?? pathCallback);
		p.tagPenalties = (int[])tagPenalties.Clone();
		AstarPath.StartPath(p);
		return p;
	}
}
