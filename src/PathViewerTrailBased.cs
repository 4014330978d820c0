/*
 * Follows the waypoint path with a trail whose texture tiling grows by tilesPerWaypoint for each
 * waypoint reached.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(TrailRenderer))]
public class PathViewerTrailBased : PathViewer
{
	public float tilesPerWaypoint = 1f;
	public float trailTime = 2f;
	
	private TrailRenderer trail;
	
	protected override void Awake()
	{
		base.Awake();
		trail = GetComponent<TrailRenderer>();
	}
	
	protected override void Update()
	{
		if (waypoints.Count < 2)
		{
			return;
		}
		
		int prevWayPoint = waypointId;
		base.Update();
		
		if (prevWayPoint != waypointId)
		{
			// When waypointId becomes 2, the trail tiles 3 × tilesPerWaypoint times across. After
			// a Reset it drops back to 2 ×.
			trail.material.SetTextureScale("_MainTex", new Vector2((waypointId+1) * tilesPerWaypoint, 1));
		}
	}
	
	public override void Reset()
	{
		base.Reset();
		StartCoroutine(ReturnTrailTime());
		// StartCoroutine runs up to its first yield before this line, so time is zeroed for the
		// jump back, and the coroutine restores trailTime at the end of the frame.
		trail.time = 0f;
	}
	
	private IEnumerator ReturnTrailTime() 
	{
		yield return new WaitForEndOfFrame();
		trail.time = trailTime;
	}
}
