using Assets._Maps;
using Assets._Pathfinding;
using UnityEngine;

/// <summary>
/// One wave of a team's minions: which minions, how many of each, and where they enter their lane.
/// </summary>
[System.Serializable]
public class MinionWave
{
    /// <summary>
    /// Seconds after the previous wave.
    /// </summary>
    public float timeSincePreviousWave;
    public Prefabs[] minions;

    [System.Serializable]
    public class Prefabs
    {
        public Minion prefab;
        public int count;
        public SpawnPoint[] spawnPoints;
        /// <summary>
        /// Pause after each round of this minion.
        /// </summary>
        public bool waitAfterSpawn;
    }

    [System.Serializable]
    public class SpawnPoint
    {
        public Transform point;
        public Lane lane;
        public Waypoints waypoints;
    }
}
