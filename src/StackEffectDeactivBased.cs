/*
 * Shows child objects that match how many stacks of an effect its target has, and follows the
 * target's position. Every refreshInterval seconds it activates stackLevels up to the current
 * count, or only the matching one when enableSequentially is off, and optionally releases itself
 * when the count is zero. It also releases itself when the target dies. It builds on fields and
 * GetStackCountForTarget inherited from StackEffect.
 */
using UnityEngine;
using System;

using Assets._Controllable.BasicEntity;

public class StackEffectDeactivBased : StackEffect 
{
	public GameObject[] stackLevels;

	public Boolean destroyOnEmptyStack;
	private IPoolableEffect poolableEffect;

	public Boolean enableSequentially = true;

	void Start () 
	{
		trans.parent = Singleton<EffectManager>.instance.trans;
		// The effect is released back to the pool through this component, which is added at Start.
		poolableEffect = gameObject.AddComponent<IPoolableEffect>();
	}
	
	void Update () 
	{
		// Проверка
		if(target == null)
			return;

		trans.position = target.Position;

		// Проверка на существование рендера у цели и на существование на сцене объекта союуэта, который мы хотим отключать
		if(target.MainRenderer != null && partToFowDeactivate != null)
		{
			// Если статус объекта (жив? рендер включен?) отличатся от статуса объекта союуэта, изменяем
			if((target.IsAlive && target.MainRenderer.enabled) != partToFowDeactivate.gameObject.activeSelf)
				partToFowDeactivate.gameObject.SetActive(target.IsAlive && target.MainRenderer.enabled );
		}
		
		if(lastRefresh + refreshInterval < Time.time)
		{
			Int32 stackCount = GetStackCountForTarget();
			for(Int32 i = 0; i < stackLevels.Length; i++)
			{
				// Example with stackCount 3: in sequential mode indices 0, 1 and 2 are active,
				// otherwise only index 2. A count of 0 turns every level off, and a count above
				// the array length turns all of them on only in sequential mode.
				if(i + 1 == stackCount || (enableSequentially && i + 1 < stackCount))
				{
					if(!stackLevels[i].activeSelf)
						stackLevels[i].SetActive(true);
				}
				else
				{
					if(stackLevels[i].activeSelf)
						stackLevels[i].SetActive(false);					
				}
			}
			lastRefresh = Time.time;

			if(destroyOnEmptyStack && stackCount == 0)
				poolableEffect.Release();
		}
	}

	public override void SetTarget(IEntityControllable target, string effectName)
	{
		// Unsubscribes from the previous target so its death no longer releases this effect.
		if(this.target != null)
			this.target.onDeath -= OnDeath;
		
		base.SetTarget(target, effectName);

		trans.position = target.Position;

		target.onDeath += OnDeath;
	}

	private void OnDeath(IEntityControllable obj)
	{
		target.onDeath -= OnDeath;
		// The check is false when the component is null or destroyed, in which case Release is
		// skipped.
		if(poolableEffect)
			poolableEffect.Release();
	}

	void OnDestroy()
	{
		if(target != null)
			target.onDeath -= OnDeath;

		target = null;
	}
}
