/*
 * Variant of Ciri's animation events that finds the cloned channel and teleport particles at Start
 * and hides them. Animation events then toggle them and are ignored when a particle was not found.
 */
using UnityEngine;

public class CiritAnimationEvents2 : HeroAnimationEvents
{
    private GameObject skill2particle;
    private GameObject toBaseParticle;
	// Use this for initialization
	void Start ()
	{
	    try
	    {
	        // If this lookup fails, the exception also skips the teleport lookup, so both fields
	        // stay null and their events do nothing.
	        skill2particle = transform.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/VFX_Ciri_channel_l_hand(Clone)").gameObject;
	        skill2particle.SetActive(false);
	        toBaseParticle = transform.Find("VFX_Ciri_teleport_toBase(Clone)").gameObject;
	        toBaseParticle.SetActive(false);
	    }
	    catch (System.Exception e)
	    {
	        Debug.LogError(e);
	    }       
	}

    void skill2channelStart() 
    {
        if (skill2particle)
            skill2particle.SetActive(true);
    }

    void skill2channelEnd()
    {
        if(skill2particle)
            skill2particle.SetActive(false);
    }

    void toBase()
    {
        if (toBaseParticle)
            toBaseParticle.SetActive(true);
    }

    void toBaseEnd()
    {
        if(toBaseParticle)
            toBaseParticle.SetActive(false);
    }
}
