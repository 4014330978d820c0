/*
 * Sets the whole _Color of the target material from four per-channel curves at each lifetime
 * progress step.
 */
using UnityEngine;

public class MaterialUpdateColorOverLifeTime : MaterialUpdateOverLifetime 
{
	public ColorCurves colorOverLifeTime;	
		
	protected override void OnLifeTimeProgressChange(float progress)
	{			
		targetMaterial.SetColor("_Color",colorOverLifeTime.GetColor(progress));							
	}		
}
