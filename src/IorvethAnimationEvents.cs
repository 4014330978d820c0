/*
 * Moves the bow string between the left-hand finger grip and its rest point each frame, based on
 * the Animator float "Bow". Also shows or hides the Vendetta toBase effect on the toBase and
 * toBaseEnd events.
 */
using UnityEngine;

public class IorvethAnimationEvents : HeroAnimationEvents
{
	private Animator anim;
	private Transform grip;
	private Transform bowString;
	private Transform bowStringRest;
	private GameObject[] weapons;
	private GameObject weapon;
	private GameObject toBaseParticle;
	
	private float bowValue;

	public override void Initialize(Assets._Controllable.BasicEntity.Entity entity)
	{
		base.Initialize(entity);
		
		try
		{					
			anim = this.transform.GetComponent<Animator>();
			
			grip = this.transform.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/l_index1/l_index2").transform;
			
			// This lookup comes before the bow search, so a missing effect node throws here,
			// leaving the bow string fields null and the component disabled.
			toBaseParticle = this.transform.Find("VFX_Vendetta_toBase(Clone)").gameObject;	
	
			weapons = GameObject.FindGameObjectsWithTag("Weapon");
			foreach (GameObject item in weapons)
			{
				if(item.transform.IsChildOf(this.transform)){
					bowString = item.transform.FindChild("bowString").transform;
					bowStringRest = item.transform.FindChild("bowStringRest").transform;

					break;
				}
			}						
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
			this.enabled = false;
		}
	}
	
	void Update()
	{				
		// Skips the frame until every reference, including the base class's entity, is set.
		if(anim == null || bowString == null || grip == null || bowStringRest == null || entity == null){
			return;
		}			
		
		bowValue = anim.GetFloat("Bow");	
		if(bowValue >= 0){
			bowString.position = grip.position;
		}else{
			bowString.position = bowStringRest.position;
		}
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
