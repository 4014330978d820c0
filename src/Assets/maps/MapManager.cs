/*
 * Keeps the inspector-configured map list, answers lookups by type, name or scene, and drives map
 * loading. LoadMap picks a map, prepares the matching in-game settings and starts
 * LoadAllBundlesAndMap, which gathers the map's cached bundles, loads the main scene through
 * LoadLevel and then, via OnMainSceneLoaded, waits for StaticObjectsManager to finish before
 * setting IsMapLoaded and raising onLoadMapFinished. The bundle list found for each base folder is
 * kept in dependencyMapInfo so UnloadBundles can release it later. Debug console commands set up
 * solo or multiplayer test sessions and store the scene name that LoadMap reports for test maps.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;

namespace Assets.maps
{
/// <summary>
/// Manage access to maps 
/// </summary>
public class MapManager : Singleton<MapManager>{
#region properties

	/// <summary>
	/// Searched in order by every lookup below, so when two entries match, the earlier one wins.
	/// </summary>
	public Map[] maps;

    public string MatchMakingMapsSeparator = ":";

	/// <summary>
	/// The current minimap texture of the map that is being played.
	/// </summary>
	[HideInInspector]
	public Texture currentMinimap;

	/// <summary>
	/// The current size of the map being play
	/// </summary>
	[HideInInspector]
	public Vector2 currentMapSize;
	
	/// <summary>
	/// The current map middle.
	/// </summary>
	[HideInInspector]
	public Vector3 currentMapMiddle3D;

	/// <summary>
	/// The left bottom of the map.
	/// </summary>
	[HideInInspector]
	public Vector2 currentMapLeftBot;
#endregion

#region fields

	/// <summary>
	/// Whether the map has been loaded.
	/// </summary>
	private bool isMapLoaded;

	/// <summary>
	/// The last map loaded.
	/// </summary>
	private Map lastLoadedMap;

    //needed for the testmap command..
    private string baseTestMapName;

    
    /// <summary>
    /// Maps a base folder such as "arena" to the bundle paths found for it. It is written when a
    /// map loads and read by UnloadBundles, and it is kept across loads so a later load can reuse
    /// the list if the updater's cache no longer lists those bundles.
    /// </summary>
    private Dictionary<string, List<string>> dependencyMapInfo = new Dictionary<string, List<string>>();
#endregion

    /// <summary>
    /// Raised once the map scene is loaded and StaticObjectsManager has finished, or right after
    /// the scene loads if there is no StaticObjectsManager.
    /// </summary>
    public event Action onLoadMapFinished;

    #region Unity Callbacks

    void Start() {
        // + Map stuff
        DebugConsole.RegisterCommand("map", TogleMapTexture, new string[0]);
        DebugConsole.RegisterCommand("testmap", TestMap, new string[0]);
        DebugConsole.RegisterCommand("testmapm", TestMapMulti, new string[0]);
        StartCoroutine(TryTestMap());
    }

    #endregion

    /// <summary>
    /// Returns a new list, which is empty when no map has the given type.
    /// </summary>
    public List<Map> GetMaps(MapType type)
	{
		List<Map> map = new List<Map>();
		foreach(Map m in maps)
		{
			if(m.mapType == type)
			{
				map.Add(m);
			}
		}
		return map;
	}

	/// <summary>
	/// Exact, case-sensitive name match, returning null when nothing matches; unlike LoadMap, a
	/// partial name finds nothing here.
	/// </summary>
	public Map GetMap(string name)
	{
		foreach(Map m in maps)
		{
			if(m.mapName == name)
			{
				return m;
			}
		}
		return null;
	}
	
	public Map GetMapFromScene(string sceneName)
	{
		foreach(Map m in maps)
		{
			if(m.mapSceneName == sceneName)
			{
				return m;
			}
		}
		return null;
	}

    #region Debug
    // - Debug Console Commands
    private static object TogleMapTexture(string[] strings) {
        // The state of this one renderer decides the direction: if it is on, every child of
        // terrain_mapped is hidden, otherwise every child is shown.
        if (GameObject.Find("3x3_terrainL1").renderer.enabled) {
            foreach (Transform child in GameObject.Find("terrain_mapped").transform) {
                child.renderer.enabled = false;
            }
            return "map renderer disabled!";
        }

        foreach (Transform child in GameObject.Find("terrain_mapped").transform) {
            child.renderer.enabled = true;
        }
        return "map renderer enabled!";
    }
    #endregion

    #region Properties


    /// <summary>
    /// Gets whether the map is loaded.
    /// </summary>
    /// <value><c>true</c> if is map loaded; otherwise, <c>false</c>.</value>
    public bool IsMapLoaded
	{
		get { return isMapLoaded; }
	}

	/// <summary>
	/// Gets the last loaded map.
	/// </summary>
	/// <value>The last loaded map.</value>
	public Map LastLoadedMap
	{
		get { return lastLoadedMap; }
	}
	#endregion

	#region Methods
	
	/// <summary>
	/// Loads the map with the specified name.
	/// </summary>
	/// <param name="mapName">the name of the map to load.</param>
	public void LoadMap(string mapName)
	{
		// Cleared first so IsMapLoaded reads false for the whole load, until
		// staticObjectsManager_onLoadFinish sets it again.
		isMapLoaded = false;
		for(int i = 0; i < maps.Length; i++)
		{
			// Substring match: the first map whose name contains mapName is taken, so "dm" selects
			// the first of several deathmatch maps. If nothing matches, lastLoadedMap keeps the
			// previous load's map, and on a first load it is null, so mapName must match some map.
			if(maps[i].mapName.Contains(mapName))
			{
				lastLoadedMap = maps[i];
				break;
			}
		}

		bool hasFoundSetting = false;
		foreach(InGameSettings settings in PersistentSingleton<InitDataManager>.instance.InGameSettings)
		{
			if(settings.gameMode == lastLoadedMap.gameMode)
			{
				settings.Setup();
				hasFoundSetting = true;
                // Any map name containing "test" in any casing lets players start without the lock
                // time.
                if (Utilities.Contains(mapName, "test", StringComparison.OrdinalIgnoreCase)) {
                    settings.playersStartLockTime = 0; // for quick enter
                }
				break;
			}
		}
		if(!hasFoundSetting)
		{
			Debug.LogError("Unable to load settings for " + mapName);
		}
        // Test scenes report baseTestMapName, set by the test commands, as the main scene, so the
        // rest of the game treats them as that regular map.
        if (Utilities.Contains(lastLoadedMap.mapSceneName, "test", StringComparison.OrdinalIgnoreCase)) {
            StaticObjectsManager.CurrentMainSceneName = baseTestMapName;
        }
        else {
            StaticObjectsManager.CurrentMainSceneName = lastLoadedMap.mapSceneName;
        }
        Debug.Log("Loading map: " + lastLoadedMap.mapName + " Game Mode: " + lastLoadedMap.gameMode);
        StartCoroutine(LoadAllBundlesAndMap(lastLoadedMap.mapSceneName));
    }


	
	public IEnumerator LoadLevel(string levelName)
	{
		Application.LoadLevel(levelName);
		// Waits one frame so the new scene's objects exist before OnMainSceneLoaded searches for
		// them.
		yield return 0;
		OnMainSceneLoaded();
	}

	private IEnumerator LoadAllBundlesAndMap(string levelName)
	{
		// The base folder is the second underscore-separated part of the scene name, so
		// "3x3_arena_pvp_dm_10" gives "arena". A name with no underscore throws here.
		var mapBaseFolder = levelName.Split('_')[1];

		// A map's bundles are the updater's files in its base folder, e.g. "hi/arena/1.unity3d".
		List<string> numericBundles = UpdateManager.instance.AllCachedBundles.Select(s => s.Trim()).Where(s => s.Split('/').Contains(mapBaseFolder)).ToList();
		// Only a non-empty result replaces the cached list, so an earlier successful lookup stays
		// usable.
		if (numericBundles.Count > 0)
			dependencyMapInfo[mapBaseFolder] = numericBundles;
		if (!dependencyMapInfo.TryGetValue(mapBaseFolder, out numericBundles))
		{
			Debug.LogError("No dependencies for " + mapBaseFolder);
			yield break;
		}

		Debug.Log("Prepare to Load " + numericBundles.Count + " Numeric Dependecies bundles..");

		foreach(var s in numericBundles){
			// The bundle whose path contains the lower-cased scene name is loaded as the level and
			// awaited; the other bundles are requested without waiting.
			if(s.Contains(levelName.ToLower())) {
				Debug.Log("Load Main Bundle => " + s);
				 yield return StartCoroutine(this.LoadLevel(s));
			} else {
				UpdateManager.instance.FindBundleOrLoad(s, null);
			}
		}
	}

    public static string GetMapBaseFolder(string levelName) {
        return levelName.Split('_')[1];
    }

	private void OnMainSceneLoaded()
	{
		// If the scene has a StaticObjectsManager, completion waits for its onLoadFinish;
		// otherwise the map counts as loaded at once.
		StaticObjectsManager staticObjectsManager = FindObjectOfType(typeof(StaticObjectsManager)) as StaticObjectsManager;
		if(staticObjectsManager)
		{
			staticObjectsManager.onLoadFinish += staticObjectsManager_onLoadFinish;
		}
		else
		{
			staticObjectsManager_onLoadFinish();
		}
	}

	public void staticObjectsManager_onLoadFinish()
	{
		isMapLoaded = true;
		if(this.onLoadMapFinished != null)
			this.onLoadMapFinished();
	}

	/// <summary>
	/// Unload all the bundles for the current loaded map!
	/// </summary>
	/// <returns></returns>
	public void UnloadBundles() {
        // There is nothing to release before any map was chosen, and bundles are released only if
        // their folder was recorded in dependencyMapInfo.
        if (this.lastLoadedMap == null) return;

		var mapBaseFolder = this.lastLoadedMap.mapSceneName.Split('_')[1];

		List<string> numericBundles;
		if (dependencyMapInfo.TryGetValue(mapBaseFolder, out numericBundles))				
			foreach (var rb in numericBundles)
                UpdateManager.instance.UnLoadBundle(rb, true);
	}

    #endregion

    #region Debug

    private static object TestMap(string[] args) {
        int heroID = 0;
        // When args[1] parses as an integer it picks the hero, and values at or past the number of
        // heroes fall back to 0, so with 5 heroes "7" gives hero 0.
        if (args.Length > 1)    // Pick hero based on args[1]
            if (Int32.TryParse(args[1], out heroID))
                heroID = heroID >= (int)PersistentSingleton<InitDataManager>.instance.Heroes.Length ? 0 : heroID;

        Singleton<NetworkManager>.instance.IsSoloMode = true;
        Singleton<NetworkManager>.instance.LocalPlayer.Name = "TestPlayer";
        Singleton<NetworkManager>.instance.LocalPlayer.Team = Assets._Client.Team.West;
        Singleton<NetworkManager>.instance.LocalPlayer.SlotNumber = 1;
        Singleton<NetworkManager>.instance.LocalPlayer.HeroID = 10; // placebo
        Singleton<NetworkManager>.instance.LocalPlayer.CharacterName = PersistentSingleton<InitDataManager>.instance.Heroes[heroID].entityName;
        RoomLobbyLogic.Initialize();
        PersistentSingleton<GUIManager>.instance.SelectedMap = "3x3_arena_test";
        // Read by LoadMap, which reports this name as the main scene once the test scene loads.
        Singleton<MapManager>.instance.baseTestMapName = "3x3_arena_pvp_dm_10";
        RoomLobbyLogic.instance.StartLoadGame();

        return "Test solo Map";
    }

    private IEnumerator TryTestMap() {  // wait till asset bundles are inited...
        yield return new WaitForSeconds(4f);
        string[] args = new string[0];
    }

    private static object TestMapMulti(string[] args) {

        int heroID = 0;
        if (args.Length > 1)    // Pick hero based on args[1]
            if (Int32.TryParse(args[1], out heroID))
                heroID = heroID >= (int)PersistentSingleton<InitDataManager>.instance.Heroes.Length ? 0 : heroID;

        RoomLobbyLogic.Initialize();

        Singleton<NetworkManager>.instance.LocalPlayer.Name = "TestPlayer";
        Singleton<NetworkManager>.instance.LocalPlayer.CharacterName = PersistentSingleton<InitDataManager>.instance.Heroes[heroID].entityName;

        GameStateManager.GoToState(GameStateType.ConnectingRoom, false);

        Singleton<MapManager>.instance.baseTestMapName = "3x3_arena_pvp_dm_10";
        // Uses the first map whose scene name contains "test", and First throws if there is no
        // such map.
        Singleton<NetworkManager>.instance.CreateRoom("testRoom", Singleton<MapManager>.instance.maps.Where(p => Utilities.Contains(p.mapSceneName, "test", StringComparison.OrdinalIgnoreCase)).First(), QuickgameData.RoomTag.CreatedWithMapSelector, true, DraftType.AllPick);

        // Once the room is joined, the local player is marked ready, so the test can start without
        // lobby input.
        Singleton<NetworkManager>.instance.JoinRoomCallback += instance_JoinRoomCallback;

        return "Test mulitplayer map";
    }

    static void instance_JoinRoomCallback(object oSender, EventArgs oEventArgs) {
        Singleton<NetworkManager>.instance.IsPlayerReady = true;
    }

    #endregion

    #region matchmaking

    public string GetAllMatchMakingMaps()
    {
        // Returns the names of matchmaking maps joined by a colon, for example "a:b", or an empty
        // string when no map is flagged.
        return string.Join(":", maps.Where(map => map.isMatchMakingMap).Select(item => item.mapName).ToArray());
    }

    #endregion
}
}
