/*
 * Moves the object through the waypoints in straight steps of speed units per frame, turning to
 * face each new waypoint. After the last one it jumps back to the first and repeats. Subclasses
 * hook Awake, Update and Reset.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathViewer : MonoBehaviour
{
	public float speed = 0.05F;
	public List<Vector3> waypoints;
	
	/// <summary>
	/// Until the first Reset this is 0, so the object first travels from wherever it is to waypoint
	/// 0.
	/// </summary>
	protected int waypointId;
	protected Transform trans;
	
	protected virtual void Awake()
	{
		if (waypoints == null)
		{
			waypoints = new List<Vector3>();
		}
		
		trans = transform;
	}
	
	protected virtual void Update()
	{
		if (waypoints.Count < 2)
		{
			return;
		}

		Vector3 nextWayPoint = waypoints[waypointId];
		Vector3 direction = nextWayPoint - trans.position;
		
		// Within one step of the target (under 0.05 units at the default speed) the next waypoint
		// is taken, and the move below already heads toward it.
		if (direction.sqrMagnitude < (speed * speed) )
		{
			++waypointId;
			if (waypointId >= waypoints.Count)
			{
				Reset();
				return;
			}
			else
			{
				nextWayPoint = waypoints[waypointId];
				direction = nextWayPoint - trans.position;
				trans.LookAt(nextWayPoint);
			} 
		}
		
		direction.Normalize();
		direction *= speed;
		
		trans.position = trans.position + direction;
	}
	
	public virtual void Reset() 
	{
		// The index is 1 because the object is placed on waypoint 0. This needs at least two
		// waypoints, which Update checks.
		waypointId = 1;
		trans.position = waypoints[0];
		trans.LookAt(waypoints[1]);
	}
	
	void OnDrawGizmosSelected()
	{
		if (waypoints == null || waypoints.Count == 0)
		{
			return;
		}
		Gizmos.color = Color.red;
		foreach (Vector3 pos in waypoints)
		{
			// Each waypoint gets a radius-1 sphere while the object is selected.
			Gizmos.DrawSphere(pos, 1f);
		}
	}
}
