using UnityEngine;

public class Character_jump : MonoBehaviour 
{
	
	public float moveSpeed = 10f;
	public float howHigh = 1f;
	
	void Update () 
	{
		
		transform.Translate(Vector3.forward * moveSpeed * Time.deltaTime);
		// The sine is applied per frame without deltaTime, up to ±1 unit. howHigh sets the
		// frequency.
		transform.Translate(Vector3.up * Mathf.Sin(howHigh * Time.time * 10f));
	
	}
}
