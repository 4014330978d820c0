/*
 * On enable, finds the left-hand channel particle by its bone path and hides it; the animation
 * events skill2channelStart and skill2channelEnd then show and hide it.
 */
using UnityEngine;

public class CiritAnimationEvents : HeroAnimationEvents
{
    private GameObject skill2particle;

	private void OnEnable()
	{
	    skill2particle = transform.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/VFX_Ciri_channel_l_hand").gameObject;
	    skill2particle.SetActive(false);
	}

    void skill2channelStart() 
	{
	    skill2particle.SetActive(true);
    }
    
    void skill2channelEnd()
    {
        skill2particle.SetActive(false);
    }
}
