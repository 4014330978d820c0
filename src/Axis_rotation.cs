/*
 * Spins the object at X, Y and Z degrees per second. Each enable restores the rotation captured in
 * Awake, so every activation starts from the same pose.
 */
using UnityEngine;

public class Axis_rotation : MonoBehaviour 
{
	public float		X;
	public float		Y;
	public float		Z;
    public bool randomHalf;
    float randomHalfValue = 1.0f;
	
	Quaternion startRotation;

	void Awake()
	{
		startRotation = transform.localRotation;
	}


	void OnEnable()
	{
		transform.localRotation = startRotation;
        // With randomHalf set, each activation scales all three speeds by one shared factor in
        // [0.4, 1.2].
        if (randomHalf)
            randomHalfValue = UnityEngine.Random.Range((float)0.4, (float)1.2);
        else
            randomHalfValue = 1.0f;
	}

	void Update () 
	{
		transform.Rotate(X * Time.deltaTime * randomHalfValue, Y * Time.deltaTime*randomHalfValue, Z * Time.deltaTime*randomHalfValue);
	}
}
