/*
 * A friends screen with three tabs: contacts, pending become-friend invitations, and a username
 * search for adding friends. It mirrors the XmppClient singleton. On Start it builds list items
 * from the client's current Contacts and Invitations, then subscribes to client events that add,
 * remove or reset those items; OnDestroy unsubscribes them. Once the client reports that all
 * contacts are downloaded, a coroutine requests the user profiles of contacts and invitations in
 * one batch. After that, each newly added contact or invitation requests its own profile. Search
 * results come from the user profile service one page at a time, with the current player filtered
 * out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;
using Galmetec.ServerEngine.Client.Model;
using Assets._Network;
using Galmetec.ServerEngine.Client.Threading;


public class UIFriendsMenu : UIMenu
{
    public dfCheckbox SearchFriendCategoryButton;
    public dfCheckbox PendingInvitesCategoryButton;
    public dfCheckbox ContactsCategoryButton;
    public dfButton SearchForFriend;
    public dfTextbox SearchUsernameLabel;
    public FriendsActivity FriendsActivityListPrefab;
    public FriendSearchAcceptListItem FriendSearchAcceptListPrefab;
    public BecomeFriendInvitationListItem BecomeFriendInvitationListItemPrefab;
    public dfScrollPanel PendingInvitationsScrollPanel;
    public dfScrollPanel ContactsScrollPanel;
    public dfScrollPanel InviteFriendScrollPanel;
    public dfSprite rotationThing;
    /// <summary>
    /// These item lists are kept in step with the scroll panels' children, and lookups by username
    /// or user id go through them rather than through the panels.
    /// </summary>
    List<BecomeFriendInvitationListItem> _pendingInvitations;
    List<FriendsActivity> _contactFriends;
    List<FriendSearchAcceptListItem> _searchFriends;
    public dfControl ContactsPanel;
    public dfControl AddFriendPanel;
    public dfControl PendingInvitationsPanel;
    public dfControl panelBackground;
    public dfLabel NoFriendsLabel;
    public dfLabel NoPendingInvitesLabel;
    public dfLabel SearchPanelMainLabel;

    /// <summary>
    /// Upper bound on the polling iterations in GetUserAccountData.
    /// </summary>
    const int _maxServiceCheckCount = 15;
    /// <summary>
    /// Page size for username prefix searches.
    /// </summary>
    static int _itemsOnPage = 30;
    /// <summary>
    /// This is never changed here, so every search requests the first page.
    /// </summary>
    int _currentSearchPage = 0;
    /// <summary>
    /// Blocks a new search while one is in flight; it is cleared in OnUserExistsRecieved.
    /// </summary>
    bool _isSearching = false;
    /// <summary>
    /// Becomes true once the initial batch of profiles has been handled. From then on, AddedContact
    /// and OnBecomeFriendInvitationRecieved request the profile of each new entry individually.
    /// </summary>
    bool _downloadedCurrentUsersLevels;
    /// <summary>
    /// The tab that Show displays; it is set in Start and by each tab click handler.
    /// </summary>
    dfControl _currentSelectedTab;
    private bool tooManyContacts = false;

    protected override void Awake()
    {
        base.Awake();
        _pendingInvitations = new List<BecomeFriendInvitationListItem>();
        _contactFriends = new List<FriendsActivity>();
        _searchFriends = new List<FriendSearchAcceptListItem>();
        SearchFriendCategoryButton.Click += OnSearchAddFriendCategoryClick;
        PendingInvitesCategoryButton.Click += OnPendingInvitesCategoryClick;
        ContactsCategoryButton.Click += OnContactsCategoryClick;
        SearchForFriend.Click += OnSearchFriendClick;
        // Refreshes the localized search box text when the language changes; the handler is
        // removed in OnDestroy.
        Assets._Manager.LanguageManager.LanguageLoaded += SetSearchTextBox;
    }

    protected override void Start()
    {
        base.Start();
        InitializeMenu();
        // Contacts is the initial tab, and Show depends on this field being set.
        _currentSelectedTab = ContactsPanel;
        // Events are subscribed after InitializeMenu has built items from the client's existing
        // data. AddedContact and OnBecomeFriendInvitationRecieved skip usernames that are already
        // listed, so a later event for the same user adds no second item.
        InitializeXmppEvents();
    }

    void InitalizeInvitations()
    {
        foreach (KeyValuePair<int, XmppContact> data in PersistentSingleton<XmppClient>.instance.Invitations)
            OnBecomeFriendInvitationRecieved(data.Value);
    }

    /// <summary>
    /// Builds the screen from the client's current state; OnReconnect runs it again after
    /// ClearMenuData has emptied everything.
    /// </summary>
    void InitializeMenu()
    {
        SetSearchTextBox();
        SetSearchForFriendLabel();
        TryCreateContacts();
        InitalizeInvitations();
        RefreshFriendsStatus();
        rotationThing.Hide();
    }

    void RefreshFriendsStatus()
    {
        foreach (FriendsActivity friend in _contactFriends)
            friend.RefreshStatus();
    }

    void SetSearchTextBox()
    {
        SearchUsernameLabel.Text = Assets._Manager.LanguageManager.
            GetLocalizedString(Assets._Manager.LocalizationKey.SEARCH_FOR_PLAYERS);
    }

    void SetSearchForFriendLabel()
    {
        SearchPanelMainLabel.Show();
        SearchPanelMainLabel.LocalizationKey = Assets._Manager.LocalizationKey.SEARCH_FOR_FRIEND.ToString();
        SearchPanelMainLabel.Text = Assets._Manager.LanguageManager.
            GetLocalizedString(Assets._Manager.LocalizationKey.SEARCH_FOR_FRIEND);
    }

    void SetCouldntFindPlayerLabel()
    {
        SearchPanelMainLabel.Show();
        SearchPanelMainLabel.LocalizationKey = Assets._Manager.LocalizationKey.COULDNT_FIND_PLAYER.ToString();
        SearchPanelMainLabel.Text = Assets._Manager.LanguageManager.
            GetLocalizedString(Assets._Manager.LocalizationKey.COULDNT_FIND_PLAYER);
    }

    void HideSearchNotificationLabel()
    {
        SearchPanelMainLabel.Hide();
    }

    void TryCreateContacts()
    {
        foreach (KeyValuePair<int, XmppContact> data in PersistentSingleton<XmppClient>.instance.Contacts)
            AddedContact(data.Value);
    }

    void InitializeXmppEvents()
    {
        PersistentSingleton<XmppClient>.instance.OnReconnect += OnReconnect;
        PersistentSingleton<XmppClient>.instance.OnAddContact += AddedContact;
        PersistentSingleton<XmppClient>.instance.OnXmppBecomeFriendInvitationReceived += OnBecomeFriendInvitationRecieved;
        PersistentSingleton<XmppClient>.instance.OnXmppBecomeFriendInvitationRemove += OnXmppBecomeFriendInvitationRemove;
        PersistentSingleton<XmppClient>.instance.OnRemoveContact += RemovedContact;
        PersistentSingleton<XmppClient>.instance.OnContactsLimitReached += OnContactsLimitReached;
        PersistentSingleton<XmppClient>.instance.OnInvitesLimitReached += OnInvitesLimitReached;
        PersistentSingleton<XmppClient>.instance.OnDisconnect += OnXmppDisconnect;

        // If the download already finished before this menu started, the handler runs at once
        // instead of waiting for the event.
        if (PersistentSingleton<XmppClient>.instance.AllContactsDownloaded)
            OnAllContactsDownloaded();
        else
            PersistentSingleton<XmppClient>.instance.OnAllContactsDownloaded += OnAllContactsDownloaded;
    }

    /// <summary>
    /// Shows an OK dialog made of two localized strings around XmppClient.MaxNumberOfContacts; it
    /// does nothing when isReached is false.
    /// </summary>
    void OnInvitesLimitReached(bool isReached)
    {
        if (isReached)
        {
            UIDialog.instance.Show(Assets._Manager.LanguageManager.
                GetLocalizedString(Assets._Manager.LocalizationKey.CANNOT_HAVE_MORE_CONTACTS)
                + " " + XmppClient.MaxNumberOfContacts + " " + 
                Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.CONTACTS),
                                   UIDialog.DialogType.OK, true);

        }
    }

    /// <summary>
    /// Accept buttons on pending invitations are hidden while the contact limit is reached and
    /// shown again once it is not.
    /// </summary>
    void OnContactsLimitReached(bool isReached)
    {
        DisplayAcceptButtonForInvitations(!isReached);
    }

    void DisplayAcceptButtonForInvitations(bool display)
    {
        foreach (BecomeFriendInvitationListItem item in _pendingInvitations)
            item.DisplayAcceptButton(display);
    }

    void OnXmppDisconnect()
    {
        // The contact items are kept; only their status changes to offline.
        foreach (FriendsActivity user in _contactFriends)
            user.SetUserStatus(XmppStatus.Offline);
    }

    void OnAllContactsDownloaded()
    {
        StartCoroutine(GetUserAccountData());
    }

    /// <summary>
    /// Waits for the service and the client before requesting profiles for all contacts plus
    /// pending invitations.
    /// </summary>
    System.Collections.IEnumerator GetUserAccountData()
    {
        int retryCOunt = 0;
        // Waits in half-second steps while the service is marked as crashed. After 16 waits (about
        // 8 seconds), retryCOunt exceeds 15 and the coroutine ends without requesting anything.
        while (ServiceManager.ServiceCrash)
        {
            yield return new WaitForSeconds(.5f);
            retryCOunt++;
            if (retryCOunt > _maxServiceCheckCount)
                yield break;
        }
        retryCOunt = 0;
        while (!PersistentSingleton<XmppClient>.instance.AllContactsDownloaded
               || retryCOunt < _maxServiceCheckCount)
        {
            yield return new WaitForSeconds(.1f);
            retryCOunt++;
        }

        // With no contacts there is nothing to batch: the flag is set and an empty profile list is
        // stored, so later entries request their own profiles.
        if (PersistentSingleton<XmppClient>.instance.Contacts.Count == 0)
        {
            _downloadedCurrentUsersLevels = true;
            PersistentSingleton<XmppClient>.instance.InsertUserProfileDtos(new List<UserProfileDTO>());
        }
        else
        {
            // Contact and invitation ids go into one request, and OnUserProfilesReceived matches
            // the results back to items by user id.
            List<int> profiles = PersistentSingleton<XmppClient>.instance.Contacts.Values.Select(s => s.ID).ToList();
            profiles.AddRange(PersistentSingleton<XmppClient>.instance.Invitations.Values.Select(s => s.ID));
            PersistentSingleton<ServiceManager>.instance.Optimal(() =>
                PersistentSingleton<ServiceManager>.instance.UserProfileService.
                    GetUserProfilesByUserIds(profiles),
                     OnUserProfilesReceived, null);
        }
    }

    void OnReconnect()
    {
        // The lists and panels are emptied before InitializeMenu rebuilds them from the client's
        // current data.
        ClearMenuData();
        tooManyContacts = false;
        InitializeMenu();
    }

    void ClearMenuData()
    {
        _pendingInvitations.Clear();
        _contactFriends.Clear();
        _searchFriends.Clear();
        PendingInvitationsScrollPanel.Clear();
        ContactsScrollPanel.Clear();
        InviteFriendScrollPanel.Clear();
    }

    void RemovedContact(XmppContact contact)
    {
        // Contacts are matched by username here, not by id.
        FriendsActivity friend = _contactFriends.FirstOrDefault(con => con.Username == contact.Name);

        if (friend != null)
        {
            ContactsScrollPanel.RemoveControl(friend.MainControl, true);
            _contactFriends.Remove(friend);

            // The empty-list label returns when the last contact is removed.
            if (ContactsScrollPanel.Controls.Count <= 0)
                NoFriendsLabel.Show();
        }
        // A search result for the removed user is switched back to the not-friend layout.
        FriendSearchAcceptListItem item = _searchFriends.FirstOrDefault(search => search.Username == contact.Name);
        if (item != null)
            item.SetupLayout(FriendSearchAcceptListItem.PrefabLayout.NotFriend, null);  
    }

    void AddedContact(XmppContact contactData)
    {
        // Returns early when an item with this username is already listed.
        if (_contactFriends.FirstOrDefault(con => con.Username == contactData.Name))
            return;

        NoFriendsLabel.Hide();
        dfControl control = ContactsScrollPanel.AddPrefab(FriendsActivityListPrefab.gameObject);
        FriendsActivity friend = control.GetComponent<FriendsActivity>();
        friend.Setup(contactData, null, ContactsScrollPanel);
        _contactFriends.Add(friend);

        // Until the flag is set, this contact's profile is left to the batch request in
        // GetUserAccountData.
        if(_downloadedCurrentUsersLevels)
        {
            List<int> users = new List<int> {contactData.ID };
            PersistentSingleton<ServiceManager>.instance.Optimal(() =>
                PersistentSingleton<ServiceManager>.instance.UserProfileService.
                    GetUserProfilesByUserIds(users),
                     OnUserProfilesReceived, null);
        }
    }

    void OnBecomeFriendInvitationRecieved(XmppContact contact)
    {
        if (_pendingInvitations.FirstOrDefault(item => item.Username == contact.Name))
            return;
        
        dfControl control = PendingInvitationsScrollPanel.AddPrefab(BecomeFriendInvitationListItemPrefab.gameObject);
        BecomeFriendInvitationListItem item = control.GetComponent<BecomeFriendInvitationListItem>();
        item.Setup(contact);

        // When the friend limit is already reached, the invitation is listed without its accept
        // button.
        if (PersistentSingleton<XmppClient>.instance.HasMaximumNumberOfFriends())
            item.DisplayAcceptButton(false);

        if(_downloadedCurrentUsersLevels)
        {
            List<int> users = new List<int> { contact.ID };
            PersistentSingleton<ServiceManager>.instance.Optimal(() =>
                PersistentSingleton<ServiceManager>.instance.UserProfileService.
                    GetUserProfilesByUserIds(users),
                     OnUserProfilesReceived, null);
        }

        _pendingInvitations.Add(item);
        if(_pendingInvitations.Count > 0)
            NoPendingInvitesLabel.Hide();    
    }

    void OnXmppBecomeFriendInvitationRemove(XmppContact contact)
    {
        RemovePendingInvite(contact);
    }
    void RemovePendingInvite(XmppContact contact)
    {
        // The item is removed from the panel and the panel is laid out again before the item
        // leaves the list. The empty label appears whenever no invitations remain, even if nothing
        // matched.
        BecomeFriendInvitationListItem item = _pendingInvitations.FirstOrDefault(item1 => item1.Username == contact.Name);
        if (item != null)
        {
            var itemControl = item.GetComponent<dfControl>();
            PendingInvitationsScrollPanel.RemoveControl(itemControl, true);
            PendingInvitationsScrollPanel.PerformLayout();
            _pendingInvitations.Remove(item);
        }
        if (_pendingInvitations.Count <= 0)
            NoPendingInvitesLabel.Show();
    }

    /// <summary>
    /// Every subscription made in Awake and InitializeXmppEvents is removed here; the XmppClient
    /// ones are removed only if the singleton still exists.
    /// </summary>
    public void OnDestroy()
    {
        SearchFriendCategoryButton.Click -= OnSearchAddFriendCategoryClick;
        PendingInvitesCategoryButton.Click -= OnPendingInvitesCategoryClick;
        ContactsCategoryButton.Click -= OnContactsCategoryClick;
        SearchForFriend.Click -= OnSearchFriendClick;
        if (PersistentSingleton<XmppClient>.instance != null)
        {
            PersistentSingleton<XmppClient>.instance.OnContactsLimitReached -= OnContactsLimitReached;
            PersistentSingleton<XmppClient>.instance.OnInvitesLimitReached -= OnInvitesLimitReached;
            PersistentSingleton<XmppClient>.instance.OnAllContactsDownloaded -= OnAllContactsDownloaded;
            PersistentSingleton<XmppClient>.instance.OnReconnect -= OnReconnect;
            PersistentSingleton<XmppClient>.instance.OnXmppBecomeFriendInvitationReceived -= OnBecomeFriendInvitationRecieved;
            PersistentSingleton<XmppClient>.instance.OnXmppBecomeFriendInvitationRemove -= OnXmppBecomeFriendInvitationRemove;
            PersistentSingleton<XmppClient>.instance.OnAddContact -= AddedContact;
            PersistentSingleton<XmppClient>.instance.OnRemoveContact -= RemovedContact;
            PersistentSingleton<XmppClient>.instance.OnDisconnect -= OnXmppDisconnect;
        }
        Assets._Manager.LanguageManager.LanguageLoaded -= SetSearchTextBox;
    }

    void OnContactsCategoryClick(dfControl control, dfMouseEventArgs mouseevent)
    {
        AddFriendPanel.Hide();
        PendingInvitationsPanel.Hide();
        ContactsPanel.Show();
        _currentSelectedTab = ContactsPanel;
    }

    void OnSearchFriendClick(dfControl control, dfMouseEventArgs mouseevent)
    {
        SearchFriend();
    }

    void SearchFriend()
    {
        if (_isSearching)
            return;

        // The scroll position is reset even when the query is too short and no request is sent.
        InviteFriendScrollPanel.MoveToIndex(0);
        InviteFriendScrollPanel.Reset();
        string username = SearchUsernameLabel.Text;
        // Queries shorter than 3 characters are ignored, and the spinner and _isSearching are set
        // only when a request goes out.
        if(!username.IsEmptyOrNull() && username.Length >= 3)
        {
            rotationThing.Show();
            _isSearching = true;
            PersistentSingleton<ServiceManager>.instance.Optimal(() =>
                PersistentSingleton<ServiceManager>.instance.UserProfileService.
                    FindUserProfilesByUsernamePrefix(username, _itemsOnPage, _currentSearchPage),
                    OnUserExistsRecieved, null);
        }
    }

    public void OnTextSubmitted(dfControl control, string value)
    {
        SearchFriend();
    }

    void OnUserExistsRecieved(object obj, AsyncTask task)
    {
        // Earlier results are cleared from the panel on every reply, including empty ones.
        InviteFriendScrollPanel.Clear();
        _isSearching = false;
        rotationThing.Hide();
        // A null reply or a null profile list counts as no match.
        if(obj == null)
        {
            SetCouldntFindPlayerLabel();
            return;
        }

        PagginatedUserProfilesDTO user = (PagginatedUserProfilesDTO) obj;
        int found = 0;
        if(user.UserProfileDtos == null)
        {
            SetCouldntFindPlayerLabel();
            return;
        }

        // The current player's own profile is skipped and not counted. For example, a search that
        // finds only the player gives found = 0 and shows the couldn't-find label.
        foreach(var dto in user.UserProfileDtos)
        {
            if(dto.Username == PlayerAccount.PlayerName)
                continue;

            found++;
            dfControl control = InviteFriendScrollPanel.AddPrefab(FriendSearchAcceptListPrefab.gameObject);
            FriendSearchAcceptListItem item = control.GetComponent<FriendSearchAcceptListItem>();
            if(item != null)
            {
                item.Setup(dto, PendingInvitationsScrollPanel);
                _searchFriends.Add(item);
            }
        }

        if (found <= 0)
            SetCouldntFindPlayerLabel();
        else
            HideSearchNotificationLabel();
    }

    void OnUserProfilesReceived(object obj, AsyncTask task)
    {
        // A null reply still stores an empty list in the client but leaves
        // _downloadedCurrentUsersLevels unchanged.
        List<UserProfileDTO> profiles = new List<UserProfileDTO>();
        if (obj == null)
        {
            PersistentSingleton<XmppClient>.instance.InsertUserProfileDtos(profiles);
            return;
        }

        profiles = (List<UserProfileDTO>)obj;
        foreach(UserProfileDTO userProfile in profiles)
        {
            // Each profile is matched by user id to a contact and, separately, to a pending
            // invitation.
            FriendsActivity friend = _contactFriends.FirstOrDefault(c => c.UserId == userProfile.UserId);
            if(friend != null)
            {
                // The contact's username overwrites the profile's before the profile goes to the
                // item and is stored in the client.
                userProfile.Username = friend.Username;
                friend.OnUserProfileSetup(userProfile);
            }

            BecomeFriendInvitationListItem item = _pendingInvitations.FirstOrDefault(p => p.UserID == userProfile.UserId);
            if(item != null)
                item.OnUserProfileSetup(userProfile);
        }
        PersistentSingleton<XmppClient>.instance.InsertUserProfileDtos(profiles);
        _downloadedCurrentUsersLevels = true;
    }

    public void OnSearchAddFriendCategoryClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // Results already in the list hide the search notification label when the player returns
        // to this tab.
        if(InviteFriendScrollPanel.Controls.Count > 0)
        {
            HideSearchNotificationLabel();
        }
        ContactsPanel.Hide();
        AddFriendPanel.Show();
        PendingInvitationsPanel.Hide();
        _currentSelectedTab = AddFriendPanel;
    }

    public void OnPendingInvitesCategoryClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // Accept buttons are refreshed against the friend limit each time this tab opens.
        DisplayAcceptButtonForInvitations(!PersistentSingleton<XmppClient>.instance.HasMaximumNumberOfFriends());
        ContactsPanel.Hide();
        AddFriendPanel.Hide();
        PendingInvitationsPanel.Show();
        _currentSelectedTab = PendingInvitationsPanel;
    }

    public override void Show()
    {
        base.Show();
        if(panelBackground != null)
            panelBackground.Show();

        // All tabs are hidden and then only the selected one is shown. For Contacts,
        // OnContactsCategoryClick is called with null arguments, which it does not use.
        HideTabs();
        if (InviteFriendScrollPanel.Controls.Count > 0)
            HideSearchNotificationLabel();

        if (_currentSelectedTab == ContactsPanel)
            OnContactsCategoryClick(null, null);

        _currentSelectedTab.Show();
    }

    void HideTabs()
    {
        ContactsPanel.Hide();
        AddFriendPanel.Hide();
        PendingInvitationsPanel.Hide();
    }


    public override void Hide()
    {
        base.Hide();
        if (panelBackground != null)
            panelBackground.Hide();
    }

    public void OnFacebookInviteClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        PersistentSingleton<SocialManager>.instance.FacebookInviteFriends();
    }
}
