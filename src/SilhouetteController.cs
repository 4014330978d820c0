/*
 * Outlines a MainRenderer by appending a fresh copy of outlineMaterial to its main renderer and to
 * each otherImportant renderer, and removes the outline by cutting each back to its first
 * material. The silhouettes list records which MainRenderers are outlined, so repeated Add or
 * Remove calls for the same one do nothing.
 */
using UnityEngine;

using System.Collections.Generic;

public class SilhouetteController : Singleton<SilhouetteController>
{
	public Material outlineMaterial;

	private List<MainRenderer> silhouettes;

	protected override void Awake()
	{
		base.Awake();
		
		silhouettes = new List<MainRenderer>();
	}	

	#region Public Methods

	public void AddSilhouette(MainRenderer mainRenderer, Color color)
	{
		// The duplicate check runs before the null check.
		if(silhouettes.Contains(mainRenderer))
			return;

		if(mainRenderer == null || mainRenderer.mainRenderer == null)
		{
			Debug.LogError("Null main renderer in "+ mainRenderer);
			return;
		}

		AddOutliuneToRenderer(mainRenderer.mainRenderer, color);

		for(int i = 0; i < mainRenderer.otherImportant.Count; i++)
			AddOutliuneToRenderer(mainRenderer.otherImportant[i], color);

		silhouettes.Add(mainRenderer);
	}

	public void RemoveSilhouette(MainRenderer mainRenderer)
	{
		if(!silhouettes.Contains(mainRenderer))
			return;

		RemoveOutlineFromRenderer(mainRenderer.mainRenderer);
			
		for(int i = 0; i < mainRenderer.otherImportant.Count; i++)
		{
			RemoveOutlineFromRenderer(mainRenderer.otherImportant[i]);
		}

		silhouettes.Remove(mainRenderer);
	}

	#endregion

	#region Private Methods

	private void AddOutliuneToRenderer(Renderer r, Color color)
	{
		// Renderers that carry a particle system are left untouched.
		if(r == null || r.particleSystem != null)
			return;

		// Each renderer gets its own material copy, so outline colours set here do not affect each
		// other, and _MainTex is copied from the first material.
		Material newMaterial = (Material)Instantiate(outlineMaterial);
		newMaterial.SetColor("_OutlineColor", color);
		newMaterial.SetTexture("_MainTex", r.material.GetTexture("_MainTex"));

		// The result holds exactly two materials, so any materials after the first are dropped.
		r.materials = new Material[] {r.material, newMaterial};
	}

	private void RemoveOutlineFromRenderer(Renderer r)
	{
		if(r == null || r.particleSystem != null)
			return;

		// Only the first material is kept.
		r.materials = new Material[] {r.material};
	}

	#endregion
}
