/*
 * Fades the target material's _Color alpha along a curve over the lifetime and leaves its RGB
 * channels unchanged.
 */
using UnityEngine;

public class MaterialUpdateAlphaOverLifeTime : MaterialUpdateOverLifetime 
{
	public AnimationCurve alpha;		//alpha
	
	protected override void OnLifeTimeProgressChange(float progress)
	{	
        Color color = targetMaterial.GetColor("_Color");
        color.a = alpha.Evaluate(progress);
		targetMaterial.SetColor("_Color",color);
	}		
}
