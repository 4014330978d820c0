/*
 * Creates skill spawns from pooled prefabs and per-name init values, and rebuilds them on this
 * client when a remote creation arrives. On the entity master, CreateSpawn places the spawn,
 * levels it and runs its callback a frame later. Other clients only park the callback in
 * eventList, keyed by true sender id and spawn name. The entry waits until CreateRemoteSpawn
 * builds the matching spawn or a two-second timer drops it. Init values load once InitDataManager
 * reports its data loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets.game;
using Assets._Debug;
using Assets._Controller;
using ExitGames.Client.Photon;
using System;

public class SpawnManager : Singleton<SpawnManager> {
	
	/// <summary>
	/// Prefabs keyed by entity name. A later registration under the same name replaces the earlier
	/// one, and the map is emptied when the game quits.
	/// </summary>
	Dictionary<string, Entity> allSpawnPrefabs;
	Dictionary<string, SpawnInitValues> spawnInitVals;
    /// <summary>
    /// Pending creation callbacks on non-master clients: the outer key is the sender entity id and
    /// the inner key is the spawn name.
    /// </summary>
    Dictionary<int, Dictionary<string, EventData>> eventList;

	public Dictionary<string, Entity> AllSpawnPrefabs { get { return allSpawnPrefabs; } }

	protected override void Awake(){
		base.Awake();	
		allSpawnPrefabs = new Dictionary<string, Entity>();
        eventList = new Dictionary<int, Dictionary<string, EventData>>();
	}

	void Start(){
		StartCoroutine(CheckInitedData());

        GameManager.instance.onGameQuit += instance_onGameQuit;
	}

    protected override void OnDestroy()
    {
        if (GameManager.instance)
        {
            GameManager.instance.onGameQuit -= instance_onGameQuit;
        }
        base.OnDestroy();
    }

    void instance_onGameQuit()
    {
        allSpawnPrefabs.Clear();
    }

    public void AddSpawnToPrefabs(Entity entity) 
	{ 
		allSpawnPrefabs[entity.name] = entity; 
		
		onEntityLoaded(entity); 

	}
	
	public Entity GetSpawnPrefab(string entity){
		Entity result;
		allSpawnPrefabs.TryGetValue(entity, out result);
		return result;
	}
	
	public Action<Entity> onEntityLoaded;
	
	public ISpawnControllable CreateSpawn(Skill creatingSkill, Vector3 position, string forceSpawn = "", SpawnCreatedEvent onCreate = null){
		return CreateSpawn(creatingSkill, position, Vector3.zero, Vector3.one, forceSpawn, onCreate);
	}

	public ISpawnControllable CreateSpawn(Skill creatingSkill, Vector3 position, Vector3 lookAtPos, Vector3 scale, string forceSpawn = "", SpawnCreatedEvent onCreate = null){
		if(creatingSkill == null){ Debug.LogError("Null creating skill with force spawn " + forceSpawn); return null; }
		if(creatingSkill.Sender == null){ Debug.LogError("Null creating skill Sender in " + creatingSkill.name); return null; }
		if(creatingSkill.Sender.Controller == null){ Debug.LogError("Null creatingskill.Sender.Controller in " + creatingSkill.name); return null; }

        try { 
        // Non-master clients build nothing here because the spawn arrives through
        // CreateRemoteSpawn. Only the callback is stored, and without one there is nothing to wait
        // for.
        if(!(creatingSkill.Sender.Controller.IsEntityMaster)){
            if(onCreate == null){
                return null;
            }
            int senderId = creatingSkill.TrueSender.Id;
            if(!eventList.ContainsKey(senderId)){
                eventList.Add(senderId, new Dictionary<string, EventData>());
            }
            // An empty forceSpawn falls back to the skill's own spawn unit name.
            string spawnName = forceSpawn.Length == 0 ? creatingSkill.SpawnUnit : forceSpawn;
            if(!eventList[senderId].ContainsKey(spawnName)){
                eventList[senderId].Add(spawnName, new EventData(onCreate, 1));
                // Each new pending entry gets a timer that removes it after two seconds if no
                // remote spawn has consumed it first.
                StartCoroutine(eventTimeoutCoroutine(senderId, spawnName));
            } else {
                if(eventList[senderId][spawnName].onCreate != onCreate){
                    DebugManager.LogError("Spawn "+ spawnName + " for hero Id: " + senderId + " already exists with different event !!", this);
                } else {
                    // A repeat request with the same callback only raises the count; no second
                    // timer starts, so the first timer still decides removal.
                    eventList[senderId][spawnName].coroutineCount++;
                }
            }
            return null;
        }
        } catch (Exception ex){
            Debug.LogError("Error in IsEntityMaster block: " + ex);
            return null;
        }

        try
        {
            // Проверка на возможность спавна во избежании спавнов в припятствиях
            Vector3 newPos = AstarPath.active.GetNearest(position).clampedPosition;
            if ((position - newPos).sqrMagnitude > 0.01f)
            {
                position = newPos;
                position.y = HeightMap.GetHeight(newPos);
            }
            ISpawnControllable result = CreateSpawnMethod(creatingSkill.TrueSender, position, lookAtPos, scale,
                forceSpawn.Length == 0 ? creatingSkill.SpawnUnit : forceSpawn);

            if (result == null || creatingSkill == null)
            {
                Debug.LogError("Null spawn or creating skill! Spawn:" + result + " Skill:" + creatingSkill);
            }
            // Sets experience to the next-level threshold repeatedly until the spawn's level
            // reaches the skill's level. The loop depends on each assignment raising Lvl.
            while (result.Lvl < creatingSkill.Level)
            {
                result.Exp = result.NextLevelExp;
            }
            // The callback runs a frame later, after the caller has already received the result.
            StartCoroutine(onCreateCoroutine(onCreate, result));

            return result;
        } catch (Exception ex) {
            Debug.LogError("Error in creating spawn block: " + ex);
        }
        return null;
	}

    IEnumerator onCreateCoroutine(SpawnCreatedEvent onCreate, ISpawnControllable spawn)
    {
        yield return null;
        if (onCreate != null)
        {
            onCreate(spawn);
        }
    }

    IEnumerator eventTimeoutCoroutine(int key, string spawnName, float timeout = 2f){
        yield return new WaitForSeconds(timeout);
        if (eventList.ContainsKey(key) && eventList[key].ContainsKey(spawnName))
        {
            EventData ed = eventList[key][spawnName];
            // The first timer to run out removes the entry, whatever its count.
            ed.coroutineCount = 0;
            eventList[key].Remove(spawnName);
        }
    }
	
	public IEntityControllable CreateRemoteSpawn(ExitGames.Client.Photon.Hashtable data){
		// Reads id, name, owner id, position, facing, scale and an extra value from fixed byte
		// keys. Each read is a direct cast, so a missing entry throws, except the owner id, which
		// falls back to 0.
		int spawnId = (int)data[(byte)1];
		string spawnName = (string)data[(byte)5];
        int spawnOwnerId = 0;
        if (data.Contains((byte)35))
        {
            spawnOwnerId = (int)data[(byte)35];
        } else {
            Debug.LogError("No Owner id for " + spawnName);
        }
        Entity owner = EntityManager.instance.GetEntity(spawnOwnerId);

		Vector3 position = (Vector3)data[(byte)8];
		Vector3 lookAtPos = (Vector3)data[(byte)39];
		Vector3 scale = (Vector3)data[(byte)36];
		
		int extraValue = (int)data[(byte)63];

		// Only non-master owners are accepted; a master builds its spawns through CreateSpawn.
		if(owner.Controller.IsEntityMaster) {
			Debug.LogError("Use only for remote spawn creation!");
			return null;
		}
		
		ISpawnControllable result = CreateSpawnMethod(owner, position, lookAtPos, scale, spawnName, spawnId);

        // Runs the callback that CreateSpawn parked for this owner and name, immediately and
        // without the master's one-frame delay, and then removes it.
        if (eventList.ContainsKey(spawnOwnerId) && eventList[spawnOwnerId].ContainsKey(spawnName))
        {
            SpawnCreatedEvent sce = eventList[spawnOwnerId][spawnName].onCreate;
            if (sce != null)
            {
                sce(result);
            }
            eventList[spawnOwnerId].Remove(spawnName);
        }
		return result;
	}

	ISpawnControllable CreateSpawnMethod(IEntityControllable sender, Vector3 position, Vector3 lookAtPos, Vector3 scale, string spawnName, int spawnId = 0){
		Entity tempSpawn;
		// Both a registered prefab and init values under the same name are required; if either is
		// missing, the result is null.
		if(allSpawnPrefabs.TryGetValue(spawnName, out tempSpawn) == false){
			Debug.LogError("Unable to create spawn: " + spawnName + " because theres no connected prefab to SpawnManager with this name");
			return null;
		}
		SpawnInitValues svi;
		if(spawnInitVals.TryGetValue(spawnName, out svi) == false){
			Debug.LogError("Unable to create spawn: " + spawnName + " because theres no initValue data connected to this name");
			return null;
		}
						
		Entity newSpawn = PersistentSingleton<PoolForEnTities>.instance.TakeOne(tempSpawn);
		// Spawns bound to local position become children of the sender and treat position as an
		// offset from it. Others are parented under this manager at the world position.
		if(svi.localPositionBound){
            newSpawn.transform.parent = sender.Trans;
            newSpawn.transform.localPosition = position;
		} else {
            newSpawn.transform.parent = transform;
            newSpawn.transform.position = position;
		}

        newSpawn.transform.localScale = scale;
        if(lookAtPos != Vector3.zero){
		    newSpawn.transform.LookAt(lookAtPos);
        }
		IEntityController controller;
		
		// The master or slave controller component is picked by the sender's role, so the spawn
		// follows its owner's authority.
		if(sender.Controller.IsEntityMaster){
			controller = newSpawn.GetComponent<EntityMasterController>();
		} else {
			controller = newSpawn.GetComponent<EntitySlaveController>();
		}

		try{
			newSpawn.Initialize(controller, svi, sender.EntityTeam, spawnId);
			newSpawn.EntityName = spawnName;
            ((ISpawnControllable)newSpawn).SpawnOwner = sender;
            ((ISpawnControllable)newSpawn).LookAtPosition = lookAtPos;
			controller.Initialize();
            newSpawn.State = EntityState.Cast;
		} catch (System.Exception ex){
			Debug.LogError(ex);
		}
		return (ISpawnControllable)(controller.Entity);
	}
	
	/// <summary>
	/// Retries every five seconds, each time through a new coroutine, until InitDataManager exists
	/// and reports its data loaded. It then imports the spawn values once.
	/// </summary>
	IEnumerator CheckInitedData(){
		if(PersistentSingleton<InitDataManager>.instance != null && PersistentSingleton<InitDataManager>.instance.DataLoaded){
			ImportSpawnInitVals();	
		} else {
			yield return new WaitForSeconds(5);
			StartCoroutine(CheckInitedData());
		}
	}
	
	void ImportSpawnInitVals(){
		spawnInitVals = new Dictionary<string, SpawnInitValues>();
		if(PersistentSingleton<InitDataManager>.instance.Spawns != null){
			for(int i = 0; i < PersistentSingleton<InitDataManager>.instance.Spawns.Length; i++){
				SpawnInitValues next = PersistentSingleton<InitDataManager>.instance.Spawns[i];
				// Add throws on a duplicate entity name, which ends the import at that entry.
				spawnInitVals.Add(next.entityName, next);	
			}
		}
	}

    /// <summary>
    /// Holds the pending callback and a count of repeat requests; only the timer coroutine resets
    /// the count.
    /// </summary>
    private class EventData
    {
        public SpawnCreatedEvent onCreate = null;
        public int coroutineCount = 0;

        public EventData(SpawnCreatedEvent spawnCreatedEvent, int i)
        {
            this.onCreate = spawnCreatedEvent;
            this.coroutineCount = i;
        }
    }

}
