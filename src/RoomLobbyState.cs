/*
 * Game state for the pre-match room lobby. Entering initializes RoomLobbyLogic and clears its room
 * data outside multiplayer, opens the lobby menu, and starts the lobby theme unless it is already
 * playing. While active it forwards player property changes to the lobby UI and turns disconnects
 * into popups that quit the room and return to the main menu. Pausing leaves the room; resuming
 * goes to the connecting state and rejoins the last room with the same room data and character
 * name.
 */
using Assets._Debug;
using Assets._Network.Codes;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu.RoomLobby;
using QuickgameData;
using _GUI._Daikon.Core;
using UnityEngine;
using _GUI._Daikon.Menu;

public class RoomLobbyState : GameState
{
    #region Private Variables

    /// <summary>
    /// The room lobby UI.
    /// </summary>
    private UIRoomLobby roomLobbyUI;

    #endregion

    #region Public Methods

    public RoomLobbyState()
    {
    }

    public override void EnterLogic()
    {
        base.EnterLogic();

        // initialize logic related to the room
        RoomLobbyLogic.Initialize();
        if (!NetworkManager.instance.isMultiplayer)
        {
            RoomLobbyLogic.RoomData = null;
        }
    }

    public override void ExitLogic()
    {
        base.ExitLogic();

        // Deactivate old logic
        RoomLobbyLogic.DeactiveOld();
    }

    public override void EnterGUI()
    {
        // The as cast yields null if the RoomLobby menu item holds a menu of another type.
        roomLobbyUI =
            UIMenuManager.GetUIMenuItem(UIMenuType.RoomLobby).Menu as
                UIRoomLobby;
        base.EnterGUI();
        UIMenuManager.GoToMenu(UIMenuType.RoomLobby);

        // Music that is already playing is left running, not restarted.
        if (!AudioManager.instance.IsMusicPlaying(MusicAudioEventCode.LOBBY_THEME))
        {
            AudioManager.instance.PlayMusic(MusicAudioEventCode.LOBBY_THEME);
        }
    }

    public override void ExitGUI()
    {
        base.ExitGUI();

        roomLobbyUI.Disable();

        roomLobbyUI = null;
    }
    #endregion

    #region Protected Methods

    protected override void RegisterLogicEvents()
    {
    }

    protected override void UnregisterLogicEvents()
    {
    }

    protected override void RegisterGUIEvents()
    {
        // Unlike the playing state, this is added even in solo mode; OnDisconnect returns early
        // when offline.
        NetworkManager.instance.DisconnectCallback += OnDisconnect;
        RoomLobbyLogic.instance.onPlayerPropertiesChanged +=
            OnPlayerPropertiesChanged;
    }

    protected override void UnregisterGUIEvents()
    {
        if (NetworkManager.instance)
        {
            NetworkManager.instance.DisconnectCallback -= OnDisconnect;
        }

        // Each removal is guarded so teardown still works when either instance is already gone.
        if (RoomLobbyLogic.instance != null)
        {
            RoomLobbyLogic.instance.onPlayerPropertiesChanged -=
                OnPlayerPropertiesChanged;
        }
    }

    /// <summary>
    /// Callback for the disconnection of the Ej/P client from network.
    /// </summary>
    public void OnDisconnect(Errors cause)
    {
        if (NetworkManager.isOfflineMode)
        {
            return;
        }

        // Causes other than those listed are ignored.
        switch (cause)
        {
            case Errors.NetworkError:
                var delegates = new UIDialog.OnButtonClick[]
                { OnNetworkErrorOK };
                UIPopup.instance.Show(UIPopup.PopupType.DISCONNECTED, delegates);
                break;
            case Errors.HeadlessError:
            case Errors.RoomDoesNotExist:
                var delegates1 = new UIDialog.OnButtonClick[]
                { OnNetworkErrorOK };
                UIPopup.instance.Show(UIPopup.PopupType.GAME_ENDED, delegates1);
                break;
        }
    }

    public void OnNetworkErrorOK()
    {
        // Leaves the room before switching to the main menu.
        Singleton<Assets.game.GameManager>.instance.QuitRoom();
        GameStateManager.GoToState(GameStateType.MainMenu);
    }

	/// <summary>
	/// Called by the RoomLobbyLogic, delegate, when a property of a player changes
	/// </summary>
	public void OnPlayerPropertiesChanged()
	{
		roomLobbyUI.PlayerPropertiesChanged();
	}

    /// <summary>
    /// Callback for in-game pausing the application
    /// </summary>
    /// <param name="pauseStatus"></param>
    void OnApplicationPause(bool pauseStatus)
    {
        if (NetworkManager.instance != null && NetworkManager.instance.isMultiplayer)
        {
            if (pauseStatus)
            {
                NetworkManager.instance.LeaveRoom();
            }
            else
            {
                // Room data and character name are read before the state change and written back
                // after it, so they keep their values when JoinLastRoom is called.
                RoomData roomData = RoomLobbyLogic.RoomData;
                string playerName = NetworkManager.instance.LocalPlayer.CharacterName;
                GameStateManager.GoToState(GameStateType.ConnectingRoom);
                RoomLobbyLogic.RoomData = roomData;
                NetworkManager.instance.LocalPlayer.CharacterName = playerName;
                NetworkManager.instance.lobby.JoinLastRoom();
            }
        }
    }

    #endregion
}
