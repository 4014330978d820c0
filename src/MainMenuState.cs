/*
 * Sets up the main menu state. On logic entry it copies the account name into PlayerManager, frees
 * memory and leaves any network room it is still in. On GUI entry it starts the menu music and
 * then either jumps to the play menu or runs a version check followed by a queue of update
 * messages. It also checks daily rewards and, after a match summary, refreshes the user profile.
 * The version popup and each message popup pass control back to ShowMessages through button
 * callbacks, which drains the queue one message at a time before opening the main menu.
 */
using Assets._GUI._Daikon.Menu.DailyReward;
using Assets._Manager;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Menu.RoomLobby;
using _GUI._Daikon.Popup;
using System.Collections;
using UnityEngine;

public class MainMenuState : GameState
{
    /// <summary>
    /// Assigned in Awake ahead of base.Awake, and holds the most recent MainMenuState to wake.
    /// </summary>
    public static MainMenuState instance;

    public override void EnterLogic()
    {
        base.EnterLogic();
        PlayerManager.instance.PlayerName = PlayerAccount.PlayerName;
        MemoryManager.ClearAfterLoadingMain();

        // The detection and the LeaveRoom result both go to the error log so the case stands out,
        // and entry continues even if leaving fails.
        if (NetworkManager.instance.lobby != null && NetworkManager.instance.lobby.IsInRoom) //Just to be sure that we are out of lobby when going to MainMenu
        {
            Debug.LogError("ERROR: Is in lobby when entered mainMenu!!!");
            bool result = NetworkManager.instance.LeaveRoom();
            Debug.LogError("Leaving room " + (result ? "success" : "failed"));
        }
    }

    public override void ExitLogic()
    {
        base.ExitLogic();
    }

    public override void EnterGUI()
    {
        base.EnterGUI();
        // Checking first keeps a theme that is already playing from being restarted.
        if (!AudioManager.instance.IsMusicPlaying(MusicAudioEventCode.MENU_THEME))
           AudioManager.instance.PlayMusic(MusicAudioEventCode.MENU_THEME);

        // When the room lobby flag is set, the version check and the message queue are skipped and
        // the play menu opens directly.
        if(UIRoomLobbyNavigation.BackToPlayMenu)
            UIMenuManager.GoToMenu(UIMenuType.PlayMenu);
        else
            CheckGameVersionAndShowMessages();

        DailyRewardMenu.instance.Check();

        // Only a return from the match summary state triggers the profile refresh.
        if (GameStateManager.Previous != null && GameStateManager.Previous.Type == GameStateType.MatchSummary)
        {
            StartCoroutine(DelayedUserProfileRefresh());
        }
    }

    private IEnumerator DelayedUserProfileRefresh()
    {
        // Polls at each frame end until the main menu UI exists and is visible, so RefreshProfile
        // runs only after that screen is up; if it never becomes visible, the coroutine keeps
        // waiting.
        while (UIMainMenu.instance == null || !UIMainMenu.instance.IsVisible)
        {
            yield return new WaitForEndOfFrame();
        }
        ServiceManager.OutGameUserProfile.RefreshProfile(false);
    }

    public void CheckGameVersionAndShowMessages()
    {
        // Both flags are set before the popup, so later calls see ServiceCrash as true and go
        // straight to ShowMessages, and the game continues in offline mode. ShowMessages is the
        // popup's callback, so the message queue still runs after the popup is dismissed.
        if (UpdateManager.ServerGameVersion >= 0 && UpdateManager.ServerGameVersion > 8 && !ServiceManager.ServiceCrash)
        {
            ServiceManager.ServiceCrash = true;
            NetworkManager.isOfflineMode = true;
            UIDialog.OnButtonClick[] callback = { ShowMessages };
            UIPopup.instance.Show(_GUI._Daikon.Popup.UIPopup.PopupType.NEW_VERSION_AVAILABLE, callback, false, false);
        }
        else
        { //Let's show messages
            ShowMessages();
        }
    }

    void ShowMessages()
    {
        // Peek leaves the message queued, and MessageOK removes it only after the player confirms
        // and then calls back here. With two queued messages: the first is shown, OK dequeues it,
        // the second is shown, OK dequeues it, and the empty queue falls through to menu
        // navigation.
        if (UpdateManager.instance.MessagesToDisplay != null && UpdateManager.instance.MessagesToDisplay.Count > 0) 
        {//We have some message to display
            UIDialog.OnButtonClick[] callback = { MessageOK };
            UIPopup.instance.ShowCustom(UIDialog.DialogType.OK, callback, UpdateManager.instance.MessagesToDisplay.Peek().Text, false);
        }
        else if (GameStateManager.Current.Type == GameStateType.MainMenu)
        {//We already in the main menu
            UIMenuManager.GoToMenu(UIMenuType.MainMenu);
        }
        else
        {
            GameStateManager.GoToState(GameStateType.MainMenu, false);
        }
    }

    private void MessageOK()
    {
        // Dequeue needs a non-empty queue, which holds because this handler is attached only when
        // ShowMessages found at least one message.
        UpdateManager.UpdateMessage msg = UpdateManager.instance.MessagesToDisplay.Dequeue();
        PrefsKeys.MarkMessageRead(msg.ID);
        ShowMessages();
    }


    public override void ExitGUI()
    {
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
    }

    protected override void UnregisterGUIEvents()
    {
    }

    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    void OnApplicationPause(bool pause)
    {
        // Only resuming reruns the daily reward check; pausing does nothing here.
        if (pause == false) // clicked application icon to focus on (back inside) game
            DailyRewardMenu.instance.Check();
    }

    public void RequestReconnect()
    {
        // Cancel discards the stored reconnect data through PrefsKeys, and accept asks
        // NetworkManager to reconnect.
        UIDialog.OnButtonClick[] callback = { OnReconnectToGameCancel, OnReconnectToGame };
        UIPopup.instance.Show(UIPopup.PopupType.RECONNECT_REQUEST, callback, false, false);
    }

    public void OnReconnectToGame()
    {
        NetworkManager.instance.ReconnectToGame();
    }

    public void OnReconnectToGameCancel()
    {
        PrefsKeys.RemoveReconnectData();
    }
}
