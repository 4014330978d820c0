/*
 * Each frame reads the Animator float visValue and emits one smoke and one spark particle from the
 * raven's chest while the value is in a narrow band.
 */
using UnityEngine;
using System;

public class YenRavenAnimationEvents : HeroAnimationEvents
{
	private ParticleSystem smoke;
	private ParticleSystem spark;	
	private Animator anim;	
	private float visValue;
		
	public override void Initialize(Assets._Controllable.BasicEntity.Entity entity)
	{
		base.Initialize(entity);
		
		try
		{
			Transform cut1 = this.transform.Find("Raven_IK:Raven_rig/Raven_IK:Root/Raven_IK:Chest/smoke");
			Transform cut2 = this.transform.Find("Raven_IK:Raven_rig/Raven_IK:Root/Raven_IK:Chest/spark");	
			
			anim = this.transform.GetComponent<Animator>();					
			
			if(cut1){smoke = cut1.GetComponent<ParticleSystem>();}
			if(cut2){spark = cut2.GetComponent<ParticleSystem>();}					
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
		}
	}
	
	
	void Update()
	{						
		visValue = anim.GetFloat("visValue");
		
		// The bounds are strict: 0.99 emits, while 1 and 0.98 do not; emission repeats every frame
		// spent in the band.
		if(visValue < 1 && visValue > 0.98f){
			smoke.Emit(1);
			spark.Emit(1);
		}		
	}		
}
