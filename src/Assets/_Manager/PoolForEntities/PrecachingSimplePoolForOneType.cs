/*
 * Fills a single-prefab pool before anything asks for an instance. On Start it registers the pool,
 * then tries to get the prefab from SpawnManager if the map is loaded. Otherwise it waits for
 * onEntityLoaded to report an entity named prefabName. Either path calls PutSpawnsOnStack. That
 * starts a coroutine which instantiates copies, deactivates them, parents them under this object,
 * pushes them onto the inherited stack and prewarms them. OnDestroy removes the event
 * subscription.
 */
using System.Collections;
using Assets._Controllable.BasicEntity;
using Assets._Others.Interfaces;
using Assets.maps;
using UnityEngine;

namespace Assets._Manager.PoolForEntities
{
    internal class PrecachingSimplePoolForOneType : SimplePoolForOneType
    {
        public int noPrecachedEntities = 2;

        new private void Start()
        {
            // Start hides the base method with new rather than overriding it, so base.Start must
            // be called here or the pool would never be registered under prefabName.
            base.Start();

            if (MapManager.instance.IsMapLoaded) // When /local for sped up testing
            {
                prefab = SpawnManager.instance.GetSpawnPrefab(prefabName);
                // GetSpawnPrefab can return null even when the map is loaded. In that case control
                // falls through to the event subscription, so precaching still happens later.
                if (prefab != null)
                {
                    PutSpawnsOnStack();
                    // Returning here skips the subscription, so a prefab found immediately is not
                    // precached a second time when its load event arrives.
                    return;
                }
            }

            // Register to be informed when prefab is cached
            SpawnManager.instance.onEntityLoaded += OnEntityLoaded;
        }

        private void OnEntityLoaded(Entity entity)
        {
            // Matching uses the exact entity name. Loads of any other entity are ignored.
            if (entity.name == prefabName)
            {
                prefab = entity;
                PutSpawnsOnStack();
            }
        }

        virtual protected void PutSpawnsOnStack()
        {
            StartCoroutine(PutSpawnsOnStackCoroutine());
        }

        private IEnumerator PutSpawnsOnStackCoroutine()
        {
            // Random.value lies between 0 and 1, so the first instance appears after a random
            // delay of up to one second. This staggers pools that start at the same time.
            yield return new WaitForSeconds(Random.value);

            for (int i = 0; i < noPrecachedEntities; i++)
            {
                var e = PrecacheSpawn();
                yield return null;
            }
        }

        protected Entity PrecacheSpawn()
        {
            Entity newInstance = Instantiate(prefab) as Entity;
            // Pooled copies are kept inactive, so they stay hidden and their scripts do not update
            // until something takes them from the pool.
            if (newInstance.gameObject.activeSelf)
            {
                newInstance.gameObject.SetActive(false);
            }
            // Parenting under the pool object keeps inactive copies grouped in the hierarchy.
            newInstance.transform.parent = transform;
            pool.Push(newInstance);

            // Initialize everything
            PrewarmEntity(newInstance);

            return newInstance;
        }

        protected static void PrewarmEntity(Entity e)
        {
            // Passing true includes inactive components. This is required because the instance was
            // deactivated just before this call, and otherwise no IPrewarmable would be found.
            var components = e.gameObject.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (var component in components)
            {
                var prewarmable = component as IPrewarmable;
                if (prewarmable != null)
                {
                    prewarmable.Prewarm();
                }
            }
        }

        new private void OnDestroy()
        {
            // The null check covers teardown where SpawnManager is destroyed before this pool.
            if (SpawnManager.instance != null)
            {
                SpawnManager.instance.onEntityLoaded -= OnEntityLoaded;
            }
        }
    }
}
