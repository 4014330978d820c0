using UnityEngine;

/// <summary>
/// One part of a weapon skin, placed on the bone of that name: the weapon model, its trail, the
/// effect played on the bone at each auto attack, and the shader used while the model dissolves.
/// </summary>
[System.Serializable]
public class WeaponSkinPart
{
	public string boneName;
	public Transform prefab;
	public Transform trailPrefab;
	public Transform attackFX;
	public Shader dissolveShader;
}
