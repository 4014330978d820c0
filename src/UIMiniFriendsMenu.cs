/*
 * Runs a compact friends panel. It keeps one MiniFriendActivity row for each online or playing
 * XMPP contact, tracks up to two friends picked for a party, and starts a PVP or COOP game with
 * them. Awake sets the static instance, wires the buttons and shows the preloader. Start hooks
 * game-state and menu changes, which decide whether the panel is visible. Init runs only once; it
 * builds rows from the contacts already known and attaches the XMPP and matchmaking events. Rows
 * are kept both in the scroll panel and in _miniFriendsActivities, matched by contact ID. The
 * party is invited only after a game type is chosen in GameTypeDialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using Assets._Manager;
using Assets._OutGame;
using Matrix;
using _GUI._Daikon.Common;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Menu.Play;
using _GUI._Daikon.Popup;
using Assets;
using Matrix.Xmpp.Sasl;
using UnityEngine.SocialPlatforms;

public class UIMiniFriendsMenu : UIElement
{
	/// <summary>
	/// This is set in Awake and cleared in OnDestroy. The avatar tooltip reads it to subscribe to
	/// OnMiniFriendsMenuShow.
	/// </summary>
	public static UIMiniFriendsMenu instance;
	
	public dfControl MiniFriendsMenuContainer;
	public dfScrollPanel OnlineFriendsScrollPanel;
	public dfButton ShowMiniFriendsButton;
	public MiniFriendActivity MiniFriendStatusPrefab;
	public dfControl CloseWindowControl;
	public dfButton ShowFriendsMenuButton;
	public dfControl FriendsIcon;
	public dfLabel FriendsCount;
	public dfControl InvitationIcon;
	public dfLabel NoFriendsAvilable;
	public dfButton StartPVPGameButton;
	public dfButton StartCOOPGameButton;
	public dfControl Preloader;
	public dfSprite ButtonFriendsIcon;
	public UIFriendsGameTypeSelectDialog GameTypeDialog;
	
	/// <summary>
	/// This is a plain delegate field, not an event. It is raised when the list is opened, before
	/// the drag check, so listeners such as the avatar tooltip close even if the opening is then
	/// skipped.
	/// </summary>
	public System.Action OnMiniFriendsMenuShow;
	
	/// <summary>
	/// Holds one entry per row in OnlineFriendsScrollPanel. Lookups match on User.ID, and
	/// NumberOfFriends is set from Count after each add or remove.
	/// </summary>
	private List<MiniFriendActivity> _miniFriendsActivities;
	/// <summary>
	/// Makes sure onLobbyCancel is subscribed at most once, whether matchmaking was ready at Init
	/// or became ready later.
	/// </summary>
	private bool _initedMatchMaking;
	private int _numberOfFriends;
	/// <summary>
	/// The room tag sent with the game. It is replaced by the choice made in GameTypeDialog.
	/// </summary>
	private QuickgameData.RoomTag _currentRoomTag = QuickgameData.RoomTag.normal;
	private int _currentTab;
	private bool isInited;
	
	private dfControl _mainControl;
	/// <summary>
	/// Set by the PVP or COOP button before the type dialog opens, and read when the game starts.
	/// </summary>
	private MatchmakingMode _currentMode;
	/// <summary>
	/// Contacts picked for the party. AddFriendToParty caps it at two, and the start buttons are
	/// enabled only while it is non-empty.
	/// </summary>
	private List<XmppContact> _friendsToInvite;
	/// <summary>
	/// The friends button icon is tinted with these: grey in Disable, white in Enable.
	/// </summary>
	private Color32 GrayColor = new Color32(0x6f, 0x6f, 0x6f, 0xff);
	private Color32 WhiteColor = new Color32(0xff, 0xff, 0xff, 0xff);

	/// <summary>
	/// Every button handler raises this first, even when an item drag then makes the handler return
	/// early.
	/// </summary>
	public event System.Action OnMiniFriendsMenuInteraction;
	
	/// <summary>
	/// Takes click-handler arguments so it can be bound to a Click event. The arguments are
	/// ignored, and the calls here pass null.
	/// </summary>
	public void SetCOOPMode(dfControl control, dfMouseEventArgs mouseEvent)
	{
		_currentMode = MatchmakingMode.COOP;
	}
	
	public void SetPVPMode(dfControl control, dfMouseEventArgs mouseEvent)
	{
		_currentMode = MatchmakingMode.PVP;
	}

	private int NumberOfFriends
	{
		get
		{
			return _numberOfFriends;
		}
		// Setting the count also updates the badge label and hides it at zero.
		set
		{
			_numberOfFriends = value;
			FriendsCount.Text = _numberOfFriends.ToString();
				
			if (_numberOfFriends > 0)
			{
				FriendsCount.Show();
			}
			else
			{
				FriendsCount.Hide();
			}
		}
	}
	
	public void Awake()
	{
		// Set in Awake because Unity runs Awake before Start, so other components' Start methods
		// can find it.
		instance = this;
		Preloader.Show();
		NoFriendsAvilable.Text = LanguageManager.GetLocalizedString(LocalizationKey.LOADING_FIRENDS);
		// OnAllContactsDownloaded later replaces both the text and the key with the
		// no-friends-online pair.
		NoFriendsAvilable.LocalizationKey = LocalizationKey.LOADING_FIRENDS.ToString();
		
		_friendsToInvite = new List<XmppContact>();
		_miniFriendsActivities = new List<MiniFriendActivity>();
		
		ShowMiniFriendsButton.Click += OnShowMiniFriendsClicked;
		CloseWindowControl.Click += OnCloseWindowClicked;
		ShowFriendsMenuButton.Click += OnShowFriendsMenuClicked;
		
		StartPVPGameButton.Click += OnStartPVPGameClick;
		StartCOOPGameButton.Click += OnStartCOOPGameClick;
		
		_mainControl = GetComponent<dfControl>();
		// The start buttons stay disabled until a friend is added to the party.
		DisableStartGameButtons();
	}

    protected override void Start()
    {
        base.Start();
        PersistentSingleton<GameStateManager>.instance.onStateChanged += OnGameStateChanged;
        PersistentSingleton<UIMenuManager>.instance.onMenuChanged += OnMenuChanged;
        GameTypeDialog.OnContinueClicked += OnGameTypeSelected;
        // Applies the current state once, since the handlers only react to later changes.
        DisplayMenuBasedOnGameSateAndMenu();
    }

    private void OnGameTypeSelected(QuickgameData.RoomTag roomTag)
    {
        _currentRoomTag = roomTag;
        // The chosen tag is also cached on PlayerManager before the game starts with the current
        // mode.
        PlayerManager.CachedRoomTag = _currentRoomTag;
        InitializeGameWithFriends();
    }

    private void DisplayMenuBasedOnGameSateAndMenu()
	{
		// The panel shows only in the MainMenu state. In any other state, or when no state is
		// current, both the panel and its expanded list are hidden.
		if (GameStateManager.Current != null && GameStateManager.Current.Type == GameStateType.MainMenu)
		{
			if (!_mainControl.IsVisible)
			{
				_mainControl.Show();
			}
		}
		else
		{
			if (_mainControl.IsVisible)
			{
				_mainControl.Hide();
			}
			
    		if(MiniFriendsMenuContainer.IsVisible)
    		{
    			MiniFriendsMenuContainer.Hide();
    		}
		}
	}
	
	public override void Show()
	{
		base.Show();
		DisplayMenuBasedOnGameSateAndMenu();
	}

    private void OnGameStateChanged(GameStateType obj)
    {
        // Loading a game drops the XMPP handlers. Loading the menu detaches before attaching, so
        // each handler ends up attached once.
        if (obj == GameStateType.LoadingGame)
        {
            DeattachXmppEvents();
        } else if (obj == GameStateType.LoadingMenu)
        {
            DeattachXmppEvents();
            AttachXmppEvents();
        }
        DisplayMenuBasedOnGameSateAndMenu();
    }

    private void OnMenuChanged(UIMenuType obj)
    {
        DisplayMenuBasedOnGameSateAndMenu();
    }

	private void OnStartPVPGameClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (OnMiniFriendsMenuInteraction != null)
		{
			OnMiniFriendsMenuInteraction();
		}
		
		// A click during an item drag is ignored after listeners have been notified.
		if (EquipmentMenu.instance.IsDraggingItem)
		{
			return;
		}
        
        SetPVPMode(null, null);
        // The game itself starts later, in OnGameTypeSelected, after the dialog's continue.
        GameTypeDialog.Show(UIFriendsGameTypeSelectDialog.DisplayType.IsRanked);
	}

	private void OnStartCOOPGameClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (OnMiniFriendsMenuInteraction != null)
		{
		    OnMiniFriendsMenuInteraction();
		}
		
		if (EquipmentMenu.instance.IsDraggingItem)
		{
		    return;
		}
	    
	    SetCOOPMode(null, null);
	    GameTypeDialog.Show(UIFriendsGameTypeSelectDialog.DisplayType.CoopDifficulty);
	}
	
	private void InitializeGameWithFriends()
	{
		MiniFriendsMenuContainer.Hide();
		
		// Without friends in the local party, nothing happens beyond closing the list.
		if (PersistentSingleton<XmppClient>.instance.HasFriendsInPartyLocal)
		{
			// If invites are not allowed right now, a wait dialog is shown and neither the game
			// nor the menu change happens.
			if (!PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.CanInviteOrBeInvited)
			{
				UIDialog.instance.Show(
					LanguageManager.GetLocalizedString(LocalizationKey.MUST_WAIT_BEFORE_NEW_GAME), UIDialog.DialogType.OK, true);
				return;
			}
			
			PersistentSingleton<XmppClient>.instance.InitializeGameWithFriends(Assets.maps.MapManager.instance.GetAllMatchMakingMaps(), _currentMode, _currentRoomTag);
			// Goes to the PVP menu for PVP mode and to COOP for any other mode.
			UIMenuManager.GoToMenu(_currentMode == MatchmakingMode.PVP? UIMenuType.PVP : UIMenuType.COOP);
		}
	}
	
	public void Init()
	{
		if (isInited)
		{
			return;
		}
		isInited = true;

        InitializeMenu();
		// If matchmaking does not exist yet, subscribing waits for OnMatchMakingInitialized.
		// _initedMatchMaking prevents a second subscription.
		if (PersistentSingleton<XmppClient>.instance.matchmakingWithFriends != null)
		{
			InitializeMatchMakingEvents();
		}
        else
        {
            PersistentSingleton<XmppClient>.instance.OnMatchMakingInitialized += InitializeMatchMakingEvents;
        }
        
        AttachXmppEvents();
		
        // Buttons are disabled while matchmaking runs. On exit they are re-enabled only if friends
        // are still picked.
        UIPlayMenu.instance.onMatchmakingEnter += DisableStartGameButtons;
        UIPlayMenu.instance.onMatchmakingExit += EnableStartGameButtons;
	}

    private void AttachXmppEvents()
    {
        // Each handler attached here is also removed in DeattachXmppEvents, which
        // OnGameStateChanged calls before reattaching.
        PersistentSingleton<XmppClient>.instance.OnAllContactsDownloaded += OnAllContactsDownloaded;
        PersistentSingleton<XmppClient>.instance.OnReconnect += OnReconnect;
        PersistentSingleton<XmppClient>.instance.OnXmppBecomeFriendInvitationReceived += OnInvitationRecieved;
        PersistentSingleton<XmppClient>.instance.OnXmppBecomeFriendInvitationRemove += OnFriendInvitationRemove;
        PersistentSingleton<XmppClient>.instance.OnAddContact += OnAddContact;
        PersistentSingleton<XmppClient>.instance.OnRemoveContact += OnRemoveContact;
        PersistentSingleton<XmppClient>.instance.OnXmppStatusReceived += UserXmppStatusReceived;
        PersistentSingleton<XmppClient>.instance.OnDisconnect += OnXmppDisconnect;
    }

    private void DeattachXmppEvents()
    {
        PersistentSingleton<XmppClient>.instance.OnAllContactsDownloaded -= OnAllContactsDownloaded;
        PersistentSingleton<XmppClient>.instance.OnReconnect -= OnReconnect;
        PersistentSingleton<XmppClient>.instance.OnXmppBecomeFriendInvitationReceived -= OnInvitationRecieved;
        PersistentSingleton<XmppClient>.instance.OnXmppBecomeFriendInvitationRemove -= OnFriendInvitationRemove;
        PersistentSingleton<XmppClient>.instance.OnAddContact -= OnAddContact;
        PersistentSingleton<XmppClient>.instance.OnRemoveContact -= OnRemoveContact;
        PersistentSingleton<XmppClient>.instance.OnXmppStatusReceived -= UserXmppStatusReceived;
        PersistentSingleton<XmppClient>.instance.OnDisconnect -= OnXmppDisconnect;
    }

    private void InitializeMenu()
    {
        DisableStartGameButtons();
        FriendsCount.Hide();
        // Builds rows from the contacts the client already holds. OnAddContact skips IDs that have
        // a row, so running this again after a reconnect adds no duplicates.
        TryCreateContacts();
        DisplayInvitationIcon();
    }

    private void OnXmppDisconnect()
    {
        // A disconnect clears rows and the party, so the party must be picked again after
        // reconnecting.
        ClearMenuData();
        Preloader.Show();
        DisableStartGameButtons();
    }

    public void Close()
    {
        MiniFriendsMenuContainer.Hide();
    }

    private void OnAllContactsDownloaded()
    {
        HidePreloader();
        NoFriendsAvilable.Text = LanguageManager.GetLocalizedString(LocalizationKey.NO_FRIENDS_ONLINE);
        NoFriendsAvilable.LocalizationKey = LocalizationKey.NO_FRIENDS_ONLINE.ToString();
    }

    private void HidePreloader()
    {
        Preloader.Hide();
        Preloader.Invalidate();
    }

    private void OnReconnect()
    {
        // A reconnect rebuilds rows from the client's current contacts and hides the preloader.
        InitializeMenu();
        HidePreloader();
    }
    
    private void ClearMenuData()
    {
        // The panel and both lists are cleared together so ID lookups stay in step with the panel.
        // The count text is blanked directly, not through NumberOfFriends.
        OnlineFriendsScrollPanel.Clear();
        _friendsToInvite.Clear();
        _miniFriendsActivities.Clear();
        
        CheckAndDisplayNoFriendsOnlineLabel();
        InvitationIcon.Hide();
        FriendsCount.Text = string.Empty;
    }

    private void DisableStartGameButtons()
    {
        StartPVPGameButton.Disable();
        StartCOOPGameButton.Disable();
    }

    private void OnFriendInvitationRemove(XmppContact obj)
    {
        DisplayInvitationIcon();
    }

    private void OnInvitationRecieved(XmppContact obj)
    {
        DisplayInvitationIcon();
    }
    
    private void DisplayInvitationIcon()
    {
        // The icon follows the client's pending invitation count, not the event argument, so both
        // the add and remove events call this.
        if (PersistentSingleton<XmppClient>.instance.Invitations.Count > 0)
        {
            InvitationIcon.Show();
        }
        else
        {
            InvitationIcon.Hide();
        }
    }
    
    private void TryCreateContacts()
    {
        foreach (KeyValuePair<int, XmppContact> contact in PersistentSingleton<XmppClient>.instance.Contacts)
        {
            // Each contact goes through OnAddContact, so offline contacts and existing IDs get no
            // new row.
            OnAddContact(contact.Value);
        }
    }
	
	private void InitializeMatchMakingEvents()
	{
		if (_initedMatchMaking)
		{
			return;
		}

		_initedMatchMaking = true;
		PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.onLobbyCancel += OnRoomLobbyCancel;
	}
	
	private void UserXmppStatusReceived(XmppContact contact)
	{
		
		// A status for a contact without a row goes to CreateContact, which adds a row only if the
		// contact is online or playing.
		MiniFriendActivity minFriend = _miniFriendsActivities.FirstOrDefault(fr => fr.User.ID == contact.ID);
		
		if (minFriend == null)
		{
			// Add element, if this is a new one.
			CreateContact(contact);
			return;
		}
		
		// An existing row is refreshed while the contact is Online or Playing. Any other status
		// removes the row and drops the contact from the party.
		if (contact.Status == XmppStatus.Online || contact.Status == XmppStatus.Playing)
		{
			minFriend.Setup(contact, this);
			StartDelayedScrollPanelUpdate(OnlineFriendsScrollPanel);
		}
		else
		{
			OnlineFriendsScrollPanel.RemoveControl(minFriend.MainPanel);
					// RemoveAll matches by ID, so every entry for this contact is dropped.
					_miniFriendsActivities.RemoveAll(item => item.User.ID == contact.ID);
			NumberOfFriends = _miniFriendsActivities.Count;
			
			// Taking an offline friend out of the party also withdraws their game invitation.
			RemoveFriendFromParty(contact);
		}
		
		CheckAndDisplayNoFriendsOnlineLabel();
	}

	private void CheckAndDisplayNoFriendsOnlineLabel()
	{
		// No friends online or somethig.
		if (OnlineFriendsScrollPanel.Controls.Count > 0)
		{
			NoFriendsAvilable.Hide();
			HidePreloader();
		}
		else
		{
			NoFriendsAvilable.Show();
		}
	}
	
	private void OnRoomLobbyCancel(string byPlayer)
	{
		// A cancelled lobby clears the whole party selection and disables starting.
		_friendsToInvite.Clear();
		UnselectAllChildren();
		DisableStartGameButtons();
	}
	
	private void UnselectAllChildren()
	{
		for (int i = 0; i < OnlineFriendsScrollPanel.Controls.Count; i++)
		{
			// CreateContact adds only the MiniFriendActivity prefab, so each child is expected to
			// carry that component.
			MiniFriendActivity friend = OnlineFriendsScrollPanel.Controls[i].GetComponent<MiniFriendActivity>();
			friend.Unselect();
		}
	}
	
	private void OnShowFriendsMenuClicked(dfControl control, dfMouseEventArgs mouseevent)
	{
		if (OnMiniFriendsMenuInteraction != null)
		{
			OnMiniFriendsMenuInteraction();
		}
		
		if (EquipmentMenu.instance.IsDraggingItem)
		{
			return;
		}

		MiniFriendsMenuContainer.Hide();
		UIMenuManager.GoToMenu(UIMenuType.Friends);
	}
	
	private void OnShowMiniFriendsClicked(dfControl control, dfMouseEventArgs mouseevent)
	{
		if (OnMiniFriendsMenuInteraction != null)
		{
			OnMiniFriendsMenuInteraction();
		}
		
		// The avatar tooltip hides on this signal, which fires before the drag check.
		if (OnMiniFriendsMenuShow != null)
		{
			OnMiniFriendsMenuShow();
		}
		
		if (EquipmentMenu.instance.IsDraggingItem)
		{
			return;
		}
		
		MiniFriendsMenuContainer.Show();
		// Layout runs right after showing so the container is arranged for its current rows.
		MiniFriendsMenuContainer.PerformLayout();
	}
	
	private void OnCloseWindowClicked(dfControl control, dfMouseEventArgs mouseevent)
	{
		if (OnMiniFriendsMenuInteraction != null)
		{
			OnMiniFriendsMenuInteraction();
		}
		
		if (EquipmentMenu.instance.IsDraggingItem)
		{
			return;
		}
		
		MiniFriendsMenuContainer.Hide();
	}
	
	private void OnAddContact(XmppContact contact)
	{
		// Create only if the element is not created yet
		if (_miniFriendsActivities.FirstOrDefault(fr => fr.User.ID == contact.ID) == null)
		{
			CreateContact(contact);	
		}
	}
	
	private MiniFriendActivity CreateContact(XmppContact contact)
	{
		// The button stays null for contacts that are neither Online nor Playing, so they get no
		// row and the method returns null.
		dfControl button = null;
                    
		if (contact.Status == XmppStatus.Online || contact.Status == XmppStatus.Playing)
		{
			// Dont add if this user already created.
			if (_miniFriendsActivities.FirstOrDefault(p => contact.ID == p.User.ID) != null)
			{
				return null;
			}
			
			// The new row is added to the scroll panel, and its layout is deferred to the end of
			// the frame.
			button = OnlineFriendsScrollPanel.AddPrefab(MiniFriendStatusPrefab.gameObject);
			StartDelayedScrollPanelUpdate(OnlineFriendsScrollPanel);
		}
		
		if (button == null)
		{
			return null;
		}
		
		MiniFriendActivity activity = button.GetComponent<MiniFriendActivity>();
		_miniFriendsActivities.Add(activity);
		// The badge count follows the list size after the add.
		NumberOfFriends = _miniFriendsActivities.Count;
		
		if (activity != null)
		{
			activity.Setup(contact, this);
			activity.MainPanel.Hide();
			activity.MainPanel.Show();
			activity.MainPanel.Invalidate();
		}
		
		CheckAndDisplayNoFriendsOnlineLabel();

		return activity;
	}
	
	private void OnRemoveContact(XmppContact contact)
	{
		MiniFriendActivity minFriend = _miniFriendsActivities.FirstOrDefault(fri => fri.User.ID == contact.ID);
		
		if (minFriend == null)
		{
			return;
		}

		// The row is found by ID but removed from the list by reference.
		OnlineFriendsScrollPanel.RemoveControl(minFriend.MainPanel);

		_miniFriendsActivities.Remove(minFriend);
		NumberOfFriends = _miniFriendsActivities.Count;
		
		CheckAndDisplayNoFriendsOnlineLabel();
	}
	
	private void StartDelayedScrollPanelUpdate(dfScrollPanel onlineFriendsScrollPanel)
	{
		// Each call starts its own coroutine, so several calls in one frame each schedule a
		// layout.
		StartCoroutine(DelayedScrollPanelUpdate(onlineFriendsScrollPanel));
	}

	private IEnumerator DelayedScrollPanelUpdate(dfScrollPanel onlineFriendsScrollPanel)
	{
		// Waits until the end of the current frame, then runs PerformLayout once.
		yield return new WaitForEndOfFrame();
		onlineFriendsScrollPanel.PerformLayout();
	}

	/// <summary>
	/// Returns true if the contact is in the party after the call, and false if refused. It refuses
	/// any status other than Online, so Playing is refused, and it refuses when two are already
	/// picked. Because the limit is checked before Contains, re-adding one of two picked friends
	/// also shows the popup and returns false.
	/// </summary>
	public bool AddFriendToParty(XmppContact user, XmppStatus status)
	{
		if (status != XmppStatus.Online)
		{
			return false;
		}
		
		if (_friendsToInvite.Count >= 2)
		{
			UITutorialPopup.instance.ShowPopupProportional
				(LanguageManager.GetLocalizedString(LocalizationKey.CAN_INVITE_ONLY_2_PLAYERS), DialogSize.Medium, null, DialogType.OneOkButton, 0, true);
			
			return false;
		}
		
		if (_friendsToInvite.Contains(user))
		{
			return true;
		}
		
		_friendsToInvite.Add(user);
		EnableStartGameButtons();
		
		// Only a newly added friend triggers an invitation through the client.
		PersistentSingleton<XmppClient>.instance.AddFriendInvitationToGame(user);
		
		return true;
	}
	
	private void EnableStartGameButtons()
	{
		if (_friendsToInvite.Count > 0)
		{
			StartPVPGameButton.Enable();
			StartCOOPGameButton.Enable();
		}
	}
	
	/// <summary>
	/// Does nothing for contacts not in the party. Otherwise it removes them, withdraws the
	/// invitation, disables starting once the party is empty, and hides the row's active icon.
	/// </summary>
	public void RemoveFriendFromParty(XmppContact contact)
	{
		if (!_friendsToInvite.Contains(contact))
		{
			return;
		}
		
		_friendsToInvite.Remove(contact);
		PersistentSingleton<XmppClient>.instance.RemoveFriendInvitationFromGame(contact);
		
		if (_friendsToInvite.Count <= 0)
		{
			DisableStartGameButtons();
		}
		
		// This lookup matches the row by contact reference, not by ID.
		MiniFriendActivity minFriend = _miniFriendsActivities.FirstOrDefault(a => a.User == contact);
		if (minFriend != null)
		{
			minFriend.ActiveIconControl.Hide();
		}
	}
	
	private void OnDestroy()
	{
		// Clearing the static instance means the tooltip's later checks see no menu.
		instance = null;
		
		if (GameTypeDialog != null)
		{
		    GameTypeDialog.OnContinueClicked -= OnGameTypeSelected;
		}
		
		// The UIMenuManager handler is removed only inside the GameStateManager check.
		if (PersistentSingleton<GameStateManager>.instance != null)
		{
			PersistentSingleton<GameStateManager>.instance.onStateChanged -= OnGameStateChanged;
			PersistentSingleton<UIMenuManager>.instance.onMenuChanged -= OnMenuChanged;
		}

		if (PersistentSingleton<XmppClient>.instance != null)
		{
		    // Detaching inside the client check avoids touching the client once it is gone.
		    DeattachXmppEvents();
			if (PersistentSingleton<XmppClient>.instance.matchmakingWithFriends != null)
			{
				PersistentSingleton<XmppClient>.instance.matchmakingWithFriends.onLobbyCancel -= OnRoomLobbyCancel;
			}

            if (UIPlayMenu.instance != null)
            {
                UIPlayMenu.instance.onMatchmakingEnter -= DisableStartGameButtons;
                UIPlayMenu.instance.onMatchmakingExit -= EnableStartGameButtons;
            }
		}
	}

	internal void PutItemOnBottom(dfControl _mainPanel)
	{
		if (OnlineFriendsScrollPanel.Controls.Count <= 0)
		{
			return;
		}
		// Moves the given row to the last index. It is skipped when the panel has no rows.
		OnlineFriendsScrollPanel.SetControlIndex(_mainPanel, OnlineFriendsScrollPanel.Controls.Count - 1);
	}
	
	public void Enable()
	{
		ShowMiniFriendsButton.Enable();
		ButtonFriendsIcon.Color = WhiteColor;
	}
	
	public void Disable()
	{
		// Closing goes through the click handler, so listeners get OnMiniFriendsMenuInteraction,
		// and the close is skipped while an item is being dragged.
		OnCloseWindowClicked(null, null);
		ButtonFriendsIcon.Color = GrayColor;
		ButtonFriendsIcon.Invalidate();
		ShowMiniFriendsButton.Disable();
	}
}
