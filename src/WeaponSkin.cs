using UnityEngine;

/// <summary>
/// Root of a loaded weapon skin: the parts that SkinManager puts on the bones of the model.
/// </summary>
public class WeaponSkin : MonoBehaviour
{
	public WeaponSkinData skinData;
}
