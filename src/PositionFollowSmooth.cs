/*
 * Moves this object toward a target transform at speed units per second and snaps onto it once the
 * remaining distance is shorter than one frame's step; reach subscribers run once and are then
 * cleared, and disabling clears them too.
 */
using UnityEngine;

public class PositionFollowSmooth : MonoBehaviour 
{
    public event System.Action<PositionFollowSmooth> onTargetReach;
    public Transform target;
    public float speed = 1f;
    private Transform trans;

	void Awake () 
    {
        trans = transform;
	}
	
	void Update () 
    {
        if(trans!=null && target!=null)
        {
            var diff = (target.position-trans.position);
            var diffMag = diff.magnitude;
            var speedThisFrame = speed * Time.deltaTime;
            // Snapping when the gap is under one frame's step stops the object from overshooting
            // the target. For example, at speed 10 and deltaTime 0.02 the step is 0.2, so a gap of
            // 0.15 snaps.
            if(diffMag<speedThisFrame)
            {
                trans.position = target.position;

                if (onTargetReach != null)
                {
                    onTargetReach(this);
                    onTargetReach = null;
                }
            }
            else
            {
                // Scaling diff by step/distance moves exactly speedThisFrame along the direction
                // without a separate normalize.
                trans.position = trans.position + diff * (speedThisFrame / diffMag);
            }
        }
	}

    void OnDisable()
    {
        onTargetReach = null;
    }
}
