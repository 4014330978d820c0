/*
 * On each foot animation event, emits from that foot's fern emitter and ground emitter; the slash
 * events are empty receivers.
 */
using UnityEngine;

public class ProtectorOfNatureGolemAnimationEvents : HeroAnimationEvents
{			
	private ParticleSystem 	FootL;
	private ParticleSystem 	FootR;
	
	private ParticleSystem 	Foot1L;
	private ParticleSystem 	Foot1R;
	
	public override void Initialize(Assets._Controllable.BasicEntity.Entity entity)
	{
		base.Initialize(entity);
			
		// All four lookups throw if a node is missing.
		FootL = this.transform.Find("Root/pelvis/l_thigh/l_shin/l_foot/fern_emitter").GetComponent<ParticleSystem>();
		FootR = this.transform.Find("Root/pelvis/r_thigh/r_shin/r_foot/fern_emitter").GetComponent<ParticleSystem>();
		
		Foot1L = this.transform.Find("Root/pelvis/l_thigh/l_shin/l_foot/ground_emitter").GetComponent<ParticleSystem>();
		Foot1R = this.transform.Find("Root/pelvis/r_thigh/r_shin/r_foot/ground_emitter").GetComponent<ParticleSystem>();
		
	}
	void GolemFootR(){
		FootR.Emit(1);
		// Random.Range with int arguments excludes the upper bound, so this emits 1 or 2 ground
		// particles per step.
		Foot1R.Emit(Random.Range(1, 3));
	}
	
	void GolemFootL(){
		FootL.Emit(1);
		Foot1L.Emit(Random.Range(1, 3));
	}
	
	void GolemSpawnSlash1(){}
	
	void GolemSpawnSlash2(){}
}
