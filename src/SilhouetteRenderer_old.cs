/*
 * Per-target helper for SilhouetteController_old. Init spawns the silhouette prefab under
 * EffectManager, tints it, faces it like the game camera and makes it follow the target. Init also
 * clones the target's main renderer onto the SilhouettePass layer. Update keeps the prefab aligned
 * with the camera and at this object's position, and OnDestroy removes the prefab and the clones.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class SilhouetteRenderer_old : MonoBehaviour
{
	private Transform silhouetteRenderTrans;
	private Transform trans;
	private List<Renderer> silhouetteRenderers;

	public void Init(MainRenderer mainRenderer, Transform silhouetteRenderPrefab, Color color)
	{
		trans = transform;
		silhouetteRenderTrans = (Transform)Instantiate(silhouetteRenderPrefab, trans.position, Singleton<CameraController>.instance.trans.rotation);
		silhouetteRenderTrans.parent = Singleton<EffectManager>.instance.trans;
		silhouetteRenderTrans.GetComponentInChildren<Renderer>().material.color = color;
		
		silhouetteRenderTrans.gameObject.AddComponent<PositionFollow>().target = mainRenderer.transform;

		Int32 layer = LayerMask.NameToLayer("SilhouettePass");
		silhouetteRenderers = new List<Renderer>(); 
		InitRenderer(mainRenderer.mainRenderer, layer);
	}

	private void InitRenderer(Renderer r, Int32 layer)
	{
		Transform parentTrans = r.transform;
		// Instantiate copies the renderer's whole GameObject; the copy is placed under the
		// original at zero offset so it overlaps it exactly.
		Renderer newRenderer = (Renderer)Instantiate(r);
		newRenderer.gameObject.layer = layer;
		newRenderer.transform.parent = parentTrans;
		newRenderer.transform.localScale = Vector3.one;
		newRenderer.transform.localRotation = Quaternion.identity;
		newRenderer.transform.localPosition = Vector3.zero;
		silhouetteRenderers.Add(newRenderer);
	}

	void Update()
	{
		// Relies on Init having set trans and silhouetteRenderTrans; the controller calls Init
		// right after AddComponent.
		silhouetteRenderTrans.rotation = Singleton<CameraController>.instance.trans.rotation;
		silhouetteRenderTrans.position = trans.position;
	}
	
	void OnDestroy()
	{
		Destroy(silhouetteRenderTrans.gameObject);
		foreach(Renderer renderer_ in silhouetteRenderers)
		{
			Destroy(renderer_.gameObject);
		}
	}
}
