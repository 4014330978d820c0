/*
 * Hands out entity instances from pools registered by name, and falls back to Instantiate and
 * DestroyImmediate for names that have no pool. TakeOne looks the pool up by prefab.name and
 * PutBack by EntityName, so a pool is reused only when it is registered under a name that matches
 * both. Pooled instances are parented under this object while idle and unparented when taken.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Manager.EntityPool;
using UnityEngine;

public class PoolForEnTities : PersistentSingleton<PoolForEnTities>, IPoolsEntity
{
	private Dictionary<string, IPoolsEntity> pools = new Dictionary<string, IPoolsEntity>();

	public Entity TakeOne(Entity prefab)
	{
		IPoolsEntity poolsEntity;
		if (pools.TryGetValue(prefab.name, out poolsEntity))
		{
			Entity entity = poolsEntity.TakeOne(prefab);
			// Activation follows the prefab: an instance is switched on only when the prefab
			// itself is active.
			if (prefab.gameObject.activeSelf)
			{
				if (!entity.Active || !entity.gameObject.activeSelf)
				{
					entity.Active = true;
				}
			}
			entity.transform.parent = null;

			return entity;
		}
		return Instantiate(prefab) as Entity;
	}

	public void PutBack(Entity entityInstance)
	{
		IPoolsEntity poolsEntity;
		if (pools.TryGetValue(entityInstance.EntityName, out poolsEntity))
		{
			if (entityInstance.Active)
			{
				entityInstance.Active = false;
			}
			// Idle instances live under the pool object until TakeOne clears the parent.
			entityInstance.transform.parent = this.transform;
			poolsEntity.PutBack(entityInstance);
		}
		else
		{
			// An entity whose name has no registered pool is destroyed at once instead of being
			// kept.
			DestroyImmediate(entityInstance.gameObject);
		}
	}

	public void RegisterPool(Assets._Manager.EntityPool.IPoolsEntity pool, string entityName)
	{
		// Registering the same name again replaces the earlier pool.
		this.pools[entityName] = pool;
	}
}
