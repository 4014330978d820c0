/*
 * Turns elapsed time into a lifetime progress value and passes it to a virtual hook that
 * subclasses override to change targetMaterial, which the base class fills in after its own
 * startTime wait.
 */
using UnityEngine;
using System.Collections;

//materialupdate over lifetime
public class MaterialUpdateOverLifetime : MaterialUpdater
{	
	public float lifeTime = 1f;
	
	protected override void OnEnable() 
	{		       	
        base.OnEnable();
		StartCoroutine(UpdateLifeTime());		
	}		
	
	//over life time
	private IEnumerator UpdateLifeTime()
	{
		yield return new WaitForSeconds(startTime);
			
		float lifeStartTime = Time.time;
		float progress = 0f;
				
		// With lifeTime 1 and updateInterval 0.33 the hook gets about 0, 0.33, 0.66 and 0.99; the
		// next value passes 1 and ends the loop, so progress 1 itself is never sent.
		while (progress < 1f)
		{
			OnLifeTimeProgressChange(progress);			
			yield return new WaitForSeconds(updateInterval);			
			progress = (Time.time - lifeStartTime) / lifeTime;							
		}
	}
	
	protected virtual void OnLifeTimeProgressChange(float progress)
	{		
	}	
}
