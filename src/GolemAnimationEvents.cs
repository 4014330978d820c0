/*
 * Kicks up ground dust from the foot emitters when the GolemFootL and GolemFootR animation events
 * fire; the slash events do nothing.
 */
using UnityEngine;

public class GolemAnimationEvents : HeroAnimationEvents
{			
	private ParticleSystem 	FootL;
	private ParticleSystem 	FootR;
	
	public override void Initialize(Assets._Controllable.BasicEntity.Entity entity)
	{
		base.Initialize(entity);
			
		// Both lookups throw if a node is absent.
		FootL = this.transform.Find("Root/pelvis/l_thigh/l_shin/l_foot/ground_dust_l").GetComponent<ParticleSystem>();
		FootR = this.transform.Find("Root/pelvis/r_thigh/r_shin/r_foot/ground_dust_r").GetComponent<ParticleSystem>();		
	}
	void GolemFootR(){
		FootR.Emit(4);
	}
	
	void GolemFootL(){
		FootL.Emit(4);
	}
	
	void GolemSpawnSlash1(){}
	
	void GolemSpawnSlash2(){}
}
