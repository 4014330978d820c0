/*
 * Gives the object a random roll once in Awake, then spins it about local Y at a speed redrawn
 * between Z1 and Z2 every frame.
 */
using UnityEngine;

public class Axis_rotation_Random_Start : MonoBehaviour 
{
	public float		Z1;
	public float		Z2;
	
	void Awake()
	{
		transform.localRotation = Quaternion.Euler(0f, 0f,
					UnityEngine.Random.Range(-360f, 360f));
	}


	void Update () 
	{
		transform.Rotate(0, UnityEngine.Random.Range(Z1, Z2) * Time.deltaTime, 0);
	}
}
