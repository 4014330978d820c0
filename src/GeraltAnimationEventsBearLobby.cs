/*
 * Every frame re-finds the lobby sheath under torso2 and forces it to a fixed local position and
 * rotation, overriding the animation.
 */
using UnityEngine;

public class GeraltAnimationEventsBearLobby : HeroAnimationEvents
{
	private Transform sheath;
	
	void Update(){
		sheath = this.transform.Find("Root/pelvis/torso/torso2/Geralt_base_sheath_lobby(Clone)").transform;		
		sheath.localPosition = new Vector3(-0.0100f,-0.0126f,0.0378f);
		sheath.localEulerAngles = new Vector3(0.2400f,356.32f,12.5600f);   
	}
}
