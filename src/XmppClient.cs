/*
 * Keeps a friends list, friend requests, presence status and chat messages in sync with an XMPP
 * server, and passes chosen friends on to matchmaking. A background thread opens the connection.
 * The XMPP library's handlers only turn incoming stanzas into XmppEvent items on a locked queue.
 * The Worker coroutine empties that queue every half second on the main thread, updates Contacts,
 * invitations and statuses, and raises the public events. Contacts are keyed by the numeric user
 * ID in the JID user part, and their names are looked up through a user service and kept in a
 * persisted cache. Worker also reconnects after any close or error, waiting longer after each
 * consecutive failure, and friend and request counts are capped, with the extra entries held in
 * overflow dictionaries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading;
using System.Xml.Linq;
using Assets._Client;
using Assets._Network;
using Others.Extension;
using _GUI._Daikon.Menu.Play;
using Matrix;
using Matrix.License;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Register;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Sasl;
using System.Security.Cryptography;
using System.Text;
using Assets._Others.Tools;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using Pathfinding.Serialization.JsonFx;
using _Debug = Assets._Debug;
using IqType = Matrix.Xmpp.IqType;

/// <summary>
/// Persistent singleton. The static error handler reaches the live object through
/// PersistentSingleton&lt;XmppClient&gt;.instance, so only one connection owner is expected.
/// </summary>
public class XmppClient : PersistentSingleton<XmppClient>, IMessageClient
{
    //CONST
    private const string salt = "SALT_PLACEHOLDER";

    #region Public property

    /// <summary>
    /// Only the connected state counts. While a connection is being opened the status is
    /// connecting, so Invite, AcceptInvitation and SetStatus treat the client as offline until
    /// OnLogin fires.
    /// </summary>
    public bool IsConnected
    {
        get { return ConnectionStatus == XmppConnectionStatus.connected; }
    }

    #endregion

	/// <summary>
	/// Created in Initialize, so it is null until the player is logged in and Initialize has run.
	/// </summary>
	public Assets._Network.MatchmakingWithFriends matchmakingWithFriends;

    /// <summary>
    /// XMPP domain used by ConnectionWorker. It is overwritten at every connect attempt whenever
    /// InjectedServerAdress is non-empty.
    /// </summary>
    public static string server = "xmpp.twba.example";
    public static string InjectedServerAdress = string.Empty;

    #region Events
    /// <summary>
    /// Raised only when the friend cap changes between reached and not reached, never on every
    /// check; see CheckTooManyContacts.
    /// </summary>
    public event Action<bool> OnContactsLimitReached;
    /// <summary>
    /// Same transition-only behaviour as OnContactsLimitReached, driven by CheckTooManyInvites.
    /// </summary>
    public event Action<bool> OnInvitesLimitReached;
    public event Action<XmppContact> OnAddContact;
    public event Action<XmppContact> OnRemoveContact;
    public event Action<XmppContact> OnLastActivityChange;
    /// <summary>
    /// Arguments are the sender's JID user part and the message body, for messages that carry no
    /// delay stamp.
    /// </summary>
    public event Action<string, string> OnMessageReceived;
    /// <summary>
    /// Used instead of OnMessageReceived when the stanza carries a delay element; the DateTime is
    /// that delay stamp.
    /// </summary>
    public event Action<string, string, DateTime> OnOfflineMessageReceived;
    public event Action<XmppContact> OnXmppBecomeFriendInvitationReceived;
    public event Action<XmppContact> OnXmppBecomeFriendInvitationRemove;
    public event Action<XmppContact> OnXmppStatusReceived;
    public event Action OnMatchMakingInitialized;
    public event Action<IEnumerable<MatchmakingFriend>> OnInitializeGameWithFriends;
    public event Action OnAllContactsDownloaded;
    /// <summary>
    /// Also raised at the start of every roster download and by Clear, so listeners should rebuild
    /// their lists from scratch.
    /// </summary>
    public event Action OnReconnect;
    public event Action OnDisconnect;
    /// <summary>
    /// Raised directly by InsertUserProfileDtos rather than through CallEvent.
    /// </summary>
    public event Action<List<XmppContact>> OnUserProfilesSetup;
    #endregion


    #region Public methods

    /// <summary>
    /// Does nothing unless at least one friend was added with AddFriendInvitationToGame. Otherwise
    /// it sends the invites and then reports the current party without the local user.
    /// </summary>
    public void InitializeGameWithFriends(string mapName, MatchmakingMode modeTag, 
        QuickgameData.RoomTag roomTag)
    {
        if (_friendsInvitedToGame.Count > 0)
        {
			matchmakingWithFriends.Invite(_friendsInvitedToGame,  mapName,  modeTag, roomTag);
            CallEvent<IEnumerable<MatchmakingFriend>>(OnInitializeGameWithFriends, CurrentRecievedPartyMembers());
        }
    }

	public bool CancelGameWithFriends()
	{
		// Returns whatever the matchmaking object reports; this class keeps no state of its own
		// here.
		return matchmakingWithFriends.CancelInvitation ();
	}
		
    public bool HasUserInContacts(string heroName)
    {
        // Exact, case-sensitive name comparison, unlike the case-insensitive self check in Invite.
        return Contacts.Values.Any(s => s.Name == heroName); ;
    }

    public IEnumerable<MatchmakingFriend> CurrentRecievedPartyMembers()
    {
        // Drops the local user by name and copies the result to a list, so the caller gets a
        // snapshot that later invite changes do not alter.
        var receivedState = matchmakingWithFriends.CurrentInvites.Where(s => s.Name != userName).ToList();
        return receivedState;
    }

    public bool IsUserInvitedToFriends(string username)
    {
        // Searches outgoing pending requests by exact name, not accepted friends.
        return ContactsInvited.Values.Any(s => s.Name == username); ;
    }

    public XmppContact GetFriendFromList(string username)
    {
        // Returns null when no accepted contact has that exact name.
        return Contacts.Values.FirstOrDefault(s => s.Name == username);
    }

    public void SendMessage(string receiver, string message)
    {
        // Sent immediately on the library client. It assumes a connection object exists, because
        // there is no IsConnected check here.
        Matrix.Xmpp.Client.Message xmppMessage = new Matrix.Xmpp.Client.Message(XmppContact.GetJID(receiver), MessageType.NONE, message);
        xmppClient.Send(xmppMessage);
    }
    #endregion

    #region Public properties

    public string UserName
    {
        get { return userName; }
    }

    public string UserID
    {
        get { return userID; }
    }

    /// <summary>
    /// Accepted friends keyed by user ID. It is filled only through AddContact, capped by
    /// MaxNumberOfContacts, and emptied at each roster start.
    /// </summary>
    public Dictionary<int, XmppContact> Contacts = new Dictionary<int, XmppContact>();
    /// <summary>
    /// Friends that arrived while Contacts was full. AddContactFromOverflow moves one in each time
    /// room frees up.
    /// </summary>
    private Dictionary<int, XmppContact> OverflowContacts = new Dictionary<int, XmppContact>();
    /// <summary>
    /// Outgoing requests still waiting for the other side, filled from roster items with no
    /// subscription and a pending ask. Its size is what the invite cap is measured against.
    /// </summary>
    public Dictionary<int, XmppContact> ContactsInvited = new Dictionary<int, XmppContact>();
    /// <summary>
    /// User ID to username cache, loaded from prefs at Initialize. It is accessed under its own
    /// lock in TranslateContact and DBCallback.
    /// </summary>
    private Dictionary<int, string> translatedNames = new Dictionary<int, string>();
    /// <summary>
    /// Set to false when DBCallback learns a new name, which tells SaveTranslatedCache that the
    /// stored copy is stale.
    /// </summary>
    private volatile bool translatedNamesSaved = true;
    /// <summary>
    /// Incoming friend requests shown to the user, keyed by requester ID.
    /// </summary>
    private Dictionary<int, XmppContact> invitations = new Dictionary<int, XmppContact>();
    /// <summary>
    /// Incoming requests received while the invite cap was reached. AddInvitationFromOverflow
    /// promotes them one at a time.
    /// </summary>
    private Dictionary<int, XmppContact> OverflowInvitations = new Dictionary<int, XmppContact>();

    public Dictionary<int, XmppContact> Invitations
    {
        get { return invitations; }
    }

    /// <summary>
    /// True as soon as any friend is picked for the next game, whether or not invites have been
    /// sent.
    /// </summary>
    public bool HasFriendsInPartyLocal
    {
        get { return _friendsInvitedToGame.Count > 0; }
    }

	public List<XmppContact> FriendsInvitedToGame
    {
        get { return _friendsInvitedToGame; }
    }

    #endregion

    /// <summary>
    /// Result of Invite. None also covers the case where the request was only dispatched and its
    /// outcome arrives later in GetUserIDCallback_Invite.
    /// </summary>
    public enum ErrorCode
    {
        None,
        NotConnected,
        UserIsNull,
        CantSelfInvite,
        TooManyContacts
    }

    #region Private methods

    /// <summary>
    /// Checks run in a fixed order: connection, null name, friend cap, then self-invite. The first
    /// failing check decides the code. For example, a null name while disconnected returns
    /// NotConnected.
    /// </summary>
    public ErrorCode Invite(string user)
    {
        if (!IsConnected)
        {
            return ErrorCode.NotConnected;
        }
        if (user == null)
        {
            return ErrorCode.UserIsNull;
        }
        if (HasMaximumNumberOfFriends())
        {
            return ErrorCode.TooManyContacts;
        }
        // Case-insensitive, so typing one's own name in different letter case is still refused.
        if (user.Equals(userName, StringComparison.OrdinalIgnoreCase))
        {
            return ErrorCode.CantSelfInvite;
        }
        // If that person already sent us a request, accepting it is enough and no lookup is made.
        XmppContact contact = Invitations.Values.FirstOrDefault(s => s.Name == user);
        if (contact != null)
        {
            AcceptInvitation(contact);
            return ErrorCode.None;
        }
        //Get user ID and subscribe
        PersistentSingleton<ServiceManager>.instance.Optimal(() => PersistentSingleton<ServiceManager>.instance.UserService.GetUserIdByLogin(user.ToLowerMemOpti()), GetUserIDCallback_Invite);
        return ErrorCode.None;
    }

    /// <summary>
    /// Returns whether the friend cap is reached and, using the cached flag, raises
    /// OnContactsLimitReached only on a change. For example, going from 49 to 50 friends with a cap
    /// of 50 fires true once, and further checks at 50 stay silent.
    /// </summary>
    private bool CheckTooManyContacts()
    {
        if (HasMaximumNumberOfFriends())
        {
            if (OnContactsLimitReached != null && !cachedMaxContactsReachedStatus)
            {
                CallEvent(OnContactsLimitReached, true);
            }
            cachedMaxContactsReachedStatus = true;
            return true;
        }
        if (OnContactsLimitReached != null && cachedMaxContactsReachedStatus)
        {
            CallEvent(OnContactsLimitReached, false);
        }
        cachedMaxContactsReachedStatus = false;
        return false;
    }

    /// <summary>
    /// Same edge-triggered pattern as CheckTooManyContacts, measured on ContactsInvited against
    /// MaxNumberOfInvitations.
    /// </summary>
    private bool CheckTooManyInvites()
    {
        if (HasMaximumNumberOfInvites())
        {
            if (OnInvitesLimitReached != null && !cachedMaxInvitesReachedStatus)
            {
                CallEvent(OnInvitesLimitReached, true);
            }
            cachedMaxInvitesReachedStatus = true;
            return true;
        }
        if (OnInvitesLimitReached != null && cachedMaxInvitesReachedStatus)
        {
            CallEvent(OnInvitesLimitReached, false);
        }
        cachedMaxInvitesReachedStatus = false;
        return false;
    }

    /// <summary>
    /// A null result means the lookup task failed, and -1 means no such user. Both are logged and
    /// nothing is sent.
    /// </summary>
    void GetUserIDCallback_Invite(object o, AsyncTask task)
    {
        if (o == null)
        {
            Debug.LogError("[XMPP]Failed to invite " + task.TaskErrorCode);
            return;
        }
        int userID = (int)o;
        if (userID == -1)
        {
            Debug.LogError("[XMPP]User don't exists");
            return;
        }
        XmppContact contact;
        // Checked again here because a request from the same user may have arrived while the
        // lookup was running.
        if (Invitations.TryGetValue(userID, out contact))
        {
            AcceptInvitation(contact);
            return;
        }
        // Sending a subscription request puts the user on our roster with a pending ask; the
        // roster push then reaches Worker as an invite event.
        Jid jidServer = XmppContact.GetJID(userID);
        presenceManager.Subscribe(jidServer);
    }

    /// <summary>
    /// Denies on the server, then removes the local request and promotes an overflow request if
    /// there is one.
    /// </summary>
    public void RejectInvitation(XmppContact contact)
    {
        if (!IsConnected)
        {
            return;
        }
        presenceManager.DenySubscriptionRequest(contact.JID);
        AddInvitationFromOverflow(contact);
    }

    /// <summary>
    /// Removes the friend locally and raises OnRemoveContact before telling the server. If the
    /// server later echoes the removal, Worker's remove case finds no entry and raises no second
    /// event.
    /// </summary>
    public void DeleteFriend(XmppContact contact)
    {
        if (!IsConnected)
        {
            Debug.LogError("not connected");
            return;
        }
        if (contact != null)
        {
            Contacts.Remove(contact.ID);
            CallEvent(OnRemoveContact, contact);
            rosterManager.Remove(contact.JID);

            // Deleting frees one slot, so the first friend waiting in overflow, if any, is added
            // now.
            AddContactFromOverflow(contact);
        }
        else
        {
            Debug.LogError("you can't remove friend that you don't have in friends.");
        }
    }

    /// <summary>
    /// Silently does nothing while disconnected or at the friend cap, so the request stays in
    /// Invitations.
    /// </summary>
    public void AcceptInvitation(XmppContact contact)
    {
        if (!IsConnected)
        {
            return;
        }
        if (HasMaximumNumberOfFriends())
        {
            return;
        }
        // Approving only changes the subscription; the friend enters Contacts later, when the
        // resulting roster item is processed by Worker.
        presenceManager.ApproveSubscriptionRequest(contact.JID);
        invitations.Remove(contact.ID);
        CallEvent(OnXmppBecomeFriendInvitationRemove, contact);

        // Re-evaluates the invite cap so a pending limit-reached state can be cleared.
        CheckTooManyInvites();
    }

    #endregion
    /// <summary>
    ///  xmpp library license
    /// </summary>
    public string license = "LICENSE_PLACEHOLDER";

    #region Member variables

    /// <summary>
    /// Replaced on every ConnectionWorker run together with presenceManager and rosterManager, so
    /// handlers are attached to a fresh object each time.
    /// </summary>
    private Matrix.Xmpp.Client.XmppClient xmppClient;
    private PresenceManager presenceManager;
    private RosterManager rosterManager;

    private string userName;
    private string userID;
    /// <summary>
    /// Backing field for ConnectionStatus. It moves to connecting in Connect, to connected on
    /// login, and to notConnected on close, error or Close().
    /// </summary>
    private XmppConnectionStatus connectionStatus;
    /// <summary>
    /// Lambdas are stored so Close can remove the exact delegate instances that were added.
    /// </summary>
    private EventHandler<PresenceEventArgs> presenceUnavailableDelegate;
    private EventHandler<PresenceEventArgs> presenceDelagate;
    private Thread connectThread;
    private IEnumerator workerCoroutine;

    /// <summary>
    /// Hand-off point between library callbacks and the main-thread Worker. Always access it
    /// through AddToQueue and GetFromQueue, which lock it.
    /// </summary>
    private Queue<XmppEvent> xmppEvents = new Queue<XmppEvent>();
    /// <summary>
    /// Presence received for IDs that are not yet in Contacts. The onRosterItem case applies it
    /// when the friend arrives.
    /// </summary>
    private Dictionary<int, XmppContact> statusCache = new Dictionary<int, XmppContact>();
    /// <summary>
    /// JID user parts we subscribe to but who do not yet see us. Subscription requests from these
    /// users are approved automatically in presenceManager_OnSubscribe.
    /// </summary>
    private Dictionary<string, XmppContact> AutoAcceptList = new Dictionary<string, XmppContact>();
	/// <summary>
	/// Friends picked for the next game, consumed by InitializeGameWithFriends and emptied when the
	/// lobby is cancelled.
	/// </summary>
	private List<XmppContact> _friendsInvitedToGame = new List<XmppContact>();

    #endregion

    #region MonoBehaviour Methods
 
    /// <summary>
    /// Connection needs the player's ID and name, so setup waits for OnPlayerNameSet when the
    /// player is not logged in yet.
    /// </summary>
    private void Start()
    {
		if (PlayerAccount.IsLoggedIn)
        {
            Initialize();
        }
        else
        {
            PlayerAccount.OnPlayerNameSet += OnPlayerNameSet;
        }
    }

    /// <summary>
    /// Unsubscribes after the first call, so later name changes do not start a second
    /// initialization.
    /// </summary>
    private void OnPlayerNameSet(string username)
    {
        Initialize();
        PlayerAccount.OnPlayerNameSet -= OnPlayerNameSet;
    }
    #endregion

    private void PlayerGameStatusChange(GameStateType type)
    {
		// Relies on the enum order of GameStateType: every state from ConnectingRoom through
		// AfterGame counts as playing. States outside that range other than MainMenu leave the
		// status unchanged.
		if(type>=GameStateType.ConnectingRoom && type<=GameStateType.AfterGame)
		{
			SetStatus(XmppStatus.Playing);
		}else if(type == GameStateType.MainMenu)
		{
			SetStatus(XmppStatus.Online);
		}
    }

    /// <summary>
    /// Reads the user ID and name before Connect, because ConnectionWorker builds the username and
    /// password from them on its own thread.
    /// </summary>
    void Initialize()
    {
        userID = ServiceManager.User.UserId.ToString();
		userName = PlayerAccount.PlayerName;
        // A fresh session must download the roster again; ConnectionWorker enables AutoRoster only
        // while this is false.
        ConnectedOnce = false;
        Connect();
		matchmakingWithFriends = Assets._Network.MatchmakingWithFriends.Create(this);
		matchmakingWithFriends.onLobbyCancel += OnMatchMakingLobbyCancel;
		// Removing before adding keeps a single subscription when Initialize runs again after
		// Clear.
		PersistentSingleton<GameStateManager>.instance.onStateChanged -= PlayerGameStatusChange;
		PersistentSingleton<GameStateManager>.instance.onStateChanged += PlayerGameStatusChange;


        CallEvent(OnMatchMakingInitialized);

        // Loads cached names before any roster items arrive, so known friends skip the service
        // lookup.
        LoadTranslateCache();
        // Starts the ten-second quiet window that Worker uses to decide that the contact list is
        // complete.
        lastContactReceived = Time.time;
        workerCoroutine = Worker();
        StartCoroutine(workerCoroutine);
    }

	private void OnMatchMakingLobbyCancel(string byPlayer)
	{
		_friendsInvitedToGame.Clear();
	}

	private void ChangeStatusToInGame()
	{
		SetStatus(XmppStatus.Playing);
	}
	
	/// <summary>
	/// Signature takes a team and a float, but both arguments are ignored.
	/// </summary>
	private void ChangeStatusToOnline(Team team, float f)
	{
		SetStatus(XmppStatus.Online);
	}
	private void ChangeStatusToOnline()
	{
		SetStatus(XmppStatus.Online);
	}

    #region GameWorker

    /// <summary>
    /// Main-thread loop that runs every half second. It handles reconnection, empties the event
    /// queue, and detects the end of the contact download.
    /// </summary>
    private IEnumerator Worker()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            // Close first detaches the old client's handlers, then Connect sets the status to
            // connecting, so the following ticks do not start a second connection while this one
            // is in progress.
            if (ConnectionStatus == XmppConnectionStatus.notConnected)
            {
                Close();
                // The disconnection is only remembered when someone listens, so OnReconnect is
                // raised later only if OnDisconnect was raised.
                if (OnDisconnect != null)
                {
                    _noticedDisconnection = true;
                    CallEvent(OnDisconnect);
                }
                // In offline mode the coroutine ends for good, and nothing reconnects until
                // Initialize or Clear starts a new Worker.
                if (NetworkManager.isOfflineMode)
                {
                    yield break;
                }
                Connect();
                continue;
            }
            if (ConnectionStatus == XmppConnectionStatus.connected && _noticedDisconnection)
            {
                if (OnReconnect != null)
                {
                    _noticedDisconnection = false;
                    CallEvent(OnReconnect);
                }
            }
            try
            {
                XmppEvent jEvent;
                // Drains everything queued since the last tick. An exception aborts the drain,
                // loses only the event being handled, and leaves the rest for the next tick.
                while (GetFromQueue(out jEvent))
                {
                    switch (jEvent.type)
                    {
                        case XmppEventType.message:
                            XmppMessage msg = jEvent.data as XmppMessage;
                            // A delay stamp marks a message stored by the server while the user
                            // was away.
                            if (msg.Stamp != null)
                            {
                                CallEvent(OnOfflineMessageReceived, msg.From, msg.Message, msg.Stamp.Value);
                            }
                            else
                            {
                                CallEvent(OnMessageReceived, msg.From, msg.Message);
                            }
                            break;
                        case XmppEventType.onSubscribe:
                            XmppContact contactData = jEvent.data as XmppContact;
                            AddInvitation(contactData);
                            break;
                        case XmppEventType.presence:
                        case XmppEventType.presenceUnavailable:
                        case XmppEventType.presenceAvailable:
                            contactData = jEvent.data as XmppContact;
                            XmppContact contact;
                            // For a known friend, a plain presence that maps to Offline is
                            // ignored. For example, an away show maps to Offline and is skipped
                            // here, while a real unavailable presence still marks the friend
                            // offline.
                            if (Contacts.TryGetValue(contactData.ID, out contact))
                            {
                                if (contactData.Status == (XmppStatus.Offline) && jEvent.type == XmppEventType.presence)
                                {
                                    continue;
                                }
                                // The status event fires only when the value actually changes.
                                bool fireEvent = contact.Status != contactData.Status;
                                contact.Status = contactData.Status;
                                if (fireEvent)
                                {
                                    CallEvent(OnXmppStatusReceived, contact);
                                }
                            }
                            else if (statusCache.TryGetValue(contactData.ID, out contact))
                            {
                                // Presence for someone who is not a contact yet is stored or
                                // overwritten in statusCache, to be applied when their roster item
                                // is processed.
                                contact.Status = contactData.Status;
                            }
                            else
                            {
                                statusCache.Add(contactData.ID, contactData);
                            }

                            break;
                        case XmppEventType.lastActivity:
                            contactData = jEvent.data as XmppContact;
                            // Last-activity replies for non-contacts are dropped.
                            if (Contacts.TryGetValue(contactData.ID, out contact))
                            {
                                contact.LastActivity = contactData.LastActivity;
                                CallEvent(OnLastActivityChange, contactData);
                            }

                            break;
                        case XmppEventType.onRosterItem:
                            contactData = jEvent.data as XmppContact;
                            // Takes over any presence that arrived before the roster item, then
                            // drops it from the cache.
                            if (statusCache.TryGetValue(contactData.ID, out contact))
                            {
                                contactData.Status = contact.Status;
                                statusCache.Remove(contact.ID);
                            }
                            // Roster pushes can repeat a friend who is already known, so only new
                            // IDs are added. Each one restarts the ten-second completion window.
                            if (!Contacts.ContainsKey(contactData.ID))
                            {
                                lastContactReceived = Time.time;
                                AddContact(contactData);
                            }
                            // A request from someone who is now a friend is removed from
                            // Invitations.
                            AddInvitationFromOverflow(contactData);
                            break;
                        case XmppEventType.rosterStart:
                            // The server is resending the whole roster, so the list is rebuilt
                            // from empty and the completion signal is armed again.
                            allContactsEventFired = false;
                            lastContactReceived = Time.time;
                            Contacts.Clear();
                            if (OnReconnect != null)
                            {
                                CallEvent(OnReconnect);
                            }
                            break;
                        case XmppEventType.invite:
                            contactData = jEvent.data as XmppContact;
                            // The indexer overwrites, so repeated roster pushes for the same
                            // pending request do not throw.
                            ContactsInvited[contactData.ID] = contactData;
                            break;
                        case XmppEventType.remove:
                            contactData = jEvent.data as XmppContact;
                            // Removal can hit a friend, a pending outgoing request, or both. A
                            // freed friend slot pulls one contact in from overflow.
                            if (Contacts.TryGetValue(contactData.ID, out contact))
                            {
                                Contacts.Remove(contactData.ID);
                                CallEvent(OnRemoveContact, contact);
                                AddContactFromOverflow(contactData);
                            }
                            if (ContactsInvited.TryGetValue(contactData.ID, out contact))
                            {
                                ContactsInvited.Remove(contactData.ID);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Logged and swallowed so one bad event cannot stop the coroutine loop.
                Debug.LogException(e);
            }
            // The contact list is treated as complete after more than ten seconds without a new
            // roster item. For example, if the last friend arrived at 20.0 s, this fires on the
            // first tick after 30.0 s, only once per download because the flag blocks it
            // afterwards.
            if (!AllContactsDownloaded && Time.time - lastContactReceived > 10)
            {
                allContactsEventFired = true;
                SaveTranslatedCache();
                CallEvent(OnAllContactsDownloaded);
            }
        }
    }

    /// <summary>
    /// At the cap, the request is parked in overflow without telling listeners; otherwise it is
    /// stored, or replaced by ID, and announced.
    /// </summary>
    private void AddInvitation(XmppContact contactData)
    {
        if (CheckTooManyInvites())
        {
            OverflowInvitations[contactData.ID] = contactData;
        }
        else
        {
            invitations[contactData.ID] = contactData;
            CallEvent(OnXmppBecomeFriendInvitationReceived, contactData);
        }
    }

    /// <summary>
    /// Acts only if the contact is a visible request. It removes that request and promotes one
    /// overflow request in its place; when the overflow is empty, it re-checks the cap so a
    /// limit-reached state can clear.
    /// </summary>
    private void AddInvitationFromOverflow(XmppContact contactData)
    {
        if (invitations.ContainsKey(contactData.ID))
        {
            // Resets the completion window, so changes to requests during the roster download also
            // delay the OnAllContactsDownloaded signal.
            lastContactReceived = Time.time;
            invitations.Remove(contactData.ID);
            CallEvent(OnXmppBecomeFriendInvitationRemove, contactData);
            if (OverflowInvitations.Count > 0)
            {
                var contactData1 = OverflowInvitations.First();
                invitations.Add(contactData1.Key, contactData1.Value);
                OverflowInvitations.Remove(contactData1.Key);
                CallEvent(OnXmppBecomeFriendInvitationReceived, contactData1.Value);
            }
            else
            {
                CheckTooManyInvites();
            }
        }
    }

    /// <summary>
    /// Called after a friend is removed; it adds one overflow friend if the cap now allows it. With
    /// no overflow it just re-checks the cap.
    /// </summary>
    private void AddContactFromOverflow(XmppContact contactData)
    {
        if (!HasMaximumNumberOfFriends())
        {
            if (OverflowContacts.Count > 0)
            {
                var contactData1 = OverflowContacts.First();
                OverflowContacts.Remove(contactData1.Key);
                AddContact(contactData1.Value);
            }
            else
            {
                CheckTooManyContacts();
            }
        }
    }

    /// <summary>
    /// Entry point for every new friend. At the cap the friend is parked in OverflowContacts
    /// instead. Dictionary.Add throws if the ID is already present in the target dictionary.
    /// </summary>
    private void AddContact(XmppContact contactData)
    {
        if (CheckTooManyContacts())
        {
            OverflowContacts.Add(contactData.ID, contactData);
            return;
        }
        Contacts.Add(contactData.ID, contactData);
        CallEvent(OnAddContact, contactData);
        // Offline friends get a last-activity query so the UI can show when they were last seen.
        if (contactData.Status == XmppStatus.Offline)
        {
            GetLastActivity(contactData.JID);
        }
        // A pending outgoing request that became a friendship no longer counts toward the invite
        // cap.
        ContactsInvited.Remove(contactData.ID);
        CheckTooManyContacts();
        CheckTooManyInvites();
    }

    /// <summary>
    /// Measured on ContactsInvited, the outgoing pending requests, not on incoming Invitations. For
    /// example, a cap of 10 with 10 pending requests returns true.
    /// </summary>
    public bool HasMaximumNumberOfInvites()
    {
        return MaxNumberOfInvitations <= ContactsInvited.Count;
    }

    /// <summary>
    /// True once Contacts holds at least the cap, for example 50 friends with a cap of 50.
    /// </summary>
    public bool HasMaximumNumberOfFriends()
    {
        return MaxNumberOfContacts <= Contacts.Count;
    }

    /// <summary>
    /// The status becomes connecting before the thread starts, so Worker does not treat the gap as
    /// a disconnection. The register flag makes the new session try to create the account.
    /// </summary>
    private void Connect(bool register = false)
    {
        ConnectionStatus = XmppConnectionStatus.connecting;
        // Runs on its own thread because ConnectionWorker may sleep for up to 30 seconds before
        // opening.
        connectThread = new Thread(() => { ConnectionWorker(register); });
        connectThread.Start();
    }

    /// <summary>
    /// Builds a new library client for each attempt, attaches every handler, waits for the backoff
    /// delay, then opens the connection.
    /// </summary>
    private void ConnectionWorker(bool register)
    {
        if (!isLicensed)
        {
            string tempLicense = license;
            LicenseManager.SetLicense(tempLicense);
            isLicensed = true;
        }

        // The injected address replaces the static server field itself, so it stays in effect for
        // later attempts.
        if (!InjectedServerAdress.IsEmptyOrNull())
        {
            server = InjectedServerAdress;
        }
        xmppClient = new Matrix.Xmpp.Client.XmppClient();
        xmppClient.SetUsername(userID);
        xmppClient.SetResource(Application.platform.ToString());
        xmppClient.SetXmppDomain(server);
        // The password is the Base64 of the SHA-1 of the UTF-8 bytes of the user ID plus the salt.
        // The 20-byte hash always encodes to 28 characters, so the same user ID always gets the
        // same password.
        using (SHA1Managed sha1Provider = new SHA1Managed())
        {
            byte[] hash = sha1Provider.ComputeHash(Encoding.UTF8.GetBytes(userID + salt));
            xmppClient.Password = Convert.ToBase64String(hash);
        }
        xmppClient.Status = "TWBA Client";
        // A status chosen while disconnected is applied here as the initial presence show of the
        // new session.
        xmppClient.Show = TranslateToXmmpStatus(_currentStatus);
        xmppClient.Compression = false;
        xmppClient.StartTls = false;
        xmppClient.AutoReplyToPing = true;
        // The roster is only requested automatically until the first successful login of this
        // session.
        xmppClient.AutoRoster = !ConnectedOnce;
        // Registration handlers are attached only on the retry after an auth error. They supply
        // the same username and password as the login.
        if (register)
        {
            xmppClient.RegisterNewAccount = true;
            xmppClient.OnRegisterInformation += xmppClient_OnRegisterInformation;
            xmppClient.OnRegisterError += xmppClient_OnRegisterError;
            xmppClient.OnRegister += xmppClient_OnRegister;
        }
        xmppClient.OnAuthError += xmppClient_OnAuthError;
        xmppClient.OnBindError += XmppClientOnOnBindError;
        xmppClient.OnError += XmppClientOnOnError;
        xmppClient.OnMessage += xmppClient_OnMessage;
        xmppClient.OnIq += XmppClientOnOnIq;
        // The presence and roster managers wrap the new client, so they are recreated together
        // with it.
        presenceManager = new PresenceManager(xmppClient);
        presenceManager.OnSubscribe += presenceManager_OnSubscribe;
        rosterManager = new RosterManager(xmppClient);
        rosterManager.OnRosterExchange += rosterManager_OnRosterExchange;
        // Unavailable presences are tagged as such, so Worker applies them even to friends whose
        // plain Offline presence it would skip.
        presenceUnavailableDelegate = (e, p) => presenceManager_OnPresence(e, p, XmppEventType.presenceUnavailable);
        presenceManager.OnUnavailablePresence += presenceUnavailableDelegate;
     
        xmppClient.OnRosterStart += xmppClient_OnRosterStart;
        xmppClient.OnRosterStart += xmppClient_OnRosterEnd;
        xmppClient.OnRosterItem += xmppClient_OnRosterItem;
        presenceDelagate = (e, p) => presenceManager_OnPresence(e, p, XmppEventType.presence);
        xmppClient.OnPresence += presenceDelagate;
        xmppClient.OnClose += XmppClientOnOnClose;
        xmppClient.OnLogin += XmppClientOnOnLogin;
        presenceDelagate = (e, p) => presenceManager_OnPresence(e, p, XmppEventType.presence);

        // Linear backoff capped at 30 seconds. For example, 3 failures wait 3 s and 45 failures
        // wait 30 s; the first attempt, with 0 failures, opens at once.
        Thread.Sleep(Mathf.Min(connectionFails, 30) * 1000);
        xmppClient.Open();
    }

    XmppConnectionStatus ConnectionStatus
    {
        get { return connectionStatus; }
        set
        {
            connectionStatus = value;
        }
    }

    /// <summary>
    /// A successful login resets the backoff and marks the session as having connected, which turns
    /// off AutoRoster on later reconnects.
    /// </summary>
    private void XmppClientOnOnLogin(object sender, Matrix.EventArgs eventArgs)
    {
        connectionFails = 0;
        ConnectedOnce = true;
        ConnectionStatus = XmppConnectionStatus.connected;
    }

    /// <summary>
    /// Runs on the library side; Worker notices the new state on its next tick and starts
    /// reconnecting.
    /// </summary>
    private void XmppClientOnOnClose(object sender, Matrix.EventArgs eventArgs)
    {
        ConnectionStatus = XmppConnectionStatus.notConnected;
    }

    void rosterManager_OnRosterExchange(object sender, Matrix.Xmpp.RosterItemExchange.RosterExchangeEventArgs e)
    {
        Debug.LogError("Exchange " + e.Exchange);
    }

    /// <summary>
    /// Called for both general and unavailable presence; eventType records which one, because
    /// Worker treats them differently.
    /// </summary>
    private void presenceManager_OnPresence(object sender, PresenceEventArgs e, XmppEventType eventType)
    {
        // Presences with no show are dropped unless they are unavailable, so a plain available
        // presence produces no status event.
        if (e.Presence.Show != Matrix.Xmpp.Show.NONE || eventType == XmppEventType.presenceUnavailable)
        {
            XmppContact contact = new XmppContact(e.Presence.From.User);
            XmppEvent jEvent = new XmppEvent(eventType);
            jEvent.data = contact;
            contact.Status = TranslateShowToXmppStatus(e.Presence.Show);
            AddToQueue(jEvent);
        }
    }

    /// <summary>
    /// Any result IQ whose query carries an integer seconds attribute is read as a last-activity
    /// reply, including replies to GetLastActivity.
    /// </summary>
    private void XmppClientOnOnIq(object sender, IqEventArgs iqEventArgs)
    {
        Iq iq = iqEventArgs.Iq;
        if (iq.Type == IqType.result && iq.Query != null)
        {
            int seconds;
            if (iq.Query.HasAttribute("seconds") && int.TryParse(iq.Query.GetAttribute("seconds"), out seconds))
            {
                XmppContact contact = new XmppContact(iq.From.User);
                XmppEvent jEvent = new XmppEvent(XmppEventType.lastActivity, contact);
                // Turns the idle time into an absolute UTC time. For example, seconds=90 received
                // at 12:00:00 UTC gives 11:58:30.
                contact.LastActivity = DateTime.UtcNow.AddSeconds(-seconds);
                AddToQueue(jEvent);
            }
        }
    }

    private void xmppClient_OnMessage(object sender, MessageEventArgs e)
    {
        string user = e.Message.From.User;
        string message = e.Message.Body;
        XmppMessage xMessage = new XmppMessage(user, message);
        // The stamp is stored before the sender check, and Worker later uses it to choose the
        // offline-message event.
        if (e.Message.Delay != null)
        {
            xMessage.Stamp = e.Message.Delay.Stamp;
        }
        // Messages with no user part in the sender JID are not queued.
        if (string.IsNullOrEmpty(user))
        {
            return;
        }
        XmppEvent jEvent = new XmppEvent(XmppEventType.message, xMessage);
        AddToQueue(jEvent);
    }

    /// <summary>
    /// An auth failure is taken to mean that the account does not exist yet, so the client
    /// reconnects with registration enabled and the same derived password.
    /// </summary>
    private void xmppClient_OnAuthError(object sender, SaslEventArgs e)
    {
        Debug.LogWarning("auth error, trying create user...");
        Close();
        Connect(true);
    }

    /// <summary>
    /// Asks the server for the contact's idle time. The reply is turned into a lastActivity event
    /// by XmppClientOnOnIq.
    /// </summary>
    private void GetLastActivity(string jid)
    {
        LastIq lastIq = new LastIq();
        lastIq.Type = IqType.get;
        lastIq.To = jid;
        xmppClient.IqFilter.SendIq(lastIq, LastResponse);
    }

    private void LastResponse(object sender, IqEventArgs e)
    {
    }

    /// <summary>
    /// Translate to our status
    /// </summary>
    /// <param name="status"></param>
    /// <returns></returns>
    private XmppStatus TranslateShowToXmppStatus(Matrix.Xmpp.Show status)
    {
        // chat maps to Online and dnd maps to Playing; every other show value, including away and
        // NONE, maps to Offline.
        switch (status)
        {
            case Matrix.Xmpp.Show.chat:
                return XmppStatus.Online;
            case Matrix.Xmpp.Show.dnd:
                return XmppStatus.Playing;
        }
        return XmppStatus.Offline;
    }

    /// <summary>
    /// Translate to xmpp status
    /// </summary>
    /// <param name="status"></param>
    /// <returns></returns>
    private Matrix.Xmpp.Show TranslateToXmmpStatus(XmppStatus status)
    {
        // Inverse of TranslateShowToXmppStatus. Offline and any other status send no show, which
        // the receiving side filters out unless the presence is unavailable.
        switch (status)
        {
            case XmppStatus.Online:
                return Matrix.Xmpp.Show.chat;
            case XmppStatus.Playing:
                return Matrix.Xmpp.Show.dnd;
        }
        return Matrix.Xmpp.Show.NONE;
    }

    /// <summary>
    /// Only queues a marker; clearing Contacts happens on the main thread in Worker.
    /// </summary>
    void xmppClient_OnRosterStart(object sender, Matrix.EventArgs e)
    {
        AddToQueue(new XmppEvent(XmppEventType.rosterStart));
    }

    void xmppClient_OnRosterEnd(object sender, Matrix.EventArgs e)
    {
        AddToQueue(new XmppEvent(XmppEventType.rosterEnd));
    }

    /// <summary>
    /// Maps each roster subscription state to a queued action. Several branches can match one item,
    /// for example from with no pending ask both subscribes back and is treated as a friend.
    /// </summary>
    void xmppClient_OnRosterItem(object sender, Matrix.Xmpp.Roster.RosterEventArgs e)
    {
        string user = e.RosterItem.Jid.User;
        // They can see us but we cannot see them, so we subscribe back to make the friendship
        // two-way.
        if (e.RosterItem.Subscription == Subscription.from && e.RosterItem.Ask == Ask.NONE)
        {
            presenceManager.Subscribe(e.RosterItem.Jid);
        }
        // With no subscription, a pending ask is our own outgoing request, and no ask means the
        // link is gone.
        if (e.RosterItem.Subscription == Subscription.none)
        {
            if (e.RosterItem.Ask == Ask.subscribe)
            {
                TranslateContact(new XmppContact(e.RosterItem.Jid.User), XmppEventType.invite);
            }
            else if (e.RosterItem.Ask == Ask.NONE)
            {
                XmppEvent jEvent = new XmppEvent(XmppEventType.remove, new XmppContact(e.RosterItem.Jid.User));
                AutoAcceptList.Remove(user);
                AddToQueue(jEvent);
            }
        }
        // A remove push drops the user from AutoAcceptList as well, so a later request from them
        // is shown instead of being approved.
        if (e.RosterItem.Subscription == Subscription.remove)
        {
            XmppEvent jEvent = new XmppEvent(XmppEventType.remove, new XmppContact(e.RosterItem.Jid.User));
            AutoAcceptList.Remove(user);
            AddToQueue(jEvent);
        }

        // Any two-way subscription, or a one-way one with a request pending in the other
        // direction, is treated as an accepted friend.
        if (((e.RosterItem.Subscription == Subscription.from && e.RosterItem.Ask == Ask.subscribe) ||
             ((e.RosterItem.Subscription == Subscription.to && e.RosterItem.Ask == Ask.subscribe) ||
              e.RosterItem.Subscription == Subscription.both)))
        {
            XmppContact contact = new XmppContact(e.RosterItem.Jid.User);
            XmppContact xmppContact;
            if (AutoAcceptList.TryGetValue(user, out xmppContact))
            {
                // The placeholder from AutoAcceptList gives its status to the new contact and is
                // removed.
                contact.Status = xmppContact.Status;
                AutoAcceptList.Remove(user);
            }
            TranslateContact(contact, XmppEventType.onRosterItem);
        }
        else if (e.RosterItem.Subscription == Subscription.to && e.RosterItem.Ask == Ask.NONE && !AutoAcceptList.ContainsKey(user))
        {
            // We see them but they have not subscribed back. Their later request is approved
            // automatically in presenceManager_OnSubscribe.
            AutoAcceptList.Add(user, new XmppContact(e.RosterItem.Jid.User));
        }
    }

    /// <summary>
    /// Handles an incoming subscription request. It either approves it at once or queues it, with
    /// its name resolved, as a friend request.
    /// </summary>
    private void presenceManager_OnSubscribe(object sender, PresenceEventArgs e)
    {
        string user = e.Presence.From.User;
        int result;
        // The JID user part must be the numeric user ID; other requests are logged and dropped.
        if (!int.TryParse(user, out result))
        {
            Debug.LogError("[XMPP] Can't parse ID: " + user);
            return;
        }
        // For users we already follow, the request is approved immediately and never shown.
        if (AutoAcceptList.ContainsKey(user))
        {
            presenceManager.ApproveSubscriptionRequest(e.Presence.From);
            return;
        }
        TranslateContact(new XmppContact(user), XmppEventType.onSubscribe);
    }

    /// <summary>
    /// Fills the registration form with the credentials ConnectionWorker already set, so the new
    /// account matches the next login.
    /// </summary>
    void xmppClient_OnRegisterInformation(object sender, Matrix.Xmpp.Register.RegisterEventArgs e)
    {
        e.Register.Username = xmppClient.Username;
        e.Register.Password = xmppClient.Password;
    }


    private void xmppClient_OnRegisterError(object sender, IqEventArgs e)
    {
        if (e.Iq != null && e.Iq.Error != null)
        {
            // A conflict error means the account already exists, so the login failure that led
            // here came from something other than a missing account.
            if (Utilities.Contains(e.Iq.Error.ToString(), "conflict", StringComparison.OrdinalIgnoreCase))
            {
                Debug.LogError("user exists, check password" + e.Iq.Error);
            }
            else
            {
                Debug.LogError("register error " + e.Iq.Error);
            }
        }
    }

    private void xmppClient_OnRegister(object sender, Matrix.EventArgs e)
    {
        Debug.Log("Succesfull register ");
        // Only logs the success and sets the registered flag.
        registered = true;
    }

    private static void XmppClientOnOnBindError(object sender, IqEventArgs iqEventArgs)
    {
        _Debug.DebugManager.LogError(iqEventArgs.State.ToString());
    }

    /// <summary>
    /// Static because it is attached as a plain handler. It marks the singleton disconnected, so
    /// Worker reconnects, and adds one second to the next backoff.
    /// </summary>
    private static void XmppClientOnOnError(object sender, ExceptionEventArgs exceptionEventArgs)
    {
        PersistentSingleton<XmppClient>.instance.ConnectionStatus = XmppConnectionStatus.notConnected;
        PersistentSingleton<XmppClient>.instance.connectionFails++;
    }

    /// <summary>
    /// Guards InitMatchmakingWithFriends, so its handlers are attached only once per instance.
    /// </summary>
    private bool eventsRegistered = false;

    /// <summary>
    /// Attaches the debug window's lobby and invitation handlers the first time the contacts view
    /// is drawn.
    /// </summary>
    private void InitMatchmakingWithFriends()
    {
        if (eventsRegistered)
        {
            return;
        }
        
        matchmakingWithFriends.onLobbyCancel += onCancelLobby;
        matchmakingWithFriends.onInvitationReceived += onInvitation;
        UIPlayMenu.instance.onMatchmakingEnter += onCancelLobby;

        eventsRegistered = true;
    }

    /// <summary>
    /// Both overloads return the debug window to the contacts view; the second matches the lobby
    /// cancel callback that passes a player name.
    /// </summary>
    void onCancelLobby()
    {
        currenState = State.contacts;
    }
    void onCancelLobby(string byPlayer)
    {
        currenState = State.contacts;
    }


    /// <summary>
    /// Switches the debug window to the game invitation prompt and remembers who sent the invite.
    /// </summary>
    void onInvitation(string user, QuickgameData.RoomTag roomTag)
    {
        currenState = State.gameInvitation;
        curretFriend = user;
    }

    #endregion

    #region GUI

    #region Private Methods
    /// <summary>
    /// Draws four parallel columns over one snapshot of the contacts: names, status or last
    /// activity, remove buttons, and selection toggles. Row i in each column refers to the same
    /// friend.
    /// </summary>
    void RenderFriends()
    {
        GUILayout.BeginHorizontal();

        GUILayout.BeginVertical();

        // The snapshot lets a Remove click change Contacts while the columns are still being
        // drawn.
        List<XmppContact> keys = Contacts.Values.ToList();
        foreach (XmppContact key in keys)
        {
            GUILayout.Label(key.Name);
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical();

        foreach (XmppContact key in keys)
        {
            if (key.Status == XmppStatus.Offline)
            {
                GUILayout.Label(key.LastActivityString);
            }
            else
            {
                GUILayout.Label(key.Status.ToString());
            }
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical();

        foreach (XmppContact key in keys)
        {
            if (GUILayout.Button("Remove"))
            {
                DeleteFriend(key);
            }
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical();
        int i = 0;
        foreach (XmppContact key in keys)
        {
            // The toggle for row i is stored in selected[i], which DoMyWindow sizes to the contact
            // count before calling this.
            selected[i] = GUILayout.Toggle(selected[i++], String.Empty);
        }
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
    }
    /// <summary>
    /// Immediate-mode debug window driven by currenState. Each call draws only the current view,
    /// and button clicks switch the view.
    /// </summary>
    private void DoMyWindow(int windowID)
    {
        switch (currenState)
        {
            case State.contacts:
                InitMatchmakingWithFriends();
                // The selection array follows the contact count; Array.Resize keeps the existing
                // flags and pads or trims at the end.
                if (selected == null)
                {
                    selected = new bool[Contacts.Count];
                }
                else if (Contacts.Count != selected.Length)
                {
                    Array.Resize(ref selected, Contacts.Count);
                }
                RenderFriends();
                if (GUILayout.Button("Invitations " + invitations.Count))
                {
                    currenState = State.accept;
                }
                if (GUILayout.Button("Add Friend "))
                {
                    currenState = State.invite;
                }
                if (GUILayout.Button("Close"))
                {
                    this.enabled = false;
                }
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("Set Status To Playing"))
                {
                    SetStatus(XmppStatus.Playing);
                }
                if (GUILayout.Button("Set Status To Not Playing"))
                {
                    SetStatus(XmppStatus.Online);
                }
                GUILayout.EndHorizontal();

                if (GUILayout.Button("Invite Selected"))
                {
                    List<XmppContact> invited = new List<XmppContact>();
                    int i = 0;
                    // Walks Contacts in the same enumeration order as RenderFriends' snapshot, so
                    // selected[i] lines up with the row the user ticked.
                    foreach (KeyValuePair<int, XmppContact> pair in Contacts)
                    {
                        if (selected[i])
                        {
                            invited.Add(pair.Value);
                        }
                        i++;
                    }
					// The debug window always uses this fixed map, mode and room tag.
					matchmakingWithFriends.Invite(invited, "3x3_arena_pvp_cp_10", MatchmakingMode.PVP, QuickgameData.RoomTag.PVP);
                    currenState = State.lobby;
                }
                break;
            case State.chat:

                // The chat view shows no history; it only offers a text field that sends to
                // curretFriend.
                scroll = GUILayout.BeginScrollView(scroll);

                GUILayout.Label("chat is disabled");

                GUILayout.EndScrollView();

                GUI.SetNextControlName("textarea");
                input = GUILayout.TextField(input);
                GUI.FocusControl("textarea");
                if (GUILayout.Button("Send to " + curretFriend))
                {
                    SendMessage(curretFriend, input);
                    input = string.Empty;
                }
                if (GUILayout.Button("Back"))
                {
                    currenState = State.contacts;
                    input = string.Empty;
                }
                break;
            // Sends the typed name through Invite and ignores the returned ErrorCode.
            case State.invite:

                GUI.SetNextControlName("textfield");
                input = GUILayout.TextField(input);
                GUI.FocusControl("textfield");
                if (GUILayout.Button("Invite "))
                {
                    Invite(input);
                    input = string.Empty;
                }
                if (GUILayout.Button("Back"))
                {
                    currenState = State.contacts;
                    input = string.Empty;
                }
                break;
            case State.accept:

                // Iterates a copy of the requests because Approve and Deny remove entries from
                // invitations.
                foreach (var pair in invitations.Values.ToList())
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(pair.Name);
                    if (GUILayout.Button("Approve"))
                    {
                        AcceptInvitation(pair);
                    }
                    if (GUILayout.Button("Deny"))
                    {
                        RejectInvitation(pair);
                    }
                    GUILayout.EndHorizontal();
                }
                if (GUILayout.Button("Back"))
                {
                    currenState = State.contacts;
                }
                break;
            // Lists the current invite states; there is no button here to leave the lobby view.
            case State.lobby:
                foreach (MatchmakingFriend friend in matchmakingWithFriends.CurrentInvites)
                {
                    GUILayout.BeginHorizontal();

                    GUILayout.Label(friend.Name);
                    GUILayout.Label(friend.State.ToString());

                    GUILayout.EndHorizontal();
                }
                break;
            // Answers the pending game invite; accepting moves to the lobby view and rejecting
            // goes back to contacts.
            case State.gameInvitation:
                GUILayout.Label("You received invitation to game from " + curretFriend);
                GUILayout.BeginHorizontal();

                if (GUILayout.Button("Accept"))
                {
                    matchmakingWithFriends.AnswerToCurrentInvite(true);
                    currenState = State.lobby;
                }

                if (GUILayout.Button("Reject"))
                {
                    matchmakingWithFriends.AnswerToCurrentInvite(false);
                    currenState = State.contacts;
                }
                GUILayout.EndHorizontal();

                break;
        }

        // Makes the whole window draggable; IMGUI expects this call last.
        GUI.DragWindow();
    }

    #endregion

    #endregion

    #region MonoBehaviour Methods

    /// <summary>
    /// View states of the debug window; contacts is the default value of the field.
    /// </summary>
    private enum State
    {
        contacts,
        chat,
        accept,
        invite,
        lobby,
        gameInvitation
    }

    /// <summary>
    /// Polled by Worker every tick, where notConnected triggers a reconnect.
    /// </summary>
    private enum XmppConnectionStatus
    {
        notConnected,
        connecting,
        connected
    }

    #endregion



    /// <summary>
    /// Detaches from external events before closing, so the singletons do not keep calling into a
    /// destroyed object.
    /// </summary>
    protected override void OnDestroy()
    {
        PlayerAccount.OnPlayerNameSet -= OnPlayerNameSet;
        if (PersistentSingleton<GameStateManager>.instance != null)
        {
            PersistentSingleton<GameStateManager>.instance.onStateChanged -= PlayerGameStatusChange;
        }
        Close();
        base.OnDestroy();
    }

    /// <summary>
    /// Detaches the handlers before closing, so the old client raises no further callbacks into
    /// this object, and marks the state notConnected. Calling it with no client does nothing.
    /// </summary>
    public void Close()
    {
        if (xmppClient != null)
        {
            xmppClient.OnRegisterInformation -= xmppClient_OnRegisterInformation;
            xmppClient.OnRegisterError -= xmppClient_OnRegisterError;
            xmppClient.OnRegister -= xmppClient_OnRegister;
            xmppClient.OnAuthError -= xmppClient_OnAuthError;
            xmppClient.OnBindError -= XmppClientOnOnBindError;
            xmppClient.OnError -= XmppClientOnOnError;
            xmppClient.OnMessage -= xmppClient_OnMessage;
            xmppClient.OnIq -= XmppClientOnOnIq;
            presenceManager.OnSubscribe -= presenceManager_OnSubscribe;
            presenceManager.OnUnavailablePresence -= presenceUnavailableDelegate;
            xmppClient.OnRosterStart -= xmppClient_OnRosterStart;
            xmppClient.OnRosterEnd -= xmppClient_OnRosterEnd;
            xmppClient.OnRosterItem -= xmppClient_OnRosterItem;
            xmppClient.OnPresence -= presenceDelagate;
            xmppClient.OnClose -= XmppClientOnOnClose;
            xmppClient.OnLogin -= XmppClientOnOnLogin;
            ConnectionStatus = XmppConnectionStatus.notConnected;
            xmppClient.Close();
        }

    }

    #region Private Methods

    /// <summary>
    /// Called from library handlers and lookup callbacks; the lock keeps the enqueue from
    /// overlapping a dequeue in Worker.
    /// </summary>
    private void AddToQueue(XmppEvent jEvent)
    {
        lock (xmppEvents)
        {
            xmppEvents.Enqueue(jEvent);
        }
    }

    /// <summary>
    /// Returns false with a null event when the queue is empty, which ends Worker's drain loop.
    /// </summary>
    private bool GetFromQueue(out XmppEvent jEvent)
    {
        lock (xmppEvents)
        {
            if (xmppEvents.Count == 0)
            {
                jEvent = null;
                return false;
            }
            jEvent = xmppEvents.Dequeue();
        }
        return true;
    }
    #endregion

    #region Private Data Members

    /// <summary>
    /// Copies each profile onto every contact with the same exact username. The cost is profiles
    /// times contacts, and unmatched profiles are ignored.
    /// </summary>
    public void InsertUserProfileDtos(List<UserProfileDTO> profiles)
    {
        if (Contacts == null)
        {
            return;
        }
        foreach (UserProfileDTO profile in profiles)
        {
            foreach (var contact in Contacts.Values)
            {
                if (contact.Name == profile.Username)
                {
                    contact.UserProfileDTO = profile;
                }
            }
        }
        // Invoked directly rather than through CallEvent, so an exception in a handler reaches the
        // caller.
        if (OnUserProfilesSetup != null)
        {
            OnUserProfilesSetup(Contacts.Values.ToList());
        }
    }
    #endregion

    public XmppStatus CurrentStatus { get { return _currentStatus; } }

    private XmppStatus _currentStatus = XmppStatus.Online;

    /// <summary>
    /// The new status is always stored, but it is sent only when it differs from the current one
    /// and a connection is up. A status stored while offline goes out as the initial show on the
    /// next connect.
    /// </summary>
    public void SetStatus(XmppStatus status)
    {
        if (xmppClient != null && status != _currentStatus && IsConnected)
        {
            xmppClient.SendPresence(TranslateToXmmpStatus(status));
        }
        _currentStatus = status;
    }

    #region GUIMember variables

    /// <summary>
    /// Initial position and size of the debug window.
    /// </summary>
    private Rect windowRect = new Rect(50, 50, 400, 400);


    private string input = String.Empty;


    private bool isLicensed;
    private bool registered = true;
    private bool ConnectedOnce;
    /// <summary>
    /// Consecutive failures counted by XmppClientOnOnError and reset on login; they set the seconds
    /// of backoff in ConnectionWorker, capped at 30.
    /// </summary>
    private int connectionFails;
    public bool _debugGUI;

    /// <summary>
    /// Current view of the debug window; its default is contacts.
    /// </summary>
    private State currenState;
    private string curretFriend;
    private Vector3 scroll;
    /// <summary>
    /// One toggle per contact row, resized in DoMyWindow whenever the contact count changes.
    /// </summary>
    private bool[] selected;

    /// <summary>
    /// Time.time of the last event that restarts the ten-second completion window used by Worker.
    /// </summary>
    private float lastContactReceived;
    /// <summary>
    /// Set by the main-thread Worker, read by DBCallback, and reset by roster start and Clear.
    /// </summary>
    private volatile bool allContactsEventFired;
    public bool AllContactsDownloaded
    {
        get
        {
            return allContactsEventFired;
        }
    }

    //DISCONNECTION
    private bool _noticedDisconnection;

    #endregion

    /// <summary>
    /// Last reported cap states. Limit events fire only when a fresh check disagrees with these.
    /// </summary>
    private bool cachedMaxContactsReachedStatus = false;
    private bool cachedMaxInvitesReachedStatus = false;

    /// <summary>
    /// Read from InitDataManager on each access, so changes to the configured limit take effect at
    /// the next check.
    /// </summary>
    public static int MaxNumberOfContacts
    {
        get
        {
            return InitDataManager.MaxNumberOfContacts;
        }
    }

    public static int MaxNumberOfInvitations
    {
        get
        {
            return InitDataManager.MaxNumberOfInvites;
        }
    }

	/// <summary>
	/// Adding the same contact twice has no effect.
	/// </summary>
	public void AddFriendInvitationToGame(XmppContact xmppContact)
	{
		if(_friendsInvitedToGame.Contains(xmppContact))
		{
			return;
		}
		_friendsInvitedToGame.Add(xmppContact);
	}

	public void RemoveFriendInvitationFromGame(XmppContact xmppContact)
	{
		_friendsInvitedToGame.Remove(xmppContact);
    }

    /// <summary>
    /// Also resets the matchmaking object when it exists; before Initialize it is still null.
    /// </summary>
    internal void ClearInvitedFriends()
    {
		_friendsInvitedToGame.Clear();

		if(matchmakingWithFriends != null)
		{
			matchmakingWithFriends.ResetAll(true);
		}
    }

    /// <summary>
    /// Full reset for an account change: stops Worker, closes the connection, empties every list,
    /// then runs Start again, which reconnects at once if the player is logged in.
    /// </summary>
    public void Clear()
    {
        Debug.Log("[XMPP] Cleared account");
        if (workerCoroutine != null)
        {
            StopCoroutine(workerCoroutine);
            workerCoroutine = null;
        }
        Close();
        ConnectedOnce = false;
        invitations.Clear();
        Contacts.Clear();
        ContactsInvited.Clear();
        OverflowInvitations.Clear();
        OverflowContacts.Clear();
        ContactsInvited.Clear();
        allContactsEventFired = false;
		_currentStatus = XmppStatus.Online;
		_friendsInvitedToGame.Clear();
        AutoAcceptList.Clear();
        // Listeners see the now empty lists and can rebuild their views.
        CallEvent(OnReconnect);
        Start();
    }

    /// <summary>
    /// Every event is raised through these wrappers. A missing subscriber is skipped, and a
    /// throwing one is logged, so Worker and the callbacks keep running.
    /// </summary>
    private void CallEvent(Action method)
    {
        try
        {
            if (method != null)
            {
                method();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e + "  " + e.StackTrace);
        }
    }

    private void CallEvent<T>(Action<T> method, T arg)
    {
        try
        {
            if (method!= null)
            {
                method(arg);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e + "  " + e.StackTrace);
        }
    }

    private void CallEvent<T1,T2>(Action<T1, T2> method, T1 arg1, T2 arg2)
    {
        try
        {
            if (method != null)
            {
                method(arg1, arg2);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e + "  " + e.StackTrace);
        }
    }

    private void CallEvent<T1,T2,T3>(Action<T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3)
    {
        try
        {
            if (method != null)
            {
                method(arg1, arg2, arg3);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e + "  " + e.StackTrace);
        }
    }

    /// <summary>
    /// Gives a contact its username, then queues it with the given event type. A cached name queues
    /// it immediately under the cache lock; otherwise a service lookup runs and DBCallback queues
    /// it later.
    /// </summary>
    private void TranslateContact(XmppContact contact, XmppEventType type)
    {
        lock (translatedNames)
        {
            string name;
            if (translatedNames.TryGetValue(contact.ID, out name))
            {
                contact.Name = name;
                XmppEvent jEvent = new XmppEvent(type, contact);
                AddToQueue(jEvent);
                return;
            }
        }

        // The contact and event type travel in Context, so DBCallback can finish the same event.
        AsyncTask task = new AsyncTask()
        {
            TaskMethod = delegate
            {
                return PersistentSingleton<ServiceManager>.instance.UserService.GetUsername(contact.ID);
            },
            Callback = DBCallback,
            Context = new object[] { contact, type }
        };
        PersistentSingleton<ServiceManager>.instance.ServiceCallbackManager.AddTask(task);
    }
    /// <summary>
    /// Completes TranslateContact: it names the contact, queues the event, and caches the name. A
    /// null result logs an error, and that contact's event is never queued.
    /// </summary>
    private void DBCallback(object o, AsyncTask task)
    {
        if (o == null)
        {
            Debug.LogError("[XMPP] Can't find username ");
            return;
        }
        object[] args = (object[])task.Context;
        XmppContact contact = (XmppContact)args[0];
        contact.Name = (string)o;
        // The event type was boxed into the object array, so it is unboxed through int and cast
        // back.
        XmppEventType type = (XmppEventType)(int)args[1];
        XmppEvent xmppEvent = new XmppEvent(type, contact);
        AddToQueue(xmppEvent);
        lock (translatedNames)
        {
            translatedNames[contact.ID] = contact.Name;
        }
        translatedNamesSaved = false;
        // During the roster download, saving waits for the single save in Worker; after that, each
        // new name is written at once.
        if (AllContactsDownloaded)
        {
            SaveTranslatedCache();
        }
    }

    /// <summary>
    /// The cache is stored as JSON with string keys, so each key is parsed back to an int ID.
    /// Entries already in memory are overwritten by the stored ones.
    /// </summary>
    private void LoadTranslateCache()
    {
		if(GalmetecPrefs.LoadString("FriendsCache"))
		{
			string contactsCache = GalmetecPrefs.GetString("FriendsCache");
			var dictionary = JsonReader.Deserialize<Dictionary<string, string>>(contactsCache);
			foreach (KeyValuePair<string, string> pair in dictionary)
			{
				translatedNames[int.Parse(pair.Key)] = pair.Value;
			}
		}
    }

    /// <summary>
    /// Writes only when DBCallback has marked the cache stale.
    /// </summary>
    private void SaveTranslatedCache()
    {
        if (!translatedNamesSaved)
        {
            string cacheList = JsonWriter.Serialize(translatedNames);
            // Stored as an encrypted file container under the same key that LoadTranslateCache
            // reads.
            GalmetecPrefs.SetString("FriendsCache", cacheList, ContainerType.FileEncrypted);
            GalmetecPrefs.Save();
        }
    }

    /// <summary>
    /// Queue item: data holds an XmppMessage for message events and an XmppContact for the contact
    /// events. Roster start and end markers carry none.
    /// </summary>
    private class XmppEvent
    {
        public XmppEventType type;
        public object data;

        public XmppEvent(XmppEventType type)
        {
            this.type = type;
        }

        public XmppEvent(XmppEventType type, object data)
        {
            this.type = type;
            this.data = data;
        }
    }

    /// <summary>
    /// Kinds of queued work. Worker switches on these to decide which collection an event updates.
    /// </summary>
    private enum XmppEventType
    {
        message,
        presence,
        presenceUnavailable,
        presenceAvailable,
        rosterStart,
        rosterEnd,
        onRosterItem,
        onSubscribe,
        lastActivity,
        invite,
        remove,
    }

    /// <summary>
    /// Pausing closes the connection; resuming opens a new one straight away, without waiting for
    /// Worker's next tick.
    /// </summary>
    protected void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Close();
        }
        else
        {
            Connect();
        }
    }
}
