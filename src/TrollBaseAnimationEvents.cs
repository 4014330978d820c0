/*
 * Emits foot scrub particles, 3 small or 5 big, and shows or hides the Dash object, all taken from
 * the troll ulti start VFX under Root.
 */
using UnityEngine;

public class TrollBaseAnimationEvents : HeroAnimationEvents
{
	///---VFX-----
	private ParticleSystem SmallScrub;
	private ParticleSystem BigScrub;
	private GameObject 	Dash;
	
		
	public override void Initialize(Assets._Controllable.BasicEntity.Entity entity)
	{
		base.Initialize(entity);
		
		try{								
			SmallScrub = this.transform.Find("Root/VFX_Troll_ulti_start(Clone)/SmallScrub").GetComponent<ParticleSystem>();
			BigScrub = this.transform.Find("Root/VFX_Troll_ulti_start(Clone)/BigScrub").GetComponent<ParticleSystem>();
			Dash = this.transform.Find("Root/VFX_Troll_ulti_start(Clone)/Dash").gameObject;
			
		}
		catch(System.Exception e){
			// Failure is only logged; the component stays enabled, and any field not yet assigned
			// stays null.
			Debug.LogError(e);
		}					
	}
	
	void Troll_FootScrubBase(){
		SmallScrub.Emit(3);				
	}
	
	void Troll_FootScrubFast(){ 
		BigScrub.Emit(5);	
	}
	
	void Troll_Dash_Start(){
		Dash.SetActive(true);
	}
	
	void Troll_Dash_End(){
		Dash.SetActive(false);
	}
}
