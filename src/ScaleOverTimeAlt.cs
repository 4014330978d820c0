/*
 * Each enable resets the scale to one and opens a window of time seconds. During that window every
 * axis grows by scalePerFrame on each frame.
 */
using UnityEngine;

public class ScaleOverTimeAlt : MonoBehaviour
{	
	public float scalePerFrame;
	public float time;
	
	protected float startTime;
	protected float endTime;
	
	void Update()
	{
		if (endTime >= Time.time)
		{
			transform.localScale = new Vector3
				(
					transform.localScale.x + scalePerFrame,
					transform.localScale.y + scalePerFrame,
					transform.localScale.z + scalePerFrame
				);
		}
	}
	
	void OnEnable()
	{
		startTime = Time.time;
		endTime = startTime + time;
		transform.localScale = new Vector3(1, 1, 1);
	}
}
