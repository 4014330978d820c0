using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a model and holds what the game needs of it: the main renderer and the other renderers
/// that follow it, the bone transforms effects and bullets attach to, the weapon bones with their
/// attack effects and trail, and the shaders of the normal and the dissolving look.
/// </summary>
public class MainRenderer : MonoBehaviour
{
	public Renderer mainRenderer;
	public List<Renderer> otherImportant = new List<Renderer>();
	public Transform shadow;

	public Transform shootOffsetTransform;
	public Transform headOffsetTransform;
	public Transform leftHandOffsetTransform;
	public Transform rightHandOffsetTransform;
	public Transform torsoOffsetTransform;
	public Transform specialOffsetTransform;
	public Transform hitTarget;
	public Transform afterKillTarget;
	public Transform stackPlace;

	/// <summary>
	/// Paired by index: the effect fxForWeapons[i] plays on weaponBones[i].
	/// </summary>
	public List<Transform> weaponBones = new List<Transform>();
	public List<Transform> fxForWeapons = new List<Transform>();
	public WeaponTrail weaponTrail;
	public List<RendererShaderConfig> shaderConfig = new List<RendererShaderConfig>();

	public Transform TorsoTransform
	{
		get { return torsoOffsetTransform; }
	}

	public void HideAllRenderers()
	{
		SetRenderersEnabled(false);
	}

	public void ShowAllRenderers()
	{
		SetRenderersEnabled(true);
	}

	public void SetMainMaterial()
	{
		foreach (RendererShaderConfig config in shaderConfig)
			if (config.renderer != null && config.mainShader != null)
				config.renderer.material.shader = config.mainShader;
	}

	public void SetDissolveMaterial()
	{
		foreach (RendererShaderConfig config in shaderConfig)
			if (config.renderer != null && config.dissolveShader != null)
				config.renderer.material.shader = config.dissolveShader;
	}

	public void ResetTrails()
	{
		if (weaponTrail != null)
			weaponTrail.ResetTrail();
	}

	private void SetRenderersEnabled(bool enabled)
	{
		if (mainRenderer != null)
			mainRenderer.enabled = enabled;
		foreach (Renderer renderer in otherImportant)
			if (renderer != null)
				renderer.enabled = enabled;
	}
}
