/*
 * Spawns a copy of the prefab each time the ticker fires. It can skip a spawn when an entity can
 * see the spawner, levels the new entity up to entityLevel and can shift it by a random offset.
 * Living spawns are kept in a list; each one is removed when it dies, and onAllSpawnsDead is
 * raised with the last killer once the list is empty.
 */
using UnityEngine;
using System.Collections;
using Assets._Controllable.BasicEntity;

using System.Collections.Generic;
using Assets._Controller;

public class Spawner : MonoBehaviour {
    public SpawnerTicker ticker;
    public SpawnerEntitySetup entitySetup;
    public Entity prefab;
    public bool onlyIfNotVisible = false;
    public int entityLevel = 1;
    public float randiusOfRandomSpawnCircle = 0;

    private Transform trans;

	private List<Entity> spawnedEntityList;
	

	public event OnAllSpawnsDead onAllSpawnsDead;

#region Props

    [System.Obsolete("No longer used.  ?")]
    public virtual SpawnerEntitySetup EntitySetup { get { return entitySetup; } }

	public virtual Entity Prefab { get { return prefab; } }
	
    private Vector3 Position { get { return trans.position; } }
    private Quaternion Rotation { get { return trans.rotation; } }
	public List<Entity> SpawnedEntityList { get { return spawnedEntityList; } }

#endregion

	void Start () {
        spawnedEntityList = new List<Entity> ();
        // The list is created first, so it exists before the first tick handler runs.
        ticker.OnTick += ticker_OnTick;



		Cachetrans();
        if (prefab != null && prefab.EntityType == EType.Monster)
            (prefab as Monster).CacheSkinPrefab();
    }
    
    void ticker_OnTick()
    {
        StartCoroutine(Spawn());
    }

	protected virtual IEnumerator Spawn()
	{
		// Visibility is checked before the one-frame wait, so the spawn happens a frame after the
		// tick.
		if (onlyIfNotVisible && IsInVisibilityRange())
			yield break;
		yield return null;

		Entity e = EntityManager.instance.SpawnMasterEntity(prefab, Position, Rotation);
        // Adds NextLevelExp until Lvl reaches entityLevel. With entityLevel 1 or lower, no
        // experience is added when the entity already starts at level 1 or above.
        while (e.Lvl < entityLevel)
        {
            e.Controller.Entity.Exp += e.NextLevelExp;
        }

		spawnedEntityList.Add(e);
		e.onStateChanged += OnSpawnedEntityStateChange;

        if (randiusOfRandomSpawnCircle > 0)
        {
            // Random.value lies in [0, 1], so each of x and z gains between 0 and the radius, and
            // both offsets are non-negative.
            e.PositionNonSync += new Vector3(randiusOfRandomSpawnCircle * Random.value, 0, randiusOfRandomSpawnCircle * Random.value);
        }
	}

	void OnSpawnedEntityStateChange ( EntityState before, EntityState after, IEntityControllable entity )
	{
		if(after == EntityState.Dead)
		{
			spawnedEntityList.Remove(entity as Entity);
			entity.LocalEntity.onStateChanged -= OnSpawnedEntityStateChange;

			// Fires again each time the list empties once more after later spawns.
			if(spawnedEntityList.Count == 0 && onAllSpawnsDead != null)
				onAllSpawnsDead ( entity.ComputeLastKiller() , this);
		}
	}

	bool IsInVisibilityRange ()
	{
		float visibilityRange = 8f;
		
		// The query box has a radius of 8. An entity counts only if it is within its own
		// VisibilityRange of the spawner.
		List<Entity> entities = QuadTreeSystem.instance.QuadTree.Query (new QTree.BoundingRect (Position, visibilityRange), 
		                                                                                  (e) => e.HasInRange (Position, e.VisibilityRange) );
		
		return entities.Count > 0;
	}

	void Cachetrans ()
	{
		trans = transform;
	}

}
