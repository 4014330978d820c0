/*
 * Moves the object through the waypoints in order, turning gradually toward the current one. Start
 * moves the waypoints under the EffectManager so they don't follow the effect. When the last one
 * is reached, the effect and all waypoints are destroyed after timeBeforeDestroy.
 */
using UnityEngine;

public class TrackingEffect : MonoBehaviour
{
    public Transform[] waypoints;
    public float speed = 0.1f;
    public float timeBeforeDestroy;
    private int part = 0;
    private Transform trans;
    
	void Start () {
        trans = transform;

        foreach (Transform wp in waypoints)
        {
            wp.parent = Singleton<EffectManager>.instance.transform;
        }
	}
	
	// Update is called once per frame
	void Update () {
       
        if (trans == null)
            return;
        // Once every waypoint has been reached, Update does nothing until the destroy happens.
        if (part == waypoints.Length)
            return;
        Vector3 point = waypoints[part].position;
        
        Quaternion rot = trans.rotation;
        trans.LookAt(point);
        // speed doubles as the turn fraction: 0.1 turns 10% of the remaining angle each frame.
        trans.rotation = Quaternion.Lerp(rot, trans.rotation, speed) ;
        Vector3 dir = point - trans.position;
        float dist = dir.sqrMagnitude;
        // At speed 0.1 and a 0.02 s frame, the step is 0.1 units; squared lengths are compared
        // below.
        float beat = speed*Time.deltaTime*50;
        dir = dir.normalized*beat;

        // If the step would overshoot the waypoint, the next waypoint becomes the target and this
        // frame's step goes toward it.
        if(dir.sqrMagnitude > dist)
        {
            part++;
            if (part == waypoints.Length)
            {

                trans.position = waypoints[part - 1].position;

                
                
                Destroy(gameObject, timeBeforeDestroy);
                foreach(Transform wp in waypoints)
                    Destroy(wp.gameObject, timeBeforeDestroy);
            }
            else
            {
                dir = (waypoints[part].position - trans.position).normalized * beat;
                trans.position += dir;
            }
        }
        else
        {
            trans.position += dir;
        }

	}
}
