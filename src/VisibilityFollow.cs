/*
 * Makes every renderer under this object show or hide with the target renderer's visibility,
 * checked each frame.
 */
using UnityEngine;

public class VisibilityFollow : MonoBehaviour 
{
	public Renderer target;
	Renderer[] rends;
	
	void Start()
	{
		rends = this.gameObject.GetComponentsInChildren<Renderer>();
	}
	
	void Update () 
	{
		if(rends[0].enabled != target.isVisible)
		{
			for(int i = 0;i < rends.Length;++i)
			{
				rends[i].enabled = target.isVisible;
			}
		}
	}
}
