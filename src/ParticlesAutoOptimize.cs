/*
 * Scales the emission rate of each listed particle system between its minEmissionRate and the rate
 * it had at Awake, according to the current frame rate. Refresh runs once on enable when
 * refreshInterval is not positive; otherwise a coroutine runs it every refreshInterval seconds by
 * starting itself again.
 */
using UnityEngine;

using System;
using System.Collections;

using System.Collections.Generic;

[Serializable]
public class ParticlesAutoOptimizeData
{
	public ParticleSystem particleSys;
	[HideInInspector]
	public Single basicEmissionRate;
	public Single minEmissionRate = 1.0f;
}

public class ParticlesAutoOptimize : MonoBehaviour 
{
	public List<ParticlesAutoOptimizeData> particlesToOptimize;
	public Single refreshInterval = 1.0f;

	public const Single minFPS = 20.0f;
	/// <summary>
	/// Together with minFPS, the scale goes from 0 at 20 fps or less to 1 at 35 fps or more.
	/// </summary>
	public const Single fpsRange = 15.0f;

	void Awake()
	{
		foreach(ParticlesAutoOptimizeData data in particlesToOptimize)
		{
			if(data == null)
			{
				Debug.LogError("Null data particles to optimize in "+ name);
				continue;
			}
			if(data.particleSys != null)
				data.basicEmissionRate = data.particleSys.emissionRate;
		}
	}	
				
	void OnEnable() 
	{
		if(refreshInterval > 0)
			StartCoroutine(RefreshCoroutine());
		else Refresh();
	}
	
	private IEnumerator RefreshCoroutine()
	{
		Refresh();
		yield return new WaitForSeconds(refreshInterval);
		StartCoroutine(RefreshCoroutine());
	}
	
	private void Refresh() 
	{
		// Based on the last frame only: a deltaTime of 0.04 is 25 fps, so (25 - 20) / 15 ≈ 0.33,
		// and the rate becomes min + 0.33 × (basic - min).
		Single factor = (1/ Time.deltaTime - minFPS) / fpsRange;
		if(factor < 0)
			factor = 0;
		else if(factor > 1)
			factor = 1;
	
		for(Int32 i=0; i < particlesToOptimize.Count;i++)
		{
			if(particlesToOptimize[i].particleSys == null)
				continue;
			particlesToOptimize[i].particleSys.emissionRate = Mathf.Lerp(particlesToOptimize[i].minEmissionRate, 
																		 particlesToOptimize[i].basicEmissionRate, 
																		 factor);
		}
	}
}
