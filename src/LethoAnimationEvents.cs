/*
 * Emits two particles from the autoattack cut systems on the slash events, and toggles the toBase
 * effect object on toBase and toBaseEnd; the foot events are empty receivers.
 */
using UnityEngine;

public class LethoAnimationEvents : HeroAnimationEvents
{									
	//skill effects
	private ParticleSystem  attack1;
	private ParticleSystem  attack2;
	
	private GameObject toBaseParticle;
	
	public override void Initialize(Assets._Controllable.BasicEntity.Entity entity)
	{
		base.Initialize(entity);
		
		try{	
			Transform cut1 = this.transform.Find("VFX_Letho_Autoattack_cuts/cut1");
			Transform cut2 = this.transform.Find("VFX_Letho_Autoattack_cuts/cut2");	
			
			// A missing effect node throws before the cut systems are assigned, so attack1 and
			// attack2 stay null and the slash events emit nothing; the error is only logged.
			toBaseParticle = this.transform.Find("VFX_Letho_toBase(Clone)").gameObject;	
			
			if(cut1){attack1 = cut1.GetComponent<ParticleSystem>();}
			if(cut2){attack2 = cut2.GetComponent<ParticleSystem>();}		
		}
		catch(System.Exception e){Debug.LogError(e);}	
	}

	
	//EVENTS
	//foot attack - base attack
	void LethoFootR(){}
	void LethoFootL(){}	
	
	void LethoSpawnSlash1()
	{ 
		if(attack1){attack1.Emit(2);}
	}
	
	void LethoSpawnSlash2()
	{
		if(attack2){attack2.Emit(2);}
	}
	
	private void toBase()
	{
		toBaseParticle.SetActive(true);	
	}
	
	private void toBaseEnd()
	{
		toBaseParticle.SetActive(false);
	}	
}
