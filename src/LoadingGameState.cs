using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Assets._Controllable._Initializer;
using Assets._Manager;
using Assets._Network;
using Assets.game;
using Assets._Client;
using Assets._Network.Codes;
using Assets._Debug;
using Assets.maps;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Screen;

/// <summary>
/// The loading phase of a game, takes care of loading the level, creating initial game objects
/// and dealing with players connecting.
/// </summary>
public class LoadingGameState : GameState
{
    private HashSet<Object> loadingObjects = new HashSet<Object>();
    private HashSet<Object> loadingObjects2 = new HashSet<Object>();
    private bool isWaitingForGameLayout;
    private bool loadingfailed = false;

    // We start loading the game
    public
    override
    void
    EnterLogic()
    {
        loadingfailed = false;
        // The flag is reset first so a failure popup from an earlier load doesn't keep the loading
        // screen up.
        base.EnterLogic();

        // Gets the master client to tell server that we are starting the game
        if (NetworkManager.IsGameMaster)
        {
            // A failure to start the match is only logged so loading still goes on.
            try
            {
                PersistentSingleton<ServiceManager>.instance.StartMatch();
            }
            catch(System.Exception e)
            {
                DebugManager.LogError(e.ToString(), this);
            }
        }

        MemoryManager.ClearBeforeLoadingGame();
        
        // Tells the map manager to load the level the host should be loading, the rest will follow
        Singleton<MapManager>.instance.LoadMap(MapName);
      
        // Lets know when the network is disconnected
        Singleton<NetworkManager>.instance.DisconnectCallback += OnDisconnect;
    }

    string MapName
    {
        get
        {
            // Offline play uses the map picked in the menu; otherwise the room's map is used.
            if (!Singleton<NetworkManager>.instance.isMultiplayer && !string.IsNullOrEmpty(PersistentSingleton<GUIManager>.instance.SelectedMap))
                return PersistentSingleton<GUIManager>.instance.SelectedMap;
            return Singleton<NetworkManager>.instance.CurrentRoom.mapName;
        }
    }

    public
    override
    void
    ExitLogic()
    {
        base.ExitLogic();
        // If we are still living when loading ends, remove ourselves of this callback
        if (Singleton<NetworkManager>.instance)
            Singleton<NetworkManager>.instance.DisconnectCallback -= OnDisconnect;

        // Room data is cleared so the next room starts without it.
        RoomLobbyLogic.RoomData = null;
    }

    // Starts loading the UI stuffs that will be needed in game
    public
    override
    void
    EnterGUI()
    {
        base.EnterGUI();
        
        // Tell loading screen to do its stuff
        UILoadingScreen.instance.Show(UILoadingScreen.LoadingType.LoadingGame);
        UILoadingScreen.instance.SetPlayers(Singleton<PlayerManager>.instance.PlayersInRoomOnStart);

        // Tell the UI what level and game mode has been loaded
        string levelName = Singleton<MapManager>.instance.GetMap(MapName).localizationKey;
        string from = LanguageManager.GetLocalizedString(levelName);
        string to = LanguageManager.GetLocalizedString(Singleton<MapManager>.instance.LastLoadedMap.gameMode.ToString());
        UILoadingScreen.instance.SetLoadingTargetName(from, to);

        // The old layout is removed one frame later, after the new one has started.
        StartCoroutine(AfterFrameUpdate());

		//Tell UI which layout to load
		isWaitingForGameLayout = true;
		// The game waits in WaitForMap until OnGameLayoutCreated clears this flag.
		PersistentSingleton<LayoutManager>.instance.CreateGameLayout(PersistentSingleton<LayoutManager>.instance.CurrentLayoutType);

		// Watch for the game ending while we are still loading
        if (Singleton<NetworkManager>.instance.isMultiplayer)
            StartCoroutine(EndGameCheck());
    }

    IEnumerator AfterFrameUpdate()
    {
        yield return null;

        PersistentSingleton<LayoutManager>.instance.DestroyCurrentLayout();

        //Force quality recomputation to all multipurpose quality managers
        Singleton<QualityManager>.instance.ReComputeQuality();
    }

    public
    override
    void
    ExitGUI()
    {
        base.ExitGUI();
        // On failure the loading screen stays up behind the popup.
        if(!loadingfailed) {
            UILoadingScreen.instance.Hide ();    
        }
    }

    // Handling events - when we finish loading the map (spawners and initial gameobjects), all players are here
    // wait for them to finish loading their content and then start the game
    protected
    override
    void
    RegisterLogicEvents()
    {
        Singleton<MapManager>.instance.onLoadMapFinished += OnLoadMapFinished;
    }

    protected
    override
    void
    UnregisterLogicEvents()
    {
        // Only if the game exists!
        if (Singleton<MapManager>.instance)
            Singleton<MapManager>.instance.onLoadMapFinished -= OnLoadMapFinished;
    }

    protected
    override
    void
    RegisterGUIEvents()
    {
        PersistentSingleton<LayoutManager>.instance.onGameLayoutCreatedEvent += OnGameLayoutCreated;
    }

    protected
    override
    void
    UnregisterGUIEvents()
    {
        // Only if the game exists!
        if (PersistentSingleton<LayoutManager>.instance)
            PersistentSingleton<LayoutManager>.instance.onGameLayoutCreatedEvent -= OnGameLayoutCreated;
    }

    // Responds to map loading completion
    void
    OnLoadMapFinished()
    {
        // Check if there are scripts that need to be initialized
        if (PreInitializer.instance)
            PreInitializer.instance.OnAllInitialized += OnAllInitialized;
        else
            OnAllInitialized();
    }

    void
    OnAllInitialized()
    {
        Singleton<PlayerManager>.instance.Initialize();

        // Wait until everyone is loaded
        StartCoroutine(WaitForMap());
    }

    /// <summary>
    /// Callback for when the GUI fires the event
    /// </summary>
    public
    void
    OnGameLayoutCreated()
    {
        isWaitingForGameLayout = false;
        Singleton<NetworkManager>.instance.LoadingProgress = 0.4f;
    }

    /// <summary>
    /// These methods should be called by anyone that needs extra time
    /// to initialize its content (like loading a asset from resources)
    /// </summary>
    public void AddMeToWaitingList(Object entity)
    {
        // A second set lets one object be registered twice; each removal frees one entry, and
        // loading goes on only once both sets are empty.
        if (loadingObjects.Add(entity))
        {
            
        }
        else if (loadingObjects2.Add(entity))
        {

        }
    }

    public void RemovedMeFromWaitingList(Object entity)
    {
        if (loadingObjects.Remove(entity))
        {
            
        }
        else if (loadingObjects2.Remove(entity))
        {

        }
    }

    // Wait for all the spawners to load their prefabs
    IEnumerator
    WaitForMap()
    {
        // Waits for every registered loader and the game layout, checking once per frame.
        while(loadingObjects.Count > 0 || loadingObjects2.Count > 0 || isWaitingForGameLayout)
        {
            yield return 0;
        }

        Singleton<NetworkManager>.instance.LoadingProgress = 1;
        Singleton<GameManager>.instance.IsGameReadyToReceiveData = true;
		Singleton<PlayerManager>.instance.CallOnLocalHeroSet();

        DebugManager.Log("My game loaded: " + RoomLobbyLogic.TimeSinceLoadStarted);

        // A reconnecting player joins the running match and does not start it.
        if(Singleton<NetworkManager>.instance.reconnecting)
        {
            Singleton<NetworkManager>.instance.SendPlayerReconnectEvent();
        }
        else
        if (Singleton<NetworkManager>.instance.isMultiplayer)
        {
            // Wait until every player has loaded, or give up after a while
            while (!Singleton<NetworkManager>.instance.IsCurrentRoomLoaded())
            {
                // After 50 seconds of loading the wait stops and the game goes on without the slow
                // players.
                if(RoomLobbyLogic.TimeSinceLoadStarted > 50)
                {
                    DebugManager.Log("Still loading: " + string.Join(" ", Singleton<NetworkManager>.instance.PlayersStillLoadingGame().Select(s => s.Name).ToArray()));
                    break;
                }
                yield return 0;
            }
            
            DebugManager.Log("All players loaded: " + RoomLobbyLogic.TimeSinceLoadStarted);

            // Only the master client starts the game, one frame after loading, so the start is
            // sent once.
            if (NetworkManager.IsGameMaster)
            {
                yield return 0;
                Singleton<GameManager>.instance.StartGameForAll();
            }
        }
        else
        {
            yield return 0;
            Singleton<GameManager>.instance.StartGameForAll();
        }
    }
    
    IEnumerator
    EndGameCheck()
    {
        while(true)
        {
            // Every 2 seconds checks whether the match ended while still loading.
            yield return new WaitForSeconds(2);
            if (!Singleton<NetworkManager>.instance.lobby.IsInRoom)
                yield break;

            if(Singleton<NetworkManager>.instance.CurrentRoom.GameHasEnded)
            {
                // Reconnect data is cleared so the client won't try to join an ended match.
                loadingfailed = true;
                PrefsKeys.RemoveReconnectData();
                UIDialog.OnButtonClick[] delegates = new UIDialog.OnButtonClick[]
                {
                    Singleton<GameManager>.instance.QuitGame
                };
                UIPopup.instance.Show(UIPopup.PopupType.GAME_ENDED, delegates, false, false);
                yield break;
            }
            else
            {
                // After 140 seconds this is treated as a disconnect; the loop keeps going, so the
                // popup shows again every 2 seconds.
                if(RoomLobbyLogic.TimeSinceLoadStarted > 140)
                {
                    loadingfailed = true;
                    UIDialog.OnButtonClick[] delegates = new UIDialog.OnButtonClick[]
                    {
                        Singleton<GameManager>.instance.QuitGame
                    };
                    UIPopup.instance.Show(UIPopup.PopupType.DISCONNECTED, delegates, false, false);
                }
            }
        }
    }

    /// <summary>
    /// Only network errors and missing rooms show a popup; other causes are ignored.
    /// </summary>
    void OnDisconnect(Errors cause)
    {
        UIDialog.OnButtonClick[] delegates = new UIDialog.OnButtonClick[]
        {
            Singleton<GameManager>.instance.QuitGame
        };
        switch (cause)
        {
            case Errors.NetworkError:
            {
                loadingfailed = true;
                UIPopup.instance.Show(UIPopup.PopupType.DISCONNECTED, delegates, false, false);
                break;
            }
            case Errors.RoomDoesNotExist:
            {
                loadingfailed = true;
                PrefsKeys.RemoveReconnectData();
                UIPopup.instance.Show(UIPopup.PopupType.GAME_ENDED, delegates, false, false);
                break;
            }
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if(Singleton<NetworkManager>.instance != null && Singleton<NetworkManager>.instance.isMultiplayer)
        {
            // The background service is off while paused and back on when resumed, multiplayer
            // only.
            NetworkManager.IsBackgroundServiceRunning = !pauseStatus;
        }
    }
}
