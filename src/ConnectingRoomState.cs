/*
 * Drives the wait while the client joins a network room. Entering resets the local player's room
 * fields, shows a connecting popup and listens for join results, join failures and disconnects. A
 * successful join opens the room lobby; when reconnecting, it instead hides the popup with a
 * callback that waits for the starting player list before loading the game. Every failure path
 * ends in an error popup whose OK button quits the room and returns to menu loading. Logic
 * handlers hook join results and GUI handlers hook disconnects, and each is removed in its
 * matching unregister or exit method.
 */
using _GUI._Daikon.Popup;
using Assets._Manager;
using Assets._Network;
using Assets._Network.Codes;
using Assets._Network.Delegates;
using Assets._Network.Photon.LoadbalancingApi;
using Assets.game;
using UnityEngine;
using System.Collections;

public class ConnectingRoomState : GameState
{
    public ConnectingRoomState() { }

    public override void EnterLogic()
    {
        base.EnterLogic();

        // Clears the character choice and takes slot, team and level defaults from the lobby
        // logic, so the joining player starts from a reset record.
        var player = Singleton<NetworkManager>.instance.LocalPlayer;
        player.CharacterName = string.Empty;
        player.SlotNumber = RoomLobbyLogic.GetDefaultSlot(true);
        player.Team = RoomLobbyLogic.GetDefaultTeam(true);

        // The avatar is copied only when both the avatar manager and its current avatar exist;
        // otherwise the player keeps whatever avatar it already had.
        if (Singleton<AvatarManager>.instance != null && Singleton<AvatarManager>.instance.CurrentAvatar != null)
            player.Avatar = Singleton<AvatarManager>.instance.CurrentAvatar.AvatarId;

        player.Level = RoomLobbyLogic.GetDefaultLevel(true);
    }

    public override void ExitLogic()
    {
        base.ExitLogic();
    }


    public override void EnterGUI()
    {
        base.EnterGUI();
        // Resets the GUI's selected hero to an empty entity name, matching the cleared character
        // name on the player.
        PersistentSingleton<GUIManager>.instance.SelectedHero = new HeroInitValues() { entityName = string.Empty };

        UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_ROOM);
        // The join-failure handler is hooked only when a photon instance exists, and ExitGUI
        // unhooks it under the same check.
        if (Singleton<NetworkManager>.instance.photonInstance != null)
        {
            Singleton<NetworkManager>.instance.photonInstance.onJoinToRoomFailed += OnJoinToRoomFailed;
        }
    }

    public override void ExitGUI()
    {
        base.ExitGUI();

        UIPopup.instance.Hide();
        if (Singleton<NetworkManager>.instance.photonInstance != null)
        {
            Singleton<NetworkManager>.instance.photonInstance.onJoinToRoomFailed -= OnJoinToRoomFailed;
        }
    }

    protected override void RegisterLogicEvents()
    {
        Singleton<NetworkManager>.instance.JoinRoomCallback += OnRoomConnected;
    }

    protected override void UnregisterLogicEvents()
    {
        Singleton<NetworkManager>.instance.JoinRoomCallback -= OnRoomConnected;
    }

    protected override void RegisterGUIEvents()
    {
        Singleton<NetworkManager>.instance.DisconnectCallback += OnDisconnect;
    }

    protected override void UnregisterGUIEvents()
    {
        // Skips the unsubscribe when the manager instance tests false.
        if (Singleton<NetworkManager>.instance)
        {
            Singleton<NetworkManager>.instance.DisconnectCallback -= OnDisconnect;
        }
    }

    public void OnDisconnect(Errors cause)
    {
        // In offline mode a disconnect shows no popup at all.
        if (NetworkManager.isOfflineMode)
            return;

        // Each cause maps to one popup type, and all of them use OnNetworkErrorOK as their single
        // button handler; any unlisted cause, including the NetworkError raised inside this class,
        // shows CANT_CONNECT.
        switch (cause)
        {
            case Errors.RoomFull:
                UIDialog.OnButtonClick[] roomFullOnButtonClicks = { OnNetworkErrorOK };
                UIPopup.instance.Show(UIPopup.PopupType.ROOM_FULL, roomFullOnButtonClicks);
                break;
            case Errors.RoomNameTaken:
                UIDialog.OnButtonClick[] roomNameTakenOnButtonClicks = { OnNetworkErrorOK };
                UIPopup.instance.Show(UIPopup.PopupType.ROOM_ALREADY_EXISTS, roomNameTakenOnButtonClicks);
                break;
            case Errors.NoHeadlessRooms:
                UIDialog.OnButtonClick[] noHeadlessRoomsOnButtonClicks = { OnNetworkErrorOK };
                UIPopup.instance.Show(UIPopup.PopupType.NO_AVAILABLE_SERVERS, noHeadlessRoomsOnButtonClicks);
                break;
            case Errors.RoomDoesNotExist:
                // A room that no longer exists also clears the stored reconnect data before the
                // game-ended popup is shown.
                PrefsKeys.RemoveReconnectData();
                UIDialog.OnButtonClick[] roomDoesNotExistOnButtonClicks = { OnNetworkErrorOK };
                UIPopup.instance.Show(UIPopup.PopupType.GAME_ENDED, roomDoesNotExistOnButtonClicks);
                break;
            default:
                UIDialog.OnButtonClick[] defaultOnButtonClicks = { OnNetworkErrorOK };
                UIPopup.instance.Show(UIPopup.PopupType.CANT_CONNECT, defaultOnButtonClicks);
                break;
        }
    }

    public void OnNetworkErrorOK()
    {
        // Leaves the room first, then switches to menu loading and re-enables the play menu
        // buttons.
        GameManager.instance.QuitRoom();
        GameStateManager.GoToState(GameStateType.LoadingMenu);
        _GUI._Daikon.Menu.Play.UIPlayMenu.instance.EnablePlayButtons();
    }


    public void OnRoomConnected(object oSender, System.EventArgs oEventArgs)
    {
        // Events that do not carry RoomArgs are ignored with no popup and no state change.
        var response = oEventArgs as RoomArgs;
        if (response != null)
        {
            if (response.ReturnCode == (short)ErrorCode.Ok)
            {
                var room = (oEventArgs as RoomArgs).Room;
                // A successful join has three outcomes. A reconnect hides the popup, passing
                // Reconnect to Hide. A fresh join into a room whose game is already running leaves
                // that room and shows the CANT_CONNECT popup. Any other successful join opens the
                // lobby.
                if (Singleton<NetworkManager>.instance.reconnecting)
                {
                    UIPopup.instance.Hide(Reconnect);
                }
                else if (room.IsGameRunning)
                {
                    Singleton<NetworkManager>.instance.LeaveRoom();
                    OnDisconnect(Errors.NetworkError);
                }
                else
                {
                    GameStateManager.GoToState(GameStateType.RoomLobby);
                }
            }
            else
            {
                // A non-Ok code is logged by its ErrorCode name and then shows the generic
                // can't-connect popup.
                Debug.Log("OnRoomConnected Error: " + System.Enum.GetName(typeof(ErrorCode), response.ReturnCode));
                UIDialog.OnButtonClick[] defaultOnButtonClicks = { OnNetworkErrorOK };
                UIPopup.instance.Show(UIPopup.PopupType.CANT_CONNECT, defaultOnButtonClicks);
            }
        }
    }

    private void Reconnect()
    {
        StartCoroutine(Reconnect_Coroutine());
    }

    private IEnumerator Reconnect_Coroutine()
    {
        // Polls once per frame until the player manager has the list of players present at start,
        // then loads the game; there is no timeout.
        while (PlayerManager.instance.PlayersInRoomOnStart == null)
        {
            yield return 0;
        }
        GameStateManager.GoToState(GameStateType.LoadingGame);
    }

    private void OnJoinToRoomFailed()
    {
        // Either popup means a join or rejoin was still pending, so both lead to the same
        // network-error popup; while any other popup is showing, the failure is ignored.
        if (UIPopup.instance.CurrentPopupType == UIPopup.PopupType.CONNECTING_ROOM)
        {
            OnDisconnect(Errors.NetworkError);
        }
        if (UIPopup.instance.CurrentPopupType == UIPopup.PopupType.RECONNECTING_ROOM)
        {
            OnDisconnect(Errors.NetworkError);
        }
    }
}
