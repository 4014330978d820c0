/*
 * One-shot pooled effect: Initialize stores the target, then Show spawns fxPrefab through
 * EffectManager at the target's position. The spawned effect is parented either to the target or
 * to the EffectManager, and this effect then releases itself back to the pool at once.
 */
using UnityEngine;

using System;


public class SimpleEffect : IPoolableEffect 
{ 
	[HideInInspector]
	public Transform target;
	public Boolean bindFxToTarget;
	public Transform fxPrefab;

	protected Transform trans;

	public virtual void Start() 
	{
		trans = transform;
	}

	public virtual void Initialize(Transform target)
	{
		this.target = target;
			
		Show();
	}
	
	public virtual void Update() 
	{
		
	}

	protected virtual void Show()
	{
		// Any exception while spawning, for example from a null target, is only logged, so Release
		// below still runs.
		try
		{
			if(fxPrefab != null)
			{
				Transform effectTrans = EffectManager.CreateFxEffect(fxPrefab);
				effectTrans.position = target.position;
				if(bindFxToTarget)
					effectTrans.parent = target;
				else effectTrans.parent = Singleton<EffectManager>.instance.transform;
			}		
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
		}
		
		Release();
	}
}
