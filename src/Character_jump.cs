using UnityEngine;

public class Character_jump : MonoBehaviour 
{
	
	public float moveSpeed = 10f;
	public float howHigh = 1f;
	
	void Update () 
	{
		
		transform.Translate(Vector3.forward * moveSpeed * Time.deltaTime);
		// The sine is scaled by deltaTime, up to ±1 unit per second. howHigh sets the
		// frequency.
		transform.Translate(Vector3.up * Mathf.Sin(howHigh * Time.time * 10f) * Time.deltaTime);
	
	}
}
