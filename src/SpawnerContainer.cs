using Assets._Controllable.BasicEntity;
using UnityEngine;

/// <summary>
/// This class accumulates state from other spawners.
/// </summary>
public class SpawnerContainer : MonoBehaviour
{
    public  Spawner[] spawners;
    public delegate void OnAllSpawnsGroupDead(IAttackerControllable lastKiller, SpawnerContainer sGroup);
    public event OnAllSpawnsGroupDead onAllSpawnsDead;

    void Start () 
    {
        foreach (var spawner in spawners)
        {
            spawner.onAllSpawnsDead += OnAllSpawnsInSpawnerDead;
        }
	}

    //If all spawns are dead, we notify that all spawners from group are dead.
    private void OnAllSpawnsInSpawnerDead(IAttackerControllable lastKiller, Spawner spawner)
    {
        // This runs each time one spawner is wiped out, but the group event fires only when every
        // spawner's list is empty, so only the last one raises it.
        if (AliveSpawns == 0 && onAllSpawnsDead != null)
        {
            onAllSpawnsDead(lastKiller, this);
        }
    }

    public int AliveSpawns
    {
        get
        {
            int alive = 0;
            foreach (var spawner in spawners)
            {
                // The count is live, taken from each spawner's current list, so a spawner that
                // respawns in the meantime holds the group event back.
                alive += spawner.SpawnedEntityList.Count;
            }
            return alive;
        }
    }
}
