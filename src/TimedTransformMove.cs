/*
 * Slides its object by moveV per second for activeTime seconds, then snaps to the exact end point
 * and removes itself. Init restarts the timer and start position after AddComponent has already
 * run Awake. The bridge passes (0,-9,0) for 1 second, so the object ends 9 units lower.
 */
using UnityEngine;

public class TimedTransformMove : MonoBehaviour
{
    public Vector3 moveV;
    private float startTime;
    private Vector3 startPosition;
    private Transform trans;
    public float activeTime = 1;

    private void Awake()
    {
        trans = transform;
        startPosition = trans.position;
        startTime = Time.time;
    }
	
	void Update ()
	{
	    trans.position += moveV*Time.deltaTime;
        if (Time.time - startTime > activeTime)
        {
            // Snapping removes the frame-rate error that builds up over the incremental steps.
            trans.position = startPosition + moveV * activeTime;
            Destroy(this);
        }
	}

    public void Init(Vector3 moveV, float activeTime)
    {
        trans = transform;
        startTime = Time.time;
        this.moveV = moveV;
        this.activeTime = activeTime;
        startPosition = trans.position;
    }
}
