/*
 * Drives Geralt's sword props and slash effects from animation events. Initialize caches the
 * sheath, the silver sword and the right-hand weapon bone. When the cuts VFX object is present, it
 * also caches the particle systems of nine slash variants. It then subscribes Unsheathe to the
 * GeraltAnimController's onSecondSwordFirstUnsheathe event, and OnDestroy removes that handler.
 * Unsheathe moves the silver sword into the left-hand grip and flips swordState, which selects the
 * plain cuts while false and the alt cuts while true; toBase and toBaseEnd hide and then show the
 * carried weapons.
 */
using UnityEngine;
using Assets._Animations.CustomAnimationControllers;

public class GeraltAnimationEvents : HeroAnimationEvents
{
	
	//hero skills effects
	public Transform CutVFX;
	
	//GERALT
	public ParticleSystem[] at1Trans;
	public ParticleSystem[] at1aTrans;
	public ParticleSystem[] at1a2Trans;
	
	public ParticleSystem[] at2Trans;
	public ParticleSystem[] at2aTrans;
	public ParticleSystem[] at2a2Trans;
	
	public ParticleSystem[] at3Trans;
	public ParticleSystem[] at3aTrans;
	public ParticleSystem[] at3a2Trans;
	
	private Animator anim;	
	private Transform grip;
	private Transform r_weapon;
	private Transform silversword;
	private Transform sheath;
	private Transform silverSwordParticles;
	private Transform silverSwordPSheath;

	//zmienne geralt
	private bool swordState;
	
	public override void Initialize(Assets._Controllable.BasicEntity.Entity entity)
	{
		base.Initialize(entity);
		
		try
		{
			anim = this.transform.GetComponent<Animator>();
			grip = this.transform.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/l_weapon/grip").transform;
			sheath = this.transform.Find("Root/pelvis/torso/torso2/sheath").transform;
			silversword = this.transform.Find("Root/pelvis/torso/torso2/sheath/Geralt_silver_sword").transform;
			r_weapon = this.transform.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm/r_hand/r_weapon");
			
			// A sheath tagged IgnoreParticle means the blade particle nodes are never looked up,
			// so silverSwordParticles and silverSwordPSheath stay null and every later particle
			// step is skipped by the same tag test.
			if(sheath.gameObject.tag != "IgnoreParticle"){
				silverSwordParticles = this.transform.Find("Root/pelvis/torso/torso2/sheath/Geralt_silver_sword/particles").transform;		
				silverSwordPSheath = this.transform.Find("Root/pelvis/torso/torso2/sheath/Geralt_silver_sword/particlesSheath").transform;														
			}	

			// Find returns null when the node is absent, so the cut effects are then skipped.
			CutVFX = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)");
			if(CutVFX)
			{
				at1Trans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut1").GetComponentsInChildren<ParticleSystem>();
				at1aTrans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut1_alt").GetComponentsInChildren<ParticleSystem>();				
				at1a2Trans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut1_alt2").GetComponentsInChildren<ParticleSystem>();				
																
				at2Trans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut2").GetComponentsInChildren<ParticleSystem>();				
				at2aTrans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut2_alt").GetComponentsInChildren<ParticleSystem>();				
				at2a2Trans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut2_alt2").GetComponentsInChildren<ParticleSystem>();				
				
				at3Trans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut3").GetComponentsInChildren<ParticleSystem>();				
				at3aTrans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut3_alt").GetComponentsInChildren<ParticleSystem>();				
				at3a2Trans = this.transform.Find("VFX_Geralt_WotS_cuts(Clone)/cut3_alt2").GetComponentsInChildren<ParticleSystem>();				
								
				// Blade particles start on unless they are tagged IgnoreParticle, while the sheath
				// particles start on whenever they are present.
				if(sheath.gameObject.tag != "IgnoreParticle"){
					if(silverSwordParticles.gameObject.tag != "IgnoreParticle"){
						silverSwordParticles.gameObject.SetActive(true);
						
					}else{
						silverSwordParticles.gameObject.SetActive(false);
					}
					
					if (silverSwordPSheath) { silverSwordPSheath.gameObject.SetActive(true);}					
				}
							
			}

			// A missing GeraltAnimController makes the next line throw, which is logged and
			// disables this component.
			GeraltAnimController gac = GetComponent<GeraltAnimController>();


			gac.onSecondSwordFirstUnsheathe += Unsheathe;
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
			this.enabled = false;
		}		
	}
	
	void Unsheathe(GeraltAnimController ctrl){
		// Position and rotation are copied before reparenting; since setting parent keeps the
		// world pose, the sword ends up with no offset from the grip.
		silversword.position = grip.position;
		silversword.rotation = grip.rotation;
		silversword.parent = this.grip;
		// Toggles rather than sets, so each call flips the state: after the first call it is true
		// and only the alt slash events emit.
		swordState = !swordState;

		if(sheath.gameObject.tag != "IgnoreParticle"){
			if(silverSwordParticles.gameObject.tag != "IgnoreParticle"){
				silverSwordParticles.gameObject.SetActive(true);					
			}
			
			// Once the sword is drawn, the blade keeps its particles and the sheath's particles
			// are switched off.
			if (silverSwordPSheath) { silverSwordPSheath.gameObject.SetActive(false);}
		}
	}			
		
	
	void GeraltSpawnSlash1(){
		// Each slash event emits one particle from every system in its array, and only in the
		// sword state it belongs to.
		if(!swordState){
			foreach (ParticleSystem p in at1Trans)
				{
					p.Emit(1);
				}
		}		
	}
	
	void GeraltSpawnSlash1_alt1(){
		if(swordState){
			foreach (ParticleSystem p in at1aTrans)
				{
					p.Emit(1);
				}
		}		
	}
	
	void GeraltSpawnSlash1_alt2(){
		if(swordState){
			foreach (ParticleSystem p in at1a2Trans)
				{
					p.Emit(1);
				}
		}		
	}	
	
	void GeraltSpawnSlash2(){
		if(!swordState){			
			foreach (ParticleSystem p in at2Trans)
				{
					p.Emit(1);
				}
		}		
	}
	
	void GeraltSpawnSlash2_alt1(){
		if(swordState){
			foreach (ParticleSystem p in at2aTrans)
				{
					p.Emit(1);
				}
		}		
	}
	
	void GeraltSpawnSlash2_alt2(){
		if(swordState){
			foreach (ParticleSystem p in at2a2Trans)
				{
					p.Emit(1);
				}
		}		
	}		
	
	void GeraltSpawnSlash3(){
		if(!swordState){			
			foreach (ParticleSystem p in at3Trans)
				{
					p.Emit(1);
				}
		}		
	}
	
	void GeraltSpawnSlash3_alt1(){
		if(swordState){
			foreach (ParticleSystem p in at3aTrans)
				{
					p.Emit(1);
				}
		}		
	}
	
	void GeraltSpawnSlash3_alt2(){
		if(swordState){
			foreach (ParticleSystem p in at3a2Trans)
				{
					p.Emit(1);
				}
		}		
	}
	
	/// <summary>
	/// Hides every child of r_weapon and the silver sword; toBaseEnd reverses it.
	/// </summary>
	private void toBase()
	{		
		if (r_weapon != null)
		{
			foreach (Transform child in r_weapon)
			{   
				child.gameObject.SetActive(false);
			}
		}
		
		if(silversword){
			silversword.gameObject.SetActive(false);
		}
	}
	
	private void toBaseEnd()
	{		
		if (r_weapon != null)
		{
			// Reactivates all children, including any that were already inactive before toBase.
			foreach (Transform child in r_weapon)
			{
				child.gameObject.SetActive(true);
			}
		}
		
		if (silversword != null)
		{
			silversword.gameObject.SetActive(true);									
		}		
	}	

	/// <summary>
	/// Unsubscribing keeps the controller's event from calling Unsheathe on this destroyed
	/// component.
	/// </summary>
	protected virtual void OnDestroy(){		
		GeraltAnimController gac = GetComponent<GeraltAnimController>();		

		if (gac != null) {
			gac.onSecondSwordFirstUnsheathe -= Unsheathe;
		}
	}
}
