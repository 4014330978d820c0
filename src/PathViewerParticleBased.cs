/*
 * Follows the waypoint path while copying the object's yaw, in radians, into the particle start
 * rotation. Emission is switched off while Reset moves the object back to the start.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class PathViewerParticleBased : PathViewer
{
	private ParticleSystem pSystem;
	
	protected override void Awake()
	{
		base.Awake();
		pSystem = GetComponent<ParticleSystem>();
	}
	
	protected override void Update()
	{
		if (waypoints.Count < 2)
		{
			return;
		}
		
		base.Update();
		// A yaw of 90 degrees gives a start rotation of about 1.571 radians.
		pSystem.startRotation = trans.rotation.eulerAngles.y * Mathf.Deg2Rad;
	}
	
	public override void Reset()
	{
		pSystem.enableEmission = false;
		base.Reset();
		
		pSystem.startRotation = trans.rotation.eulerAngles.y * Mathf.Deg2Rad;
		pSystem.enableEmission = true;
	}
}
