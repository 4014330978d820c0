/*
 * Adds material as an extra material slot on this object's renderer for workTime seconds, then
 * restores the saved materials and removes this component. Without a Renderer the component
 * removes itself at once.
 */
using UnityEngine;
using System.Collections;

public class TemporaryMaterial : MonoBehaviour {

	public Material material;
	public float workTime;

	private Renderer targetRenderer;
	private Material[] oldMats;

	void Start () 
	{
		targetRenderer = GetComponent<Renderer>();
		if(targetRenderer)
		{
			// Saved so DestroyCoroutine can put back exactly this array.
			oldMats = targetRenderer.materials;
			Material[] newMats = new Material[oldMats.Length + 1];
			for(int i=0; i<oldMats.Length;i++)
				newMats[i]=oldMats[i];
			newMats[oldMats.Length]= material;
			targetRenderer.materials = newMats;
			StartCoroutine(DestroyCoroutine());
		}	
		else
			Destroy(this);
	}
	
	private IEnumerator DestroyCoroutine()
	{
		yield return new WaitForSeconds(workTime);
		targetRenderer.materials = oldMats;
		Destroy(this);
	}
}
