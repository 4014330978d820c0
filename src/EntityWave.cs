/*
 * Describes one wave as groups of prefabs, each with a repeat count, its spawn points and whether
 * to pause between repeats. EntitySpawner.SpawnWave walks this data, and TestMe checks it for null
 * references.
 */
using Assets._Controllable.BasicEntity;
using Assets._Maps;
using Assets._Pathfinding;
using System;
using UnityEngine;

public class EntityWave : MonoBehaviour, ITestable
{
    public EntityWave.Prefabs[] entities;
    /// <summary>
    /// Seconds paused after each repetition of a group whose waitAfterSpawn is true.
    /// </summary>
    public float entitySpawnInterval = 0.7f;

    public void TestMe()
    {
        foreach (EntityWave.Prefabs entity in this.entities)
        {
            foreach (EntityWave.SpawnPoint spawnPoint in entity.spawnPoints)
            {
                if ((UnityEngine.Object)spawnPoint.point == (UnityEngine.Object)null)
                    UnityEngine.Debug.LogError((object)"Null spawnpoint in EntityWave", (UnityEngine.Object)this.transform);
            }
            if ((UnityEngine.Object)entity.prefab == (UnityEngine.Object)null)
                UnityEngine.Debug.LogError((object)"Null prefab EntityWave", (UnityEngine.Object)this.transform);
        }
    }

    [System.Serializable]
    public class Prefabs
    {
        public Entity prefab;
        public int count;
        public EntityWave.SpawnPoint[] spawnPoints;
        public bool waitAfterSpawn = true;
    }

    [System.Serializable]
    public class SpawnPoint
    {
        public Transform point;
        /// <summary>
        /// Lane and waypoints are passed to MinionManager for minion entries.
        /// </summary>
        public Lane lane;
        public Waypoints waypoints;
        /// <summary>
        /// For chest entries, holds the object whose Chest component EntitySpawner respawns.
        /// </summary>
        public GameObject gameObject;
    }


}
