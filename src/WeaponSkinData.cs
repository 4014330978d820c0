using UnityEngine;
using System.Collections.Generic;

#region --- Storage of weapon skins

/// <summary>
/// Serializable so Unity can save these fields and show them in the inspector.
/// </summary>
[System.Serializable]
public class WeaponSkinData
{
	public string skinName;
	public List<WeaponSkinPart> weapons;
	//Hide some parts of weapon if needed	
	public bool removeMainParentOfPrefab;

	public WeaponSkinData()
	{
		
	}
}

		#endregion
