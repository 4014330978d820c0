/*
 * On the loseWeapon event, unparents everything held on the right-hand weapon bone cached in
 * Awake.
 */
using UnityEngine;

public class ZoltanAnimationEvents : HeroAnimationEvents
{
	private Transform Weapon;
	
	void Awake()
	{
		Weapon = transform.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm/r_hand/r_weapon");
	}
	
	void loseWeapon()
	{
		Weapon.DetachChildren();
	}
}
