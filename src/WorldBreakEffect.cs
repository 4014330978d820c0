/*
 * Drives the selection visual. Enabling sets up a capture camera on selectionLayer once, at size
 * 128, publishes its render texture and the noise texture as global shader textures, and adds a
 * shader replacement to the main camera once. Disabling turns both off, releases the selection
 * marker and clears lastTarget. SetTarget makes a pooled selection prefab follow the given
 * transform.
 */
using UnityEngine;
using Assets._Manager;

public class WorldBreakEffect : MonoBehaviour {

	public Texture2D drawingTexture;
	public Transform selectionPrefab;
	public LayerMask selectionLayer;
	public Shader shaderToReplace;
	public string tagToReplace;

	private Camera cam;
	private Transform lastTarget;
	private Autodestroy selectionEffectAutoDestroy;
	private CameraShaderReplacement shaderReplacement;

	void OnEnable()
	{
		if(cam == null)
		{
			// Created on the first enable and reused afterwards; later enables only reactivate it.
			cam = Singleton<EffectManager>.instance.SetupCaptureCamera(selectionLayer, 128, "WorldBreakCapture");
		}
		cam.gameObject.SetActive(true);
		Shader.SetGlobalTexture("_WorldBreakTex", cam.targetTexture);
		Shader.SetGlobalTexture("_WorldBreakNoise", this.drawingTexture);
		
		if(shaderReplacement == null)
		{
			shaderReplacement = Singleton<CameraController>.instance.cam.gameObject.AddComponent<CameraShaderReplacement>();
			shaderReplacement.shaderToReplace = this.shaderToReplace;
			shaderReplacement.tagToReplace = this.tagToReplace;
			shaderReplacement.renderToDepthTexture = false;
		}
		shaderReplacement.enabled = true;
		// Reset on every enable so that each activation starts from a fresh replacement state.
		shaderReplacement.Reset();
	}

	void OnDisable()
	{
		if(shaderReplacement != null)
		{
			shaderReplacement.enabled = false;
			shaderReplacement.Clear();
		}
		if(selectionEffectAutoDestroy != null && !selectionEffectAutoDestroy.IsInPool)
		{
			selectionEffectAutoDestroy.Release();
		}
		// Cleared even if already pooled, so the next SetTarget spawns a new marker.
		selectionEffectAutoDestroy = null;
		if(cam != null)
		{
			cam.gameObject.SetActive(false);
		}
		lastTarget = null;
	}
	
	public void SetTarget(Transform target)
	{
		if(target == lastTarget) return;

		// A new marker is created when there is none or when the previous one has been returned to
		// the pool.
		if(selectionEffectAutoDestroy == null || selectionEffectAutoDestroy.IsInPool)
		{
			selectionEffectAutoDestroy = EffectManager.CreateFxEffect(this.selectionPrefab).gameObject.GetOrAddComponent<Autodestroy>();
		}

		PositionFollow positionFollow = selectionEffectAutoDestroy.gameObject.GetOrAddComponent<PositionFollow>();
		positionFollow.target = target;

		// The lifetime of 100 is written again on every call.
		selectionEffectAutoDestroy.liveTime = 100f;
	}
}
