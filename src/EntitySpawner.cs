/*
 * Runs timed spawning of minions and chests after a warmup. On GameManager's game start event,
 * StartSpawn launches Warmup, which waits out whatever remains of warmupTimer since the game start
 * time. On the game master only, it then links each WaveTrigger to its named predecessor and
 * starts one WaveSpawner coroutine per active trigger. Each WaveSpawner fires its waves on a
 * timer, and SpawnWave places prefabs at spawn points, routing minions to MinionManager and chests
 * to SpawnChest. A static instance points at the live spawner, and state moves from Inactive to
 * Warmup to Spawning.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class EntitySpawner : MonoBehaviour, ITestable
{
    /// <summary>
    /// Starts at Inactive as the enum default; only Warmup changes it.
    /// </summary>
    private State state;

    public EntitySpawner.WaveTrigger[] waveTriggers;
    public float warmupTimer = 30f;

    /// <summary>
    /// Game start time copied from GameManager when Warmup begins; zero before that.
    /// </summary>
    private float warmupStarted;
    /// <summary>
    /// Counts every placement attempt, including ones SpawnLocalEntity rejects for a null prefab or
    /// an unhandled skin type.
    /// </summary>
    private int numberOfUnitsSpawned;

    public static EntitySpawner instance;

    public float WarmUpTimeLeft
    {
        get
        {
            // With warmupTimer 30 and warmupStarted 100, a server time of 110 gives 20, and any
            // time from 130 on gives 0.
            return Mathf.Max(this.warmupTimer + this.warmupStarted - Singleton<NetworkManager>.instance.ServerTimeInSeconds, 0.0f);
        }
    }

    public EntitySpawner.State InState
    {
        get
        {
            return this.state;
        }
    }
    private void Awake()
    {
        EntitySpawner.instance = this;
    }

    protected void OnDestroy()
    {
        if ((bool)(UnityEngine.Object)Singleton<Assets.game.GameManager>.instance)
            Singleton<Assets.game.GameManager>.instance.onGameStartEvent -= new System.Action(this.StartSpawn);
        // Clears the static reference only if it still points here, so destroying an older spawner
        // does not erase a newer one.
        if ((UnityEngine.Object)EntitySpawner.instance != (UnityEngine.Object)this)
            return;
        EntitySpawner.instance = (EntitySpawner)null;
    }
    public void Start()
    {
        // Spawning begins only when GameManager raises its game start event; OnDestroy removes
        // this same handler.
        Singleton<Assets.game.GameManager>.instance.onGameStartEvent += new System.Action(this.StartSpawn);
    }
    public void StartSpawn()
    {
        UnityEngine.Debug.Log((object)"Starting Entity Spawn counter.. 1.. 2.. 3.. GO!");
        this.StartCoroutine(this.Warmup());
    }
    private IEnumerator Warmup()
    {
        this.state = State.Warmup;
        this.warmupStarted = Singleton<Assets.game.GameManager>.instance.GameStartTime;
        // Subtracts the time already passed since game start, so a late arrival waits only the
        // rest. With warmupTimer 30 and 12 seconds elapsed it waits 18; with 40 elapsed it does
        // not wait.
        float timeToStart = this.warmupTimer - (Singleton<NetworkManager>.instance.ServerTimeInSeconds - this.warmupStarted);
        if ((double)timeToStart > 0.0)
            yield return new WaitForSeconds(timeToStart);
        // Only the game master links and starts triggers; other clients still move to Spawning but
        // run no waves here.
        if (NetworkManager.IsGameMaster)
        {
            foreach (EntitySpawner.WaveTrigger trigger in this.waveTriggers)
            {
                // SingleOrDefault leaves the link null when no trigger has that name and throws
                // when two share it. The link is set in the same iteration that may start the
                // trigger, before its WaveSpawner reads it.
                if (!string.IsNullOrEmpty(trigger.previousTriggerName))
                    trigger.previousTrigger = ((IEnumerable<EntitySpawner.WaveTrigger>)this.waveTriggers).SingleOrDefault<EntitySpawner.WaveTrigger>((System.Func<EntitySpawner.WaveTrigger, bool>)(waveTrigger => waveTrigger.triggerName == trigger.previousTriggerName));
                if (trigger.isActive)
                    this.StartCoroutine(this.WaveSpawner(trigger));
            }
        }
        this.state = State.Spawning;
    }

    public IEnumerator WaveSpawner(EntitySpawner.WaveTrigger trigger)
    {
        if (trigger.previousTrigger != null)
        {
            // An infinite predecessor never reaches its count, so the dependent trigger stops at
            // once.
            if (trigger.previousTrigger.infinite)
            {
                UnityEngine.Debug.LogWarning((object)("Previous trigger is infinite, trigger " + trigger.triggerName + " will never run!"));
                yield break;
            }
            else
            {
                // Polls once per frame until the predecessor has fired count times. A predecessor
                // that never runs, such as an inactive one, keeps this loop waiting.
                while (trigger.previousTrigger.runCount < trigger.previousTrigger.count)
                    yield return null;
            }
        }
        trigger.isRunning = true;
        while (true)
        {
            // Skips the delay only for the first firing when ignoreFirstTriggerTimer is set.
            if (!trigger.ignoreFirstTriggerTimer || trigger.runCount > 0)
                yield return new WaitForSeconds(trigger.timer);
            
            // Each wave runs as its own coroutine, so the waves of one trigger spawn in parallel
            // and this loop does not wait for them.
            foreach (EntityWave wave in trigger.waves)
                this.StartCoroutine(this.SpawnWave(wave));
            
            this.WaveSpawnCallback();
            
            ++trigger.runCount;
            
            // The check follows the increment, so a finite trigger with count 3 fires three times,
            // and one with count 0 still fires once.
            if (!trigger.infinite && trigger.runCount >= trigger.count)
                break;
        }
        trigger.isRunning = false;
    }

    public IEnumerator SpawnWave(EntityWave wave)
    {
        if ((UnityEngine.Object)wave == (UnityEngine.Object)null)
            UnityEngine.Debug.LogWarning((object)"[SPAWNER] Missing wave detected!");
        else
        {
            foreach (EntityWave.Prefabs entity in wave.entities)
            {
                // Each repetition places one unit at every spawn point of the group, then may
                // pause. With count 3 and two points that gives six units and, with
                // waitAfterSpawn, three pauses.
                for (int index = 0; index < entity.count; ++index)
                {
                    foreach (EntityWave.SpawnPoint spawn in entity.spawnPoints)
                    {
                        ++this.numberOfUnitsSpawned;
                        this.SpawnLocalEntity(entity.prefab, spawn);
                    }
                    if (entity.waitAfterSpawn)
                        yield return new WaitForSeconds(wave.entitySpawnInterval);
                }
            }
        }
    }
    public delegate void WaveEvent();

    public event EntitySpawner.WaveEvent WaveSpawnCallback;


    private void SpawnLocalEntity(Assets._Controllable.BasicEntity.Entity prefab, EntityWave.SpawnPoint spawn)
    {
        if ((UnityEngine.Object)prefab == (UnityEngine.Object)null)
        {
            UnityEngine.Debug.LogError((object)("Null prefab in spawner " + spawn.point), (UnityEngine.Object)spawn.point);
            return;
        }
        // Handles only the chest and the four minion skin types; any other type is skipped without
        // a log.
        switch (prefab.SkinType)
        {
            case Assets._Controllable.BasicEntity.SkinType.Chest:
                this.SpawnChest(prefab, spawn);
                break;

            case Assets._Controllable.BasicEntity.SkinType.MinionRangeWest:
            case Assets._Controllable.BasicEntity.SkinType.MinionRangeEast:
            case Assets._Controllable.BasicEntity.SkinType.MinionMeeleEast:
            case Assets._Controllable.BasicEntity.SkinType.MinionMeeleWest:
                // The prefab is cast to Minion, and its awakeTeam is passed on with the spawn
                // point's lane and waypoints.
                Singleton<MinionManager>.instance.SpawnCachedMinion((Minion)prefab, spawn.point, prefab.awakeTeam, true, spawn.lane, spawn.waypoints);
                break;
        }
    }

    private void SpawnChest(Assets._Controllable.BasicEntity.Entity prefab, EntityWave.SpawnPoint spawn)
    {
        Chest chest = null;
        // The chest comes from the spawn point's gameObject.
        if (spawn.gameObject != null)
            chest = spawn.gameObject.GetComponent<Chest>();
        if (chest == null)
        {
            UnityEngine.Debug.LogWarning("[SPAWNER] Chest not connected!");
            return;
        }

        // Respawns only after more than 300 seconds of Time.time since the chest's last state
        // change; otherwise nothing happens.
        if (UnityEngine.Time.time - chest.LastStateChangeTime > 300f) //5 minutes
        {
            chest.Controller.Respawn(chest.SpawnPoint);
            // Each pass sets Exp just past the next level's threshold, relying on the Exp setter
            // to raise Lvl, until the chest reaches MinionManager's requested level.
            while (chest.Lvl < Singleton<MinionManager>.instance.RequestedMinionLvl)
                chest.Controller.Entity.Exp = chest.NextLevelExp + 1;
        }
    }

    public void TestMe()
    {
        // Logs an error for each null wave in any trigger, with the spawner's transform as
        // context.
        foreach (EntitySpawner.WaveTrigger waveTrigger in this.waveTriggers)
        {
            foreach (EntityWave wave in waveTrigger.waves)
            {
                if ((UnityEngine.Object)wave == (UnityEngine.Object)null)
                    UnityEngine.Debug.LogError((object)"Null EntityWave in WaveTrigger in EntitySpawner", (UnityEngine.Object)this.transform);
            }
        }
    }

    internal enum State
    {
        Inactive,
        Warmup,
        Spawning,
    }

    [System.Serializable]
    public class WaveTrigger
    {
        public string triggerName;
        public EntityWave[] waves;
        /// <summary>
        /// Seconds between firings, also waited before the first firing unless
        /// ignoreFirstTriggerTimer is set.
        /// </summary>
        public float timer = 30f;
        public bool infinite = true;
        /// <summary>
        /// Number of firings, read only when infinite is false.
        /// </summary>
        public int count;
        public bool isActive = true;
        public bool ignoreFirstTriggerTimer;
        public string previousTriggerName;
        /// <summary>
        /// Set by Warmup from previousTriggerName on the game master when the name is non-empty.
        /// </summary>
        public EntitySpawner.WaveTrigger previousTrigger;
        /// <summary>
        /// Runtime state: isRunning spans start to last firing, and runCount counts completed
        /// firings, which dependent triggers poll.
        /// </summary>
        internal bool isRunning;
        internal int runCount;
    }
}
