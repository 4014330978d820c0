/*
 * Spins the object about its local X, Y and Z axes at per-axis speeds in degrees per second,
 * applied as three separate rotations each frame. Awake can replace all three speeds with random
 * ones.
 */
using UnityEngine;

public class Axis_rotation_alt : MonoBehaviour 
{
	public float		X;
	public float		Y;
	public float		Z;
    public bool randomHalf;
    public bool randomFromRange;
    float randomHalfValue = 1.0f;
    public float Random_multi = 180;
	
	void Awake()
	{

        if (randomHalf)
            randomHalfValue = UnityEngine.Random.Range((float)0.4, (float)1.2);
        else
            randomHalfValue = 1.0f;

        // With Random_multi 180, each axis gets its own speed between -180 and 180, overwriting
        // the inspector values.
        if (randomFromRange)
        {
            X = UnityEngine.Random.Range(-Random_multi, Random_multi);
            Y = UnityEngine.Random.Range(-Random_multi, Random_multi);
            Z = UnityEngine.Random.Range(-Random_multi, Random_multi);
        }
	}

	void Update () 
	{

		transform.Rotate(Vector3.right * Time.deltaTime * X);
		transform.Rotate(Vector3.up * Time.deltaTime * Y);
		transform.Rotate(Vector3.forward * Time.deltaTime * Z);
	}
}
