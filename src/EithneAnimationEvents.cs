/*
 * Keeps the bow string following the animation: each frame the Animator float "Bow" puts it either
 * at the drawing finger or at its rest point on the bow. Initialize must run first, to cache the
 * grip bone and the string and rest nodes of the bow found under this hero. For the three
 * SkinEithneInsect clones it also moves the EithneBow objects onto Root/r_weapon. The empty
 * methods give animation events a receiver.
 */
using UnityEngine;

public class EithneAnimationEvents : HeroAnimationEvents
{
	private Animator anim;
	private Transform grip;
	private Transform bowString;
	private Transform bowStringRest;
	private GameObject[] weapons;
	private GameObject weapon;
	
	private GameObject[] eithneWeapons;
	private GameObject eWeapon;	
	
	private float bowValue;

	public override void Initialize(Assets._Controllable.BasicEntity.Entity entity)
	{
		base.Initialize(entity);
		
		try
		{
			anim = this.transform.GetComponent<Animator>();
			// Only these three exact clone names take the left-hand grip and the reparenting
			// below; every other name uses the right hand.
			if(this.transform.gameObject.name == "SkinEithneInsect_InGame_1k(Clone)" 
				|| this.transform.gameObject.name == "SkinEithneInsect_InGame_2k(Clone)"
				|| this.transform.gameObject.name == "SkinEithneInsect_Lobby_5k(Clone)"){
				grip = this.transform.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/l_index1/l_index2").transform;
			}else{
				grip = this.transform.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm/r_hand/r_index1/r_index2").transform;					
			}

			weapons = GameObject.FindGameObjectsWithTag("Weapon");
			foreach (GameObject item in weapons)
			{
				// FindGameObjectsWithTag searches the whole scene; IsChildOf keeps only objects in
				// this hero's hierarchy.
				if(item.transform.IsChildOf(this.transform)){
					if(this.transform.gameObject.name == "SkinEithneInsect_InGame_1k(Clone)" 
					   || this.transform.gameObject.name == "SkinEithneInsect_InGame_2k(Clone)" 
					   || this.transform.gameObject.name == "SkinEithneInsect_Lobby_5k(Clone)")
					{
						
						eithneWeapons = GameObject.FindGameObjectsWithTag("EithneBow");
						foreach (GameObject wp in eithneWeapons)
						{
							if(wp.transform.IsChildOf(this.transform)){
								wp.transform.parent = this.transform.Find("Root/r_weapon").transform; 	
								wp.transform.localEulerAngles = new Vector3(0,0,0);
								wp.transform.localPosition = new Vector3(0,0,0);
								
								if(wp.gameObject.name == "OneWithNatureBow_lobby(Clone)"
								   || wp.gameObject.name == "OneWithNatureBow_hi(Clone)"
								   || wp.gameObject.name == "OneWithNatureBow_low(Clone)"){
									// The name of the EithneBow object picks which node names are
									// used, but both nodes are looked up under the Weapon-tagged
									// item.
									bowString = item.transform.FindChild("bow_string_0").transform;
									bowStringRest = item.transform.FindChild("bow_string_rest").transform;	
								}else{
									bowString = item.transform.FindChild("bowString").transform;
									bowStringRest = item.transform.FindChild("bowStringRest").transform;	
								}																				
							}
						}
					}else{
						eithneWeapons = GameObject.FindGameObjectsWithTag("EithneBow");
						foreach (GameObject g in eithneWeapons)
						{
							if(g.transform.IsChildOf(this.transform)){
								
								if(g.gameObject.name == "OneWithNatureBow_lobby(Clone)"
									|| g.gameObject.name == "OneWithNatureBow_hi(Clone)"
									|| g.gameObject.name == "OneWithNatureBow_low(Clone)"){
									bowString = item.transform.FindChild("bow_string_0").transform;
									bowStringRest = item.transform.FindChild("bow_string_rest").transform;	
								}else{
									bowString = item.transform.FindChild("bowString").transform;
									bowStringRest = item.transform.FindChild("bowStringRest").transform;	
								}												
							}
						}					

					}					
					break;
				}
			}						
		}
		catch (System.Exception e)
		{
			// A missing bone or node makes Find(...).transform throw, so the error is logged and
			// the component disabled, and Update never runs with unset fields.
			Debug.LogError(e);
			this.enabled = false;
		}
	}
	
	void Update()
	{
		bowValue = anim.GetFloat("Bow");	
		// Any value of 0 or more pins the string to the grip; e.g. Bow = 0 follows the hand, while
		// Bow = -0.5 snaps it back to rest.
		if(bowValue >= 0){
			bowString.position = grip.position;
		}else{
			bowString.position = bowStringRest.position;
		}
	}	
	
	void EithneFootR(){
	}
	
	void EithneFootL(){
	}	
	
	void EithenBowAction(){
	}
}
