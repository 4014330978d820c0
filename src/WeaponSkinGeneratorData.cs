/*
 * A serializable record that pairs a skin name with its list of weapon skin parts.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class WeaponSkinGeneratorData
{
	public string skinName;
	public List<WeaponSkinPart> weapons;
}
