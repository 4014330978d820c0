/*
 * For time seconds after each enable, adds scalePerFrame to every axis on each frame. On re-enable
 * it restores the scale captured at startup.
 */
using UnityEngine;

public class ScaleOverTime : MonoBehaviour
{

	public float scalePerFrame;
	public float time;
	
	protected float startTime;
	protected float endTime;
	private Vector3 localScale;
	
	void Awake()
	{
		localScale = transform.localScale;
	}
	
	void Start()
	{
		startTime = Time.time;
		endTime = startTime + time;
		localScale = transform.localScale;
	}
	
	void Update()
	{
		// Growth is per frame, so at 60 fps with time 1 and scalePerFrame 0.01 each axis gains
		// about 0.6.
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
		transform.localScale = localScale;
	}
}
