/*
 * Runs the minion wave cycle and creates minions. SpawnMinions waits until StartSpawn sets
 * startSpawnTime, then loops over the waves forever: the game master sends a spawn-wave message,
 * and every instance waits for AllowSpawn and the debug spawn option before SpawnWave places the
 * minions. SpawnCachedMinion reuses an inactive minion of the same team and skin, or falls back to
 * InstantiateMinion, which PreloadMinions and SpawnNetworkMinion also call. LevelUp raises the
 * requested minion level at most once per levelUpIntervalTime, both from the entity spawner's wave
 * callback and after each wave.
 */
using UnityEngine;
using System.Collections;
using Assets._Client;
using System.Collections.Generic;
using Assets._Debug;
using Assets._Controllable.BasicEntity;
using ExitGames.Client.Photon;
using Assets._Maps;
using Assets._Pathfinding;

public class MinionManager : Singleton<MinionManager>
{
    private float startSpawnInterval;
    private float singleSpawnInterval;
    public float levelUpIntervalTime;
    [HideInInspector]
    public float startSpawnTime = float.PositiveInfinity;
    private float lastSpawnTime = float.PositiveInfinity;
    public PreloadPrefabs[] preloadPrefabs;
    public Transform preloadSpawn;

    private float lastLevelUpTime;
    private bool spawnAllowed;
    /// <summary>
    /// Starts at 0 and only ever increases, through LevelUp.
    /// </summary>
    private int requestedMinionLvl;

    private bool firstSpawn = true;

    // Use this for initialization
    private void Start()
    {
        if (EntitySpawner.instance)
        {
            EntitySpawner.instance.WaveSpawnCallback += LevelUp;
        }
        // One interval in the past lets the first LevelUp pass its check. Example: interval 60
        // gives -60, so a call at time 5 sees -60 + 60 = 0 < 5 and raises the level.
        lastLevelUpTime = -levelUpIntervalTime;
    }

    private void LevelUp()
    {
        // Strictly less than, so repeated calls within one interval add one level at most.
        // Example: interval 30 and last level-up at 100: a call at 120 is ignored and a call at
        // 131 increments.
        if (lastLevelUpTime + levelUpIntervalTime < Time.time)
        {
            lastLevelUpTime = Time.time;
            requestedMinionLvl++;
        }

        lastSpawnTime = Time.time;
    }
    /// <summary>
    /// Endless coroutine; it only ends when the coroutine is stopped from outside.
    /// </summary>
    public IEnumerator SpawnMinions(MinionWave[] waves, Team team)
    {
        while (startSpawnTime > Time.time)
        {
            yield return null;
        }


        yield return new WaitForSeconds(startSpawnInterval);

        while (true)
        {
            foreach (MinionWave wave in waves)
            {
                yield return new WaitForSeconds(wave.timeSincePreviousWave);
                // Only the master announces the wave, but every instance, master included, then
                // blocks below until AllowSpawn is called.
                if (NetworkManager.IsGameMaster)
                {
                    SendSpawnWave();
                }

                // Both gates are polled once per frame, and the debug option can pause spawning
                // even after permission is given.
                while(!spawnAllowed || !DebugManager.options[DebugOption.spawn])
                {
                    yield return null;
                }
                // Waiting on the nested coroutine keeps the next wave's delay from starting until
                // every minion of this wave, with its pauses, has spawned.
                yield return StartCoroutine(SpawnWave(wave, team));
                LevelUp();
                // Cleared after each wave, so every wave needs its own AllowSpawn call.
                spawnAllowed = false;
            }
        }
    }
    /// <summary>
    /// Each prefab entry spawns in count rounds. Each round puts one minion at every spawn point.
    /// Example: count 3 and two spawn points give 6 minions in 3 rounds, with a singleSpawnInterval
    /// pause after each round when waitAfterSpawn is set.
    /// </summary>
    public IEnumerator SpawnWave(MinionWave wave, Team team)
    {
        foreach(MinionWave.Prefabs minion in wave.minions)
        {
            for (int i = 0; i < minion.count; i++)
            {
                foreach (MinionWave.SpawnPoint spawn in minion.spawnPoints)
                {
                    SpawnCachedMinion(minion.prefab, spawn.point, team, true, spawn.lane,spawn.waypoints);
                }
                if(minion.waitAfterSpawn)
                {
                    yield return new WaitForSeconds(singleSpawnInterval);
                }
            }
        }
    }

    /// <summary>
    /// Reuses the first inactive minion of the team with the prefab's skinType. It sets the
    /// minion's lane, rotation and path (the path only under a master controller), respawns it at
    /// the point and marks it active. The activate flag only matters when a new minion has to be
    /// made.
    /// </summary>
    public Minion SpawnCachedMinion(Minion minionPref, Transform spawnPoint, Team team, bool activate, Lane lane, Waypoints waypoints = null)
    {
        if(spawnPoint == null)
        {
            Debug.LogError("Spawn Point is NULL, set in on map in wave");
        }
        
        foreach (Minion cachedMinion in Singleton<EntityManager>.instance.GetEntitiesOfType(team, EType.Minion))
        {
            if (!cachedMinion.Active && cachedMinion.skinType == minionPref.skinType)
            {
                cachedMinion.MinionLane = lane;
                cachedMinion.Rotation = spawnPoint.rotation;
                MinionMasterController masterController = cachedMinion.Controller as MinionMasterController;
                if (masterController != null)
                {
                    masterController.SetLane(waypoints);
                }
                cachedMinion.Controller.Respawn(spawnPoint.position);
                cachedMinion.SpawnPoint = spawnPoint.position;
                cachedMinion.Controller.Entity.Active = true;
                return cachedMinion;
            }
        }
        return InstantiateMinion(minionPref, spawnPoint, team, activate, lane, waypoints);
    }
    /// <summary>
    /// Builds a minion from network data. The value under key 31 is an index into
    /// EntityManager.skins; the values under keys 4 and 20 are cast to team and lane; the value
    /// under key 1 is the entity id. The minion is placed at preloadSpawn, active and without
    /// waypoints.
    /// </summary>
    public IEntityControllable SpawnNetworkMinion(ExitGames.Client.Photon.Hashtable data)
    {
        Minion skin = (Minion)EntityManager.skins[(int)data[(byte)31]];
        Team team = (Team)(byte)data[(byte)4];
        Lane lane = (Lane)(byte)data[(byte)20];
        Minion minion = InstantiateMinion(skin, preloadSpawn, team, true,lane, null, (int)data[(byte)1]);
        return minion;
    }
    /// <summary>
    /// Lazy: a minion is created only as the caller advances the enumerator. Each step yields the
    /// next id. Example: id 10 with counts 2 and 1 checks ids 10, 11, 12 and yields 11, 12, 13. An
    /// id already taken is skipped without creating a minion.
    /// </summary>
    public IEnumerator<int> PreloadMinions(int id)
    {
        foreach(PreloadPrefabs preload in preloadPrefabs)
        {
            for (int i = 0; i < preload.count; i++)
            {
                if (Singleton<EntityManager>.instance.GetEntity(id) == null)
                {
                    InstantiateMinion(preload.prefab, preloadSpawn, preload.prefab.awakeTeam, false, Lane.Top, null, id);
                }
                yield return ++id;
            }
        }
    }
    public Minion InstantiateMinion(Minion minionPref, Transform spawnPoint, Team team, bool activate, Lane lane, Waypoints waypoints, int entityId = 0)
    {
        // Ranged prefabs take the range init values and all other weapon types take the melee
        // values.
        MoveAttackerInitValues values = minionPref.weaponType == WeaponType.Range ? PersistentSingleton<InitDataManager>.instance.MinionRange : PersistentSingleton<InitDataManager>.instance.MinionMelee;
        // The prefab name followed by the id, so the default id 0 appends "0".
        values.entityName = minionPref.name + entityId;

        GameObject minionsH = GameObject.Find("_minions");

        // Without the "_minions" parent object nothing is created, and callers such as
        // SpawnCachedMinion pass the null on.
        if(minionsH == null)
        {
            Debug.LogWarning("Scene is not ready");
            return null;
        }

        Minion minion = (Minion)UnityEngine.Object.Instantiate(minionPref, spawnPoint.position, spawnPoint.rotation);
        minion.transform.parent = minionsH.transform;

        GameObject minionGO = minion.gameObject;

        Assets._Controller.IEntityController minionController;
        // The controller component depends on the role: the master drives the minion with
        // MinionMasterController, other instances use MinionSlaveController.
        if (NetworkManager.IsGameMaster)
        {
            minionController = minionGO.GetComponent<MinionMasterController>();
        }
        else
        {
            minionController = minionGO.GetComponent<MinionSlaveController>();
        }
        minion.MinionLane = lane;
        minion.SpawnPoint = spawnPoint.position;
        minion.Initialize(minionController, values, team, entityId);
        minion.Active = activate;

        minionController.Initialize();
        // The cast below is valid only because the master branch above picked
        // MinionMasterController.
        if (NetworkManager.IsGameMaster)
        {
           ((MinionMasterController)minionController).SetLane(waypoints);
        }
        
        return minion;
    }

    private void SendSpawnWave()
    {
        lastSpawnTime = Time.time;
        Singleton<NetworkManager>.instance.SendSpawnWave();
    }

    public void AllowSpawn()
    {
        spawnAllowed = true;
    }

    /// <summary>
    /// A wave already waiting for permission keeps waiting until the next AllowSpawn call.
    /// </summary>
    public void StopSpawn()
    {
        spawnAllowed = false;
        lastSpawnTime = float.PositiveInfinity;
    }

    /// <summary>
    /// Releases SpawnMinions' first wait on its next frame. It also pushes lastLevelUpTime to the
    /// first spawn time. Example: startSpawnInterval 5 and levelUpIntervalTime 30, started at 100,
    /// gives no level-up before time 135.
    /// </summary>
    public void StartSpawn()
    {
        Debug.Log("Starting Minion Spawn counter.. 1.. 2.. 3.. GO!");
        
        startSpawnTime = Time.time;
        lastSpawnTime = Time.time + startSpawnInterval;
        lastLevelUpTime = lastSpawnTime;
    }
    public int RequestedMinionLvl
    {
        get { return requestedMinionLvl; }
    }
    /// <summary>
    /// Only West and East minions are collected. Their animation object is destroyed and their
    /// renderer hidden, but the entities themselves stay.
    /// </summary>
    public void DestroyMinions()
    {
        var entityList = new List<Entity>();
        entityList.AddRange(Singleton<EntityManager>.instance.GetEntitiesOfType(Team.West, Assets._Controllable.BasicEntity.EType.Minion));
        entityList.AddRange(Singleton<EntityManager>.instance.GetEntitiesOfType(Team.East, Assets._Controllable.BasicEntity.EType.Minion));

        foreach (Entity entity in entityList)
        {
            Object.Destroy(entity.animationObject);
            entity.MainRenderer.enabled = false;
        }
    }
    /// <summary>
    /// Reactor are spawn via Coroutine so StopAllCoroutines do this.
    /// </summary>
    public void DisableMinionsAI()
    {
        List<Entity> entityList = new List<Entity>();
        entityList.AddRange(Singleton<EntityManager>.instance.GetEntitiesOfType(Team.West, Assets._Controllable.BasicEntity.EType.Minion));
        entityList.AddRange(Singleton<EntityManager>.instance.GetEntitiesOfType(Team.East, Assets._Controllable.BasicEntity.EType.Minion));

        foreach (Entity entity in entityList)
        {
            // Stops every coroutine on the Reactor component, not only the AI ones.
            entity.GetComponent<Reactor>().StopAllCoroutines();
        }
        Debug.LogWarning("Here may be a problem",this);
    }
    /// <summary>
    /// EntityPath are spawn via Coroutine so StopAllCoroutines do this.
    /// </summary>
    public void DisableEntityPath()
    {
        List<Entity> entityList = new List<Entity>();
        entityList.AddRange(Singleton<EntityManager>.instance.GetEntitiesOfType(Team.West, Assets._Controllable.BasicEntity.EType.Minion));
        entityList.AddRange(Singleton<EntityManager>.instance.GetEntitiesOfType(Team.East, Assets._Controllable.BasicEntity.EType.Minion));

        foreach (Entity entity in entityList)
        {
            // Likewise halts every coroutine running on the EntityPath component.
            entity.GetComponent<EntityPath>().StopAllCoroutines();
        }
    }

    /// <summary>
    /// Serializable so the inspector can list how many instances of each prefab PreloadMinions
    /// creates.
    /// </summary>
    [System.Serializable]
    public class PreloadPrefabs
    {
        public Minion prefab;
        public int count;
    }
}
