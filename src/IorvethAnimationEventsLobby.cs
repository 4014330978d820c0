/*
 * Same bow string follow as IorvethAnimationEvents, but set up in Start, with no error handling or
 * null checks.
 */
using UnityEngine;

public class IorvethAnimationEventsLobby : HeroAnimationEvents
{
	private Animator anim;
	private Transform grip;
	private Transform bowString;
	private Transform bowStringRest;
	private GameObject[] weapons;
	private GameObject weapon;
	
	private float bowValue;

	void Start()
	{
		anim = this.transform.GetComponent<Animator>();
		grip = this.transform.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/l_index1/l_index2").transform;

		weapons = GameObject.FindGameObjectsWithTag("Weapon");
		foreach (GameObject item in weapons)
		{
			// There is no break, so if several Weapon-tagged objects sit under this hero, the last
			// one found supplies the string nodes.
			if(item.transform.IsChildOf(this.transform)){
				bowString = item.transform.FindChild("bowString").transform;
				bowStringRest = item.transform.FindChild("bowStringRest").transform;
			}
		}
	}
	
	void Update()
	{
		bowValue = anim.GetFloat("Bow");	
		if(bowValue >= 0){
			bowString.position = grip.position;
		}else{
			bowString.position = bowStringRest.position;
		}
	}	
}
