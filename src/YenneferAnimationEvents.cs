/*
 * Hides the right-hand blood cut effect at Start and shows it between the BloodDripStart and
 * BloodDripEnd animation events.
 */
using UnityEngine;

public class YenneferAnimationEvents : HeroAnimationEvents
{
	private GameObject cutParticle;
	
	void Start(){
		cutParticle = this.transform.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm/r_hand/VFX_Yennefer_BloodCut_r_hand(Clone)").gameObject;	
		
		cutParticle.SetActive(false);
	}
	void BloodDripStart(){
		cutParticle.SetActive(true);
	}
	
	void BloodDripEnd(){
		cutParticle.SetActive(false);
	}
}
