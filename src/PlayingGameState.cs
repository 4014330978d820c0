/*
 * Game state for a running match. Entering marks the room as playing (multiplayer game master
 * only), restarts the camera's audio listener, initializes audio, and frees memory a second later.
 * Leaving stops spawning coroutines, reports the winner, ends the match and resets global flags.
 * While active, outside solo mode, it turns disconnects into popups that either quit or start a
 * reconnect. A reconnect retries JoinLastRoom every half second, and on a successful join it
 * announces the player and hides the popup once in the room. In multiplayer, pausing the app
 * leaves the room and resuming reconnects.
 */
using System.Collections;
using Assets;
using Assets._Debug;
using Assets._Network.Codes;
using Assets._Manager;
using _GUI._Daikon.Popup;
using UnityEngine;
using QuickgameData;

public class PlayingGameState : GameState
{
    public PlayingGameState()
    {
    }

    public override void EnterLogic()
    {
        base.EnterLogic();
        // Only the game master of a multiplayer room writes the room property.
        if (Singleton<NetworkManager>.instance.isMultiplayer && NetworkManager.IsGameMaster)
        {
            ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
            properties.Add("RoomState", RoomState.Playing);
            Singleton<NetworkManager>.instance.photonInstance.OpSetPropertiesOfRoom(properties);
        }
        StartCoroutine(WaitSomeTimeForUnloadThings());
        var audio = Camera.main.GetComponent<AudioListener>();
        audio.enabled = false;
        audio.enabled = true;
        // Unity's bool test on the instance skips initialization when it is null or destroyed.
        if (Singleton<AudioInitializer>.instance)
        {
            Singleton<AudioInitializer>.instance.Initialize();
        }
    }

    IEnumerator WaitSomeTimeForUnloadThings()
    {
        // wait a bit so stuff is loaded
        yield return new WaitForSeconds(1f);

        // Runs one second after entering, not at once.
        MemoryManager.ClearAfterLoadedGame();
    }

    public override void ExitLogic()
    {
        base.ExitLogic();
        // Stops these managers' coroutines so spawning ends with the match; each is skipped if
        // absent.
        if (MinionManager.instance != null)
        {
            MinionManager.instance.StopAllCoroutines();
        }
        if (EntitySpawner.instance != null)
        {
            EntitySpawner.instance.StopAllCoroutines();
        }
        if (NetworkManager.IsMultiplayerGameMaster)
        {
            // Only the multiplayer game master sends the winner and both cached team scores.
            Singleton<NetworkManager>.instance.SendWinner(
                Singleton<Assets.game.GameManager>.instance.Winner,
                PlayerManager.CachedWestTeamPoints,
                PlayerManager.CachedEastTeamPoints);
        }
        EntityManager.instance.FinishTaunt(
            Singleton<Assets.game.GameManager>.instance.Winner);

        // A failure to end the match is logged only, so the resets below still run.
        try
        {
            PersistentSingleton<ServiceManager>.instance.EndCurrentMatch();
        }
        catch (System.Exception e)
        {
            DebugManager.LogError(e.ToString(), this);
        }

        // Reconnect data is removed only when a winner is set; with Team.None it is kept.
        if (Singleton<Assets.game.GameManager>.instance.Winner != Assets._Client.Team.None)
        {
            PrefsKeys.RemoveReconnectData();
        }

        // Global flags are put back to defaults so the next session starts without bots, without
        // spectator mode, and at normal time scale.
        HeadlessMasterClient.TestBots = false;
        Singleton<NetworkManager>.instance.Spectator = false;
        Time.timeScale = 1;
    }

    public override void EnterGUI()
    {
        base.EnterGUI();
        Singleton<AudioManager>.instance.PlayMusic(MusicAudioEventCode.GAME_THEME);
        
    }

    public override void ExitGUI()
    {
        CameraController.instance.SetCenteringOnEntity(null, 0);
        base.ExitGUI();
    }

    protected override void RegisterLogicEvents()
    {
    }

    protected override void UnregisterLogicEvents()
    {
    }

    protected override void RegisterGUIEvents()
    {
        // In solo mode no disconnect handler is added, so disconnects bring no popup.
        if (!Singleton<NetworkManager>.instance.IsSoloMode)
        {
            Singleton<NetworkManager>.instance.DisconnectCallback += OnDisconnect;
        }
    }

    protected override void UnregisterGUIEvents()
    {
        // Unity's bool test skips this when the manager is null or destroyed.
        if (Singleton<NetworkManager>.instance)
        {
            Singleton<NetworkManager>.instance.DisconnectCallback -= OnDisconnect;
        }
    }

    /// <summary>
    /// Callback for the disconnection of the Ej/P client from network.
    /// </summary>
    public void OnDisconnect(Errors cause)
    {
        // if network was diconnect because we went to after game dont do anything
        if (GameStateManager.Current.Type == GameStateType.AfterGame || NetworkManager.isOfflineMode)
        {
            return;
        }

        switch (cause)
        {
            case Errors.NetworkError:
                // If a reconnect is already under way, the player gets a popup that leads to the
                // reconnect request; otherwise a reconnect starts at once.
                if (Singleton<NetworkManager>.instance.reconnecting)
                {
                    var delegatesReconnect = new UIDialog.OnButtonClick[]
                    {
                        ShowReconnectMessage
                    };
                    UIPopup.instance.Show(UIPopup.PopupType.DISCONNECTED, delegatesReconnect);
                }
                else
                {
                    OnReconnectToGame();
                }
                break;
            case Errors.AFK:
                var delegatesAFK = new UIDialog.OnButtonClick[]
                {
                    ShowReconnectMessage
                };
                UIPopup.instance.Show(UIPopup.PopupType.AWAY_FROM_DEVICE, delegatesAFK);
                break;
            // The room can no longer be rejoined in these cases, so reconnect data is dropped and
            // the popup only quits. Causes not listed here are ignored.
            case Errors.HeadlessError:
            case Errors.RoomDoesNotExist:
                PrefsKeys.RemoveReconnectData();
                var delegates1 = new UIDialog.OnButtonClick[]
                {
                    OnNetworkErrorOK
                };
                UIPopup.instance.Show(UIPopup.PopupType.GAME_ENDED, delegates1);
                break;
            case Errors.ReplayDownloadingError:
                PrefsKeys.RemoveReconnectData();
                var delegates2 = new UIDialog.OnButtonClick[]
                {
                    OnNetworkErrorOK
                };
                UIPopup.instance.Show(UIPopup.PopupType.DISCONNECTED, delegates2);
                break;
        }
    }

    private void ShowReconnectMessage()
    {
        // The reconnect request offers two callbacks: quit the game or try the reconnect.
        var delegates = new UIDialog.OnButtonClick[]
        {
            OnNetworkErrorOK, OnReconnectToGame
        };
        UIPopup.instance.Show(UIPopup.PopupType.RECONNECT_REQUEST, delegates);
    }

    public void OnNetworkErrorOK()
    {
        PrefsKeys.RemoveReconnectData();
        Singleton<Assets.game.GameManager>.instance.QuitGame();
    }

    public void OnReconnectToGame()
    {
        StartCoroutine(ReconnectCorutine());
    }

    private IEnumerator ReconnectCorutine()
    {
        // Set before any attempt; the pause handler checks this flag so it does not leave or start
        // another reconnect meanwhile.
        Singleton<NetworkManager>.instance.reconnecting = true;
        // Removing before adding keeps a single subscription when this coroutine runs more than
        // once.
        Singleton<NetworkManager>.instance.JoinRoomCallback -= instance_JoinRoomCallback;
        Singleton<NetworkManager>.instance.JoinRoomCallback += instance_JoinRoomCallback;
        Singleton<NetworkManager>.instance.photonInstance.onJoinToRoomFailed -=
            PhotonInstanceOnOnJoinToRoomFailed;
        Singleton<NetworkManager>.instance.photonInstance.onJoinToRoomFailed +=
            PhotonInstanceOnOnJoinToRoomFailed;

        UIPopup.instance.Show(UIPopup.PopupType.RECONNECTING_ROOM);

        bool sendReconnect = false;
        int counter = 0;
        while (!sendReconnect)
        {
            sendReconnect = Singleton<NetworkManager>.instance.lobby.JoinLastRoom();
            yield return new WaitForSeconds(0.5f);
            // The counter is tested after every attempt and its 0.5 s wait. counter++ > 10 is
            // first true on the twelfth pass (counter 11), about six seconds in, and that pass
            // ends the coroutine with a popup.
            if (counter++ > 10)
            {
                // With saved reconnect data the player may retry; without it the game is shown as
                // ended.
                if (PrefsKeys.HasReconnectData)
                {
                    var delegates = new UIDialog.OnButtonClick[]
                    {ShowReconnectMessage};
                    UIPopup.instance.Show(UIPopup.PopupType.DISCONNECTED, delegates);
                }
                else
                {
                    var delegates = new UIDialog.OnButtonClick[]
                    {OnNetworkErrorOK};
                    UIPopup.instance.Show(UIPopup.PopupType.GAME_ENDED, delegates);
                }
                yield break;
            }
        }

        yield return null;
    }

    private void PhotonInstanceOnOnJoinToRoomFailed()
    {
        // Unsubscribes itself so one failure shows one popup; it also drops reconnect data and
        // leaves only quitting.
        Singleton<NetworkManager>.instance.photonInstance.onJoinToRoomFailed -=
            PhotonInstanceOnOnJoinToRoomFailed;
        UIPopup.instance.Hide();
        PrefsKeys.RemoveReconnectData();
        var delegates = new UIDialog.OnButtonClick[]
        {OnNetworkErrorOK};
        UIPopup.instance.Show(UIPopup.PopupType.GAME_ENDED, delegates);
    }

    void instance_JoinRoomCallback(object oSender, System.EventArgs oEventArgs)
    {
        // Unsubscribes itself so one join sends one reconnect event.
        Singleton<NetworkManager>.instance.JoinRoomCallback -= instance_JoinRoomCallback;
        Singleton<NetworkManager>.instance.SendPlayerReconnectEvent();
        StartCoroutine(WaitForReconnectData());
    }

    IEnumerator WaitForReconnectData()
    {
        yield return new WaitForSeconds(1f);
        // After one second the popup is hidden only if the client is in the room; otherwise it
        // stays up.
        if (Singleton<NetworkManager>.instance.lobby.IsInRoom)
        {
            UIPopup.instance.Hide();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (NetworkManager.instance != null && NetworkManager.instance.isMultiplayer)
        {
            if (pauseStatus)
            {
                // Leaving on pause and reconnecting on resume are both skipped while a reconnect
                // is in progress.
                if (!NetworkManager.instance.reconnecting)
                {
                    NetworkManager.instance.LeaveRoom();
                }
            }
            else
            {
                if (!NetworkManager.instance.reconnecting)
                {
                    OnReconnectToGame();
                }
            }
        }
    }
}
