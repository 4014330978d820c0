using UnityEngine;
using System.Collections;

//materialupdater
public class MaterialUpdater : MonoBehaviour 
{		
	public bool updateTargetMaterialOnEnable;	
	public float updateInterval = 0.33f;
	public float startTime;
	
	//cached material
	protected Material targetMaterial;				
		
	void Awake()
	{	//if not updating on enable - update
		// Without updateTargetMaterialOnEnable the material is fetched once at Awake; otherwise on
		// each enable.
		if (!updateTargetMaterialOnEnable)
			StartCoroutine(UpdateMaterial(startTime));
	}
	
	//update on enable
	protected virtual void OnEnable()
	{		
		if (updateTargetMaterialOnEnable)
			StartCoroutine(UpdateMaterial(startTime));
	}

	//update material
	private IEnumerator UpdateMaterial(float time)
	{
		yield return new WaitForSeconds(time);
		// renderer.material gives this renderer its own material instance, so colour changes do
		// not reach other objects sharing it.
		targetMaterial = renderer.material;
	}		
}
