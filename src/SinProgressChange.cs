/*
 * While the renderer is visible, moves its _Progress shader value back and forth between 0 and 1.
 */
using UnityEngine;
using System;

public class SinProgressChange : MonoBehaviour 
{
	public Renderer rend;
	public Single speed;
	private Single progress;

	void Update () 
	{
		if(rend.isVisible)
		{
			// A sine from -1 to 1 is mapped to 0 to 1, with a period of 2π / speed seconds.
			progress = Mathf.Sin(Time.time * speed) * 0.5f + 0.5f;

			rend.material.SetFloat("_Progress", progress);
		}
	}
}
