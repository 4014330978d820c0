/*
 * Drives the dialog for playing with friends. It can show a progress list of party members, a
 * panel for an incoming invitation, or a party-cancelled message. Start subscribes to game-state,
 * quickgame-client and XMPP-client events, and the dialog hides itself when a match is found, a
 * room request returns Ok, or the game state reaches loading. The three friends-matchmaking
 * handlers are attached once: either at Start, when matchmakingWithFriends already exists, or
 * later through OnMatchMakingInitialized, with _initedMatchMaking preventing a double hookup.
 * OnDestroy detaches the same handlers, checking each singleton for null first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._Manager;
using Assets._Network;
using MatchmakingClient;
using QuickgameData;
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Menu.Play;
using _GUI._Daikon.Popup;

public class UIFriendsConnectingDialog : UIElement
{
    /// <summary>
    /// Holds one UIWaitForFriendActivity per party member. ShowProgress clears and refills it, and
    /// the accept/reject handlers search it by username.
    /// </summary>
    public dfScrollPanel PlayersScrollPanel;
    public UIWaitForFriendActivity ActivityPrefab;
    
    public dfControl ProgressPanel;
    public dfControl SearchCancelledPanel;
    public dfLabel SearchCancelledText;
    
    public dfControl InvitationPanel;

    public dfControl CloseWindowOnDisconnectButton;
    public dfLabel InvitingPlayerName;
    public dfControl RejectInvitationButton;
    public dfControl AcceptInvitationButton;
    public dfControl CancelGameSearchButton;
    public dfLabel GameTypeLabel;
    public dfPanel WaitForFriendsDialog;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; UIMenuNavigation reads IsVisible through it to block
    /// back navigation while the dialog is open.
    /// </summary>
    public static UIFriendsConnectingDialog instance;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        CloseWindowOnDisconnectButton.Click += OnCloseWindowOnDisconnect;
        RejectInvitationButton.Click += OnRejectInvitationClick;
        AcceptInvitationButton.Click += OnAcceptInvitationClick;
        CancelGameSearchButton.Click += OnGameCancelClick;
    }

    private void OnMatchMakingStatusUpdate(QuickgameData.QuickgameStatus code, int waittimeinseconds)
    {
        // Only MatchFound closes the dialog; any other status, along with its wait time, leaves it
        // as it is.
        if (code == QuickgameStatus.MatchFound)
        {
            Hide();
        }
    }

    private void OnMatchMakingRequestReturnUpdate(QuickgameOperationCodes operation, QuickgameStatus code, string gameId, string serverAddress)
    {
        if (code == QuickgameStatus.Ok)
        {
            Hide();
        }
    }

    private void OnGameCancelClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        CancelGameSearch();
    }

    /// <summary>
    /// If CancelGameWithFriends returns true the dialog hides. Otherwise, when the header is in
    /// matchmaking mode, the play menu's matchmaking is exited instead. Otherwise nothing happens.
    /// </summary>
    public void CancelGameSearch() 
    {
        if (PersistentSingleton<XmppClient>.instance.CancelGameWithFriends())
        {            
            Hide();
        }
        else if (UIHeader.instance.CurrentType == UIHeaderType.Matchmaking)
        {
            UIPlayMenu.instance.ExitMatchmaking(true);
        }
    }

    private void OnGameStateChange(GameStateType state)
    {
        // Uses enum ordering: LoadingGame and every state declared after it hide the dialog.
        if (state >= GameStateType.LoadingGame)
        {
            Hide();
        }
    }

    protected override void Start()
    {
        base.Start();

        GameStateManager.instance.onStateChanged += OnGameStateChange;

        QuickGameClient.Instance.OnStatusUpdate += OnMatchMakingStatusUpdate;
        QuickGameClient.Instance.OnRequestReturn += OnMatchMakingRequestReturnUpdate;

        PersistentSingleton<XmppClient>.instance.OnInitializeGameWithFriends += ShowProgress;

        PersistentSingleton<XmppClient>.instance.OnMatchMakingInitialized += InitializeMatchMakingEvents;

        // Attaches the matchmaking handlers now if the object already exists; otherwise the
        // OnMatchMakingInitialized subscription above attaches them later.
        if (PersistentSingleton<XmppClient>.instance.matchmakingWithFriends != null)
        {
            InitializeMatchMakingEvents();
        }
    }

    /// <summary>
    /// Becomes true once the three matchmaking handlers are attached and is never reset, so they
    /// are added at most once per dialog instance.
    /// </summary>
    bool _initedMatchMaking;

    private void InitializeMatchMakingEvents()
    {
        if (_initedMatchMaking)
            return;

        PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.onLobbyCancel += OnRoomLobbyCancel;
        PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.onInvitationReceived += OnGameInvitationRecieved;
        PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.onInvitationAccept += OnGameInvitationeAccept;
        _initedMatchMaking = true;

    }

    /// <summary>
    /// Switches to the PVP menu and sends a positive answer, then rebuilds the progress list from
    /// the party members returned by CurrentRecievedPartyMembers.
    /// </summary>
    private void OnAcceptInvitationClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        UIMenuManager.GoToMenu(UIMenuType.PVPMenu);

        PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.AnswerToCurrentInvite(true);

        ShowProgress(PersistentSingleton<XmppClient>.instance.CurrentRecievedPartyMembers());
    }

    private void OnRejectInvitationClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        Reject();
    }

    public void Reject() 
    {
        // Sends a negative answer for the current invite before hiding the dialog.
        PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.AnswerToCurrentInvite(false);
        Hide();
    }

    private void OnDestroy()
    {
        instance = null;

        if (PersistentSingleton<GameStateManager>.instance != null)
        {
            PersistentSingleton<GameStateManager>.instance.onStateChanged -= OnGameStateChange;
        }

        QuickGameClient.Instance.OnStatusUpdate -= OnMatchMakingStatusUpdate;
        QuickGameClient.Instance.OnRequestReturn -= OnMatchMakingRequestReturnUpdate;
        if (PersistentSingleton<XmppClient>.instance != null)
        {
            PersistentSingleton<XmppClient>.instance.OnInitializeGameWithFriends -= ShowProgress;
            PersistentSingleton<XmppClient>.instance.OnMatchMakingInitialized -= InitializeMatchMakingEvents;

            if (PersistentSingleton<XmppClient>.instance.matchmakingWithFriends != null)
            {
                PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.onLobbyCancel -= OnRoomLobbyCancel;
                PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.onInvitationReceived -= OnGameInvitationRecieved;
                PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.onInvitationAccept -= OnGameInvitationeAccept;
            }
        }
    }

    /// <summary>
    /// Instantiates the activity prefab inside the scroll panel, fills it from the friend's data
    /// and makes it visible. The caller gets the item so it can mark acceptance.
    /// </summary>
    private UIWaitForFriendActivity AddActivityPlayerItem(MatchmakingFriend xmppContact)
    {
        dfControl instantiated = PlayersScrollPanel.AddPrefab(ActivityPrefab.gameObject);
        UIWaitForFriendActivity ui = instantiated.GetComponent<UIWaitForFriendActivity>();
        ui.Setup(xmppContact);
        ui.Hide();
        ui.Show();
        return ui;
    }

    private void OnGameInvitationeAccept(string username)
    {
        // Linear scan over the panel's children. Controls without a UIWaitForFriendActivity are
        // skipped, only the first entry with a matching Username is updated, and an unknown name
        // changes nothing.
        for (int i = 0; i < PlayersScrollPanel.Controls.Count; i++)
        {
            UIWaitForFriendActivity uI = PlayersScrollPanel.Controls[i].GetComponent<UIWaitForFriendActivity>();
            if (uI != null)
            {
                if(username == uI.Username)
                {
                    uI.AcceptedInvite();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same lookup as the accept handler, but it marks the entry as rejected; here it is only
    /// reached through OnRoomLobbyCancel.
    /// </summary>
    private void OnGameInvitationeReject(string username)
    {
        for( int i = 0; i < PlayersScrollPanel.Controls.Count; i++ )
        {
            UIWaitForFriendActivity uI = PlayersScrollPanel.Controls[i].GetComponent<UIWaitForFriendActivity>();
            if(uI != null)
            {
                if(username == uI.Username)
                {
                    uI.RejectInvite();
                    return;
                }
            }
        }
    }

    private void OnGameInvitationRecieved(string username, QuickgameData.RoomTag roomTag)
    {
        ShowInvitationPanel(username, roomTag);
    }

    /// <summary>
    /// Resets the dialog to the progress view and adds one entry per contact. An entry shows as
    /// accepted only when CurrentInvites holds an invite with the same Name in the Accepted state.
    /// Example: contacts A and B, where A's invite is Accepted and B's is in any other state, so
    /// only A is marked accepted.
    /// </summary>
    public void ShowProgress(IEnumerable<MatchmakingFriend> contacts)
    {
        PlayersScrollPanel.Clear();
        Show();
        HideCancelPanel();
        HideInvitePanel();
        ProgressPanel.Show();

        foreach (MatchmakingFriend xmppContact in contacts)
        {
            UIWaitForFriendActivity ui = AddActivityPlayerItem(xmppContact);
            // FirstOrDefault yields null when no accepted invite matches the name, so the entry
            // keeps its default state.
            MatchmakingFriend invite = PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.CurrentInvites.FirstOrDefault(
                    it => (it.Name == xmppContact.Name && it.State == MatchmakingInviteState.Accepted)
                );

            if (invite != null)
            {
                ui.AcceptedInvite();
            }
        }
    }

    private void ShowInvitationPanel(string username, RoomTag roomTag)
    {
        Show();
        SearchCancelledPanel.Hide();
        ProgressPanel.Hide();
        InvitationPanel.Show();

        InvitingPlayerName.Text = username;

        // Coop room tags combine the COOP text and a difficulty text with a space between them,
        // and the two PVP tags use a single string. Any other tag leaves the label empty.
        switch( roomTag )
        {
            case RoomTag.MatchMakingCoopEasy:
                GameTypeLabel.Text = LanguageManager.GetLocalizedString( LocalizationKey.COOP ) + " " + LanguageManager.GetLocalizedString( LocalizationKey.Easy );
                break;
            case RoomTag.MatchMakingCoopNormal:
                GameTypeLabel.Text = LanguageManager.GetLocalizedString( LocalizationKey.COOP ) + " " + LanguageManager.GetLocalizedString( LocalizationKey.Medium );
                break;
            case RoomTag.MatchMakingCoopHard:
                GameTypeLabel.Text = LanguageManager.GetLocalizedString( LocalizationKey.COOP ) + " " + LanguageManager.GetLocalizedString( LocalizationKey.Hard );
                break;
            case RoomTag.RankedPVP:
                GameTypeLabel.Text = LanguageManager.GetLocalizedString( LocalizationKey.RANKED_GAME );
                break;
            case RoomTag.PVP:
                GameTypeLabel.Text = LanguageManager.GetLocalizedString( LocalizationKey.PVP_UNRANKED_GAME );
                break;
            default:
                GameTypeLabel.Text = string.Empty;
                break;
        }
    }

    /// <summary>
    /// Builds "&lt;player&gt; &lt;player-left text&gt;", a newline, then the party-cancelled text.
    /// </summary>
    public static string GetCancelPartyLocalizedMsg(string player)
    {
        return (player + " " + LanguageManager.GetLocalizedString(LocalizationKey.HUD_PLAYER_LEFT) + "\n" + LanguageManager.GetLocalizedString(LocalizationKey.PARTY_CANCELED));
    }

    /// <summary>
    /// Despite its name, this hides the progress and invitation panels and then the whole dialog,
    /// and shows the message in the shared UIDialog with an OK button. A null player gives only the
    /// party-cancelled text.
    /// </summary>
    private void ShowCancelPanel(string player)
    {
        Show();

        var message = player == null ? LanguageManager.GetLocalizedString(LocalizationKey.PARTY_CANCELED) : GetCancelPartyLocalizedMsg(player);

        ProgressPanel.Hide();
        InvitationPanel.Hide();
        Hide();

        UIDialog.instance.Show(message, UIDialog.DialogType.OK, true);  
    }
    
    private void HideInvitePanel()
    {
        InvitationPanel.Hide();
    }

    private void OnCloseWindowOnDisconnect(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        Hide();
    }

    /// <summary>
    /// First marks the leaving player's entry as rejected. With a named player, the dialog hides
    /// and the message appears after one second; with null, both happen at once.
    /// </summary>
    private void OnRoomLobbyCancel( string byPlayer )
    {
        OnGameInvitationeReject( byPlayer );

        if (byPlayer != null)
            StartCoroutine(HideAfter(1.0f, byPlayer));
        else
        {
            Hide();
            ShowCancelPanel(null);
        }
    }

    /// <summary>
    /// WaitForSeconds waits in scaled game time, then hides the dialog and shows the cancel message
    /// naming the player.
    /// </summary>
    IEnumerator HideAfter(float seconds, string player)
    {
        yield return new WaitForSeconds(seconds);
        Hide();
        ShowCancelPanel(player);
    }

    private void HideCancelPanel()
    {
        SearchCancelledPanel.Hide();
    }
}
