/*
 * Runs a power-up quest that places a fixed pool of EntityActivator objects on named spots during
 * play. Awake can swap the pool for a game-mode-specific set, and OnStartQuest sorts activators
 * and spots by ordinal name so that every client indexes them the same way. Only the game master
 * runs the spawn loop. Every spawnInterval it fills free, active spots and publishes the chosen
 * activator's index through the ActivatorChange bundle value, and OnActivatorChange on each client
 * turns that index back into an activator and refreshes it. Other clients only deactivate the pool
 * once the map is initialized, and the usedTransforms and activatorToPlatform maps exist only on
 * the game master.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.maps;
using Assets._Controllable._Initializer;
using System.Linq;


public class PowerUpsQuest : Quest
{
    public int spawnsPerInterval = 2;
    public float spawnInterval = 20;
    public EntityActivator[] activatorsToRandomEnable;
    public List<Transform> activatorPlaces;
    public Transform[] activatorPlacesAddtitional;

    public SpecialModeData[] specialModesData;

    protected IDataBundle data;
    protected Dictionary<Transform, EntityActivator> usedTransforms;
    public Dictionary<EntityActivator, MinesPlatform> activatorToPlatform;
    protected SpecialModeData specialData;
    private MinesQuest minesQuest;

    /// <summary>
    /// Every entry whose gameMode matches the loaded map is applied in turn, so when several match,
    /// the last one decides specialData and the replacement pool.
    /// </summary>
    protected virtual void Awake()
    {
        if (specialModesData != null && specialModesData.Length > 0)
        {
            foreach (var md in specialModesData)
            {
                if (md.gameMode == MapManager.instance.LastLoadedMap.gameMode)
                {
                    specialData = md;

                    if (md.activatorsToReplace != null && md.activatorsToReplace.Length > 0)
                    {
                        foreach (var act in activatorsToRandomEnable) // disable all activators
                            act.gameObject.SetActive(false);
                        foreach (var act in md.activatorsToReplace)
                            act.gameObject.SetActive(true);

                        activatorsToRandomEnable = md.activatorsToReplace;
                    }
                }
            }
        }
    }

    protected virtual void Start()
    {
        // OnActivatorChange fires on each client when the master writes a new ActivatorChange
        // value.
        data = BundleManager.NewBundle(0);
        data.addOnChangeEvent(Assets._Network.Codes.BundleProperty.ActivatorChange, OnActivatorChange);
	
		minesQuest = QuestManager.instance.GetQuest<MinesQuest>();
    }

    [SerializeField]
    public int ActivatorChange
    {
        get { return data.getInt(Assets._Network.Codes.BundleProperty.ActivatorChange, 0); }
        set
        {
            if (NetworkManager.IsGameMaster)
                data.setInt(Assets._Network.Codes.BundleProperty.ActivatorChange, value);
        }
    }

    public override QuestType QuestType
    {
        get { return QuestType.PowerUps; }
    }

    /// <summary>
    /// Only an index crosses the network, so the ordinal name sort must give the same activator
    /// order on every client before any change arrives.
    /// </summary>
    protected override void OnStartQuest()
    {
        // сортируем активаторы по именам
        System.Array.Sort<EntityActivator>(activatorsToRandomEnable, ActivatorCompare);

        // In DeathMatch the extra spots are appended before sorting, so RandomData from/range
        // windows index the combined, name-sorted list.
        if (MapManager.instance.LastLoadedMap.gameMode == GameMode.DeathMatch)
            activatorPlaces.AddRange(activatorPlacesAddtitional);
        // аналогично для мест расположения активаторов
        activatorPlaces.Sort(ActivatorPlacesCompare);

        if (NetworkManager.IsGameMaster)
        {
            usedTransforms = new Dictionary<Transform, EntityActivator>();
            activatorToPlatform = new Dictionary<EntityActivator, MinesPlatform>();
            StartCoroutine(ActivatorCoroutine());
        }
        else
            StartCoroutine(DisableActivatorCoroutine());
    }

    int ActivatorCompare(EntityActivator x, EntityActivator y)
    {
        return string.CompareOrdinal(x.name, y.name);
    }

    int ActivatorPlacesCompare(Transform x, Transform y)
    {
        return string.CompareOrdinal(x.name, y.name);
    }

    IEnumerator ActivatorCoroutine()
    {
        // Polls once a second until the map is initialized, or until there is no PreInitializer,
        // and then turns every activator off before the first spawn.
        while (PreInitializer.instance != null && !PreInitializer.instance.LastMapInitialized)
            yield return new WaitForSeconds(1f);

        foreach (var activator in activatorsToRandomEnable) // деактивируем активаторы
        {
            activator.Controller.Entity.Active = false;
        }

        yield return new WaitForSeconds(1f);

        while (GameStateManager.Current.Type == GameStateType.PlayingGame)
        {
            if (specialData != null && specialData.randomData != null && specialData.randomData.Length > 0)
            {
                foreach (var rd in specialData.randomData)
                {
                    // Counts the activators already shown in the window [from, from + range). Only
                    // the shortfall is spawned: spawnCount 3 with 1 active gives 2 Spawn calls,
                    // and none when the window is already full.
                    int enabledActivators = 0;
					for(int i = 0; i < rd.range; ++i)
					{
						Transform activatorPlace = activatorPlaces[rd.from + i];
						EntityActivator placedActivator = null;
						if (usedTransforms.TryGetValue(activatorPlace, out placedActivator) && placedActivator.Active)
							enabledActivators++;
					}

                    for (int i = 0; i < rd.spawnCount - enabledActivators; i++)
                    {
                        Spawn(rd.from, rd.range);
                    }
                }
            }
            else
            {
                // Without RandomData, spawnsPerInterval spawns are tried over all spots each
                // interval, whatever is already active; each one returns quietly when no spot is
                // free.
                for (int i = 0; i < spawnsPerInterval; i++)
                {
                    Spawn(0, activatorPlaces.Count);
                }
            }

            yield return new WaitForSeconds(spawnInterval);
        }
    }

    IEnumerator DisableActivatorCoroutine()
    {
        while (PreInitializer.instance != null && !PreInitializer.instance.LastMapInitialized)
            yield return new WaitForSeconds(1f);

        foreach (var activator in activatorsToRandomEnable) // деактивируем активаторы
        {
            activator.Controller.Entity.Active = false;
        }
    }

    /// <summary>
    /// Places one free activator on a free spot inside activatorPlaces[fromPlaces .. fromPlaces +
    /// range) and publishes its index. Any exception is logged so that it doesn't stop the spawn
    /// loop.
    /// </summary>
    void Spawn(int fromPlaces, int range)
    {
        try
        {
            Transform freePlace = null;
            // Scans the window circularly from a random offset: with fromPlaces 2, range 4 and
            // startFrom 3 it checks indices 5, 2, 3, 4. A spot qualifies when its GameObject is
            // active and it holds no activator or only an inactive one.
            int startFrom = Random.Range(0, range);
            for (int i = 0; i < range; ++i)
            {
                Transform activatorPlace = activatorPlaces[fromPlaces + (i + startFrom) % range];
                if (activatorPlace.gameObject.activeSelf)
                {
                    EntityActivator placedActivator = null;
                    if (!usedTransforms.TryGetValue(activatorPlace, out placedActivator))
                    {
                        freePlace = activatorPlace;
                        break;
                    }
                    else if (!placedActivator.Active)
                    {
                        freePlace = activatorPlace;
                        break;
                    }
                }
            }
            if (freePlace == null)
                return;


            // Picks a random start, searches forward for an inactive activator and, failing that,
            // backward from just before the start, so an inactive activator is found whenever one
            // exists.
            int activatorIndex = Random.Range(0, activatorsToRandomEnable.Length);
            EntityActivator activator = null;
            for (int i = activatorIndex; i < activatorsToRandomEnable.Length; i++)
            {
                if (!activatorsToRandomEnable[i].Active)
                {
                    activator = activatorsToRandomEnable[i];
                    activatorIndex = i;
                    break;
                }
            }
            if (activator == null)
            {
                for (int i = activatorIndex - 1; i >= 0; --i)
                {
                    if (!activatorsToRandomEnable[i].Active)
                    {
                        activator = activatorsToRandomEnable[i];
                        activatorIndex = i;
                        break;
                    }
                }
            }

            if (activator)
            {
                activator.Controller.Entity.Active = true;
                activator.Controller.Entity.FixedPosition = freePlace.position;
                // Each activator maps to one spot at most: its older entries are dropped before
                // the new one is recorded.
                foreach (var staleKey in usedTransforms.Where(p => p.Value == activator && p.Key != freePlace).Select(p => p.Key).ToList())
                    usedTransforms.Remove(staleKey);
                usedTransforms[freePlace] = activator;
				
				if (minesQuest)
				{
					GameObject freeGo = freePlace.gameObject;
					//find platform for activator
                    MinesPlatform platform = minesQuest.AllPlatforms.FirstOrDefault(p => p.goToDisableOnFalling == freeGo);
                    if (platform)
                        activatorToPlatform[activator] = platform;
				}
            }

            ActivatorChange = activatorIndex;
        }
        catch(System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Turns off any activator whose spot GameObject has been deactivated, for example the object a
    /// MinesPlatform hides when it falls.
    /// </summary>
    public void CheckActivatorPlacesForDisable()
    {
        foreach (var place in usedTransforms)
        {
            if (!place.Key.gameObject.activeSelf && place.Value.Active)
                place.Value.Active = false;
        }
    }

    private void OnActivatorChange(Assets._Network.Codes.BundleProperty key, object value, System.Type type)
    {
        // value is an index into the name-sorted activatorsToRandomEnable, and it is valid only
        // because every client sorted the same array in OnStartQuest.
        int ind = (int)value;
        EntityActivator activator = activatorsToRandomEnable[ind];
        activator.UpdateQTree(true);
    }

    [System.Serializable]
    public class SpecialModeData //Dynamic activatorsToRandomEnable for DM, TDM
    {
        public GameMode gameMode;
        public EntityActivator[] activatorsToReplace;
        public RandomData[] randomData;

        [System.Serializable]
        public class RandomData
        {
            public int from;
            public int range;
            public int spawnCount;

        }
    }
}
