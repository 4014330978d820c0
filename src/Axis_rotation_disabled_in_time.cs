/*
 * Spins the object for timeTo seconds, then snaps its local rotation back to identity and disables
 * this component.
 */
using UnityEngine;

public class Axis_rotation_disabled_in_time : MonoBehaviour 
{
	public float		X;
	public float		Y;
	public float		Z;
    public bool randomHalf;
    float randomHalfValue = 1.0f;
    public float timeTo = 1;
    bool waschecked;
    float clock;
	
	void Awake()
	{
        // With randomHalf set, one factor in [0.4, 1.2] scales all three axis speeds. It is drawn
        // only once per instance.
        if (randomHalf)
            randomHalfValue = UnityEngine.Random.Range((float)0.4, (float)1.2);
        else
            randomHalfValue = 1.0f;
        
    }

	void Update () 
	{
        clock += Time.deltaTime;
		transform.Rotate(X * Time.deltaTime * randomHalfValue, Y * Time.deltaTime * randomHalfValue, Z * Time.deltaTime * randomHalfValue);

        // clock and waschecked are never reset, so this stop happens only once per instance. If
        // the component is enabled again, the rotation runs on.
        if(clock>timeTo && !waschecked)
        {
            transform.localRotation = Quaternion.Euler(0, 0, 0);
            this.enabled = false;
            waschecked = true;
        }
	}
}
