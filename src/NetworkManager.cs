/*
 * Owns the game's Photon connection and the matchmaking client, and is the one place gameplay code
 * goes through to send events, read room and player state, and get a shared clock. Start picks the
 * matchmaking address and calls InitPhotonGame. InitPhotonGame builds the Photon client and the
 * Lobby, then Initialize starts a background keep-alive thread. Each frame, Update drains incoming
 * commands, and LateUpdate flushes the two per-frame property packets before sending outgoing
 * commands. In solo or replay mode isMultiplayer is false, and the properties fall back to a local
 * PlayerInfo and Time.time. Debug console commands drive ping, pause, sync checks, interpolation
 * lag and JSON replays through the same send and receive paths.
 */
#define DEBUG_CONSOLE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuickgameData;
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;
using MatchmakingClient;
using Assets._Manager;
using Assets._Network;
using Codes = Assets._Network.Codes;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public partial class NetworkManager : Singleton<NetworkManager>
{
    /// <summary>
    /// Signature for DisconnectCallback; the cause tells listeners why the session ended, for
    /// example HeadlessError from OnStatusChanged or ReplayDownloadingError from ReplayCorutine.
    /// </summary>
    public delegate void DisconnectEvent(Assets._Network.Codes.Errors cause);

    /// <summary>
    /// Raised by ReconnectToGame after the room join has been started and the state switched to
    /// ConnectingRoom.
    /// </summary>
    public event System.Action onReconnect;

    public event DisconnectEvent DisconnectCallback;

    /// <summary>
    /// Invoked by FireRoomJoinEvent only when the join operation returned code 0.
    /// </summary>
    public event Assets._Network.Delegates.RoomDelegate JoinRoomCallback;

    /// <summary>
    /// Invoked by FireStartGameEvent, after the player versions have been checked, with the start
    /// time received in the StartGame event.
    /// </summary>
    public event Assets._Network.Delegates.CommandDelegate StartGameCallback;

    /// <summary>
    /// Set by ReconnectToGame and, through the Spectator setter, whenever the spectator flag
    /// changes, so joining as a spectator and rejoining a running match share one flag.
    /// </summary>
    public bool reconnecting;
    public bool Spectator
    {
        get { return spectator; }
        set
        {
            // Both flags get the same value, so turning spectating off also clears reconnecting.
            // The value is mirrored to the Photon local player only once that player exists.
            reconnecting = spectator = value;
            if (photonInstance != null)
            {
                photonInstance.LocalPlayer.IsSpectator = spectator;
            }
        }
    }
    bool spectator;

    /// <summary>
    /// isSoloMode and isMultiplayer are kept as opposites by the IsSoloMode setter;
    /// ReplayInitialization writes isMultiplayer directly without touching isSoloMode.
    /// </summary>
    private bool isSoloMode;
    public bool isMultiplayer = true;

    public bool IsSoloMode
    {
        get { return isSoloMode; }
        set
        {
            // Switching to solo drops any live Photon connection. It also makes sure a local
            // PlayerInfo exists, because LocalPlayer and GetPlayersInRoom return that object
            // whenever isMultiplayer is false.
            isSoloMode = value;
            isMultiplayer = !isSoloMode;

            if (!isMultiplayer)
            {
                if (this.photonInstance != null)
                {
                    this.photonInstance.Disconnect();
                }
            }

            if (this.PlayerInfo == null)
            {
                this.PlayerInfo = new Assets._Client.PlayerInfo(PlayerManager.instance.PlayerName, BuildInfo.instance.FullVersion);
            }
        }
    }

    /// <summary>
    /// Read by the isonline console command and TryReconnect; the shown code never sets it.
    /// </summary>
    public static bool isOfflineMode = false;

    #region Region

    public static Assets._Network.Tools.Regions Region;

    #endregion

    #region Adress

    /// <summary>
    /// Cached so the value set before InitPhotonGame runs is used for the new Photon client; later
    /// sets are pushed straight to the live client.
    /// </summary>
    string masterServerAdress;

    public string MasterServerAdress
    {
        get
        {
            return masterServerAdress;
        }
        set
        {
            masterServerAdress = value;

            if (photonInstance != null)
            {
                photonInstance.MasterServerAddress = masterServerAdress;
            }
        }
    }

    #endregion

    /// <summary>
    /// Created once by InitPhotonGame and shared with the Lobby and connectionQuality; most members
    /// here dereference it without a null check and so assume Start has already run.
    /// </summary>
    public Assets._Network.Photon.PhotonGame photonInstance;

    /// <summary>
    /// Number of failed concurrent connection attempts.
    /// </summary>
    private int numberOfFaildConnections = 0;

    /// <summary>
    /// Maximum number of concurrent failed connection attempts before returning to main menu.
    /// </summary>
    private int maxFaildConnections = 5;

    /// <summary>
    /// Attempt to connect again after this delay in seconds.
    /// </summary>
    private float retryInterval = 0.50f;
    /// <summary>
    /// Named matchmaking endpoints; Start uses the "production" entry by default, and a PlayerPrefs
    /// "Servers" value selects another entry when it matches a key here.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, string> matchmakingAdresses = new System.Collections.Generic.Dictionary<string, string>() { { "production", "matchmaking.example:5005" } };

    /// <summary>
    /// When not empty, Start uses this address instead of the production entry; a matching
    /// PlayerPrefs "Servers" key still overrides it.
    /// </summary>
    public static string InjectedMatchmakingAdress = string.Empty;

    /// <summary>
    /// Guards Update and LateUpdate so nothing is pumped or flushed before Initialize has wired up
    /// the Photon client.
    /// </summary>
    private bool isInitialized = false;

    public Assets._Network.Actions.Lobby lobby;

    /// <summary>
    /// How far behind the server clock remote state is shown; VerifyDelay and PingResponse wait out
    /// this lag, and the lerp console command can change it at runtime.
    /// </summary>
    public static int InterpolationTimeLagInMilliseconds = 250;

    public static float TimeLagInSeconds
    {
        get
        {
            // Converts the static millisecond lag, for example 250 ms gives 0.25 s.
            return InterpolationTimeLagInMilliseconds / 1000f;
        }
    }

    private bool disconnected = false;

    private int sslRepeatTotal;
    private int sslRepeat;

    /// <summary>
    /// Set by the lerp console command when it is given a non-zero lag, cleared when it is given 0.
    /// </summary>
    public static bool forceLerp = false;

    public static float PositionUpdateIntervalInSeconds = 0.06f;

    /// <summary>
    /// Skill rating at which RoomLobbyLogic.GetDefaultLevel gives a player its highest level, 0.5;
    /// the starting rating of 1200 gives 0.25.
    /// </summary>
    public const float MaxSkillRating = 2400f;

    /// <summary>
    /// Static and shared by every instance; InitPhotonGame points it at the Photon client, Update
    /// advances it only while a multiplayer match is playing, and its StatusChanged event drives
    /// OnStatusChanged.
    /// </summary>
    public static Assets._Network.Tools.ConnectionQualityAssesment connectionQuality = new Assets._Network.Tools.ConnectionQualityAssesment();

    /// <summary>
    /// Unreliable per-frame accumulator: AddPropertiesToPacket fills it during the frame and
    /// SendPackets sends it on Channel.Unreliable, then clears it, in LateUpdate.
    /// </summary>
    Assets._Network.PropertiesPacket packet = new Assets._Network.PropertiesPacket();
    /// <summary>
    /// Reliable counterpart of packet, sent on Channel.Reliable by the same SendPackets call.
    /// </summary>
    Assets._Network.PropertiesPacket packetReliable = new Assets._Network.PropertiesPacket();
    /// <summary>
    /// Static so the one-time Unity and Photon setup in Start runs once per process, even if a new
    /// NetworkManager is created later.
    /// </summary>
    private static bool isInited;

    /// <summary>
    /// Counters for the second in progress; DataCounter copies them into the public per-second
    /// fields each time a second has passed.
    /// </summary>
    private int prevPropertiesPacketsInLastSecond;
    private int prevPrepertiesCountInLastSecond;
    public int packetsInLastSecond;
    public int prepertiesInLastSecond;
    public int prepertiesPerPacket;

    private float lastPrepertiesCountUpdate; // resets count every second

    /// <summary>
    /// Photon channel numbers for each kind of traffic. Names that share a number share one
    /// channel, so input commands, reliable properties and bundles are sequenced together on 0, and
    /// chat and debug on 2.
    /// </summary>
    public static class Channel
    {
        public const byte InputCommand = 0;
        public const byte Reliable = 0;
        public const byte Bundle = 0;
        public const byte Unreliable = 1;
        public const byte Chat = 2;
        public const byte Debug = 2; //Should be sync
        public const byte Other = 3;
        public const byte Voice = 4;
        public const byte Last = 5;

        /// <summary>
        /// Channel numbers run from 0 to Last, so the count is Last + 1 = 6; InitPhotonGame sets
        /// this as the peer's ChannelCount, so every channel constant must stay at or below Last.
        /// </summary>
        public static byte Count()
        {
            return Channel.Last + 1;
        }
    }

    private void Start()
    {
        if (!isInited)
        {
            // Keeps the client updating and sending while the window is not focused; without it
            // the game would stop pumping Photon when it loses focus.
            Application.runInBackground = true;
            // Registers Photon custom type serializers once, before any connection is made.
            Assets._Network.Photon.CustomTypes.Register();
            isInited = true;
        }
        
        // Each console command gets the full argument array, with the command name at index 0 and
        // its arguments after it.
        DebugConsole.RegisterCommand("msg", Message);
        DebugConsole.RegisterCommand("room", DisplayRoomProperties);
        DebugConsole.RegisterCommand("ping", PingTest);
        DebugConsole.RegisterCommand("pinglag", PingTestLag);
        DebugConsole.RegisterCommand("pause", Pause);
        DebugConsole.RegisterCommand("targetfps", ChangeTargetFps);
        DebugConsole.RegisterCommand("lerp", Lerp);
        DebugConsole.RegisterCommand("version", Version);
        DebugConsole.RegisterCommand("spectate", JoinSpectateGame);
        DebugConsole.RegisterCommand("replay", PlayReaplay);
        DebugConsole.RegisterCommand("chat", InitializeJabber);
        DebugConsole.RegisterCommand("isonline", IsOnline);
        DebugConsole.RegisterCommand("matchid", ConsoleCommands.MatchID);

        // Matchmaking address choice: an injected address wins over the production default.
        QuickGameClient.serverBranch = "default8";
        if (!InjectedMatchmakingAdress.IsEmptyOrNull())
        {
            QuickGameClient.serverAddress = InjectedMatchmakingAdress;
        }
        else if (InjectedMatchmakingAdress.IsEmptyOrNull())
        {
            QuickGameClient.serverAddress = matchmakingAdresses["production"];
        }

        // A stored "Servers" preference overrides both, but only when it names an entry in
        // matchmakingAdresses; unknown names are ignored.
        if (PlayerPrefs.HasKey("Servers") && matchmakingAdresses.ContainsKey(PlayerPrefs.GetString("Servers")))
        {
            QuickGameClient.serverAddress = matchmakingAdresses[PlayerPrefs.GetString("Servers")];
        }

        // Runs last so the Photon client is built after the static one-time setup above.
        InitPhotonGame();
    }

    private static object IsOnline(string[] args)
    {
        return (!isOfflineMode).ToString();
    }

    /// <summary>
    /// Console "chat": with a name argument, the existing XmppClient is destroyed and the player
    /// renamed before a new client is added. Without one, an existing client is re-enabled with its
    /// debug GUI, or a client is added if none exists. The console is then closed.
    /// </summary>
    private static object InitializeJabber(string[] args)
    {

        if (args.Length > 1)
        {
            if (PersistentSingleton<XmppClient>.instance != null)
            {
                // DestroyImmediate removes the old component in this call, so the AddComponent
                // below creates a fresh client for the new name.
                DestroyImmediate(PersistentSingleton<XmppClient>.instance);
                PersistentSingleton<XmppClient>.instance = null;
            }
            PlayerManager.instance.PlayerName = args[1];
        }

        if (PersistentSingleton<XmppClient>.instance == null)
        {
            Singleton<NetworkManager>.instance.gameObject.AddComponent<XmppClient>();
        }
        else
        {
            PersistentSingleton<XmppClient>.instance.enabled = true;
            PersistentSingleton<XmppClient>.instance._debugGUI = true;
        }

        DebugConsole.IsOpen = false;
        return "jabber on";
    }

    static object Version(string[] args)
    {
        // log versions
        return Singleton<NetworkManager>.instance.CheckVersion(false);
    }

    /// <summary>
    /// Lists each player's name and full version, then reports whether all versions match once any
    /// part after '#' is dropped. For example "1.4#a" and "1.4#b" count as matching, while "1.4"
    /// and "1.5" do not. Without a room it returns only the local build version. The master client
    /// is included in the list.
    /// </summary>
    private string CheckVersion(bool log = false) {
        var result = new System.Text.StringBuilder();
        if (this.photonInstance == null)
        {
            return BuildInfo.instance.FullVersion;
        }

        if (photonInstance.currentPhotonRoom == null)
        {
            return BuildInfo.instance.FullVersion;
        }
        var players = GetPlayersInRoom(true);
        bool versionsMatch = true;

        string referenceVersion = null;
        foreach (var player in players)
        {
            var pmIndex = player.ClientVersion.IndexOf('#');
            var playerVersion = pmIndex != -1 ? player.ClientVersion.Substring(0, pmIndex) : player.ClientVersion;
            // The first player's trimmed version becomes the reference that every other player is
            // compared with.
            if (referenceVersion == null)
            {
                referenceVersion = playerVersion;
            }

            if (playerVersion != referenceVersion)
            {
                versionsMatch = false;
            }
            result.AppendLine(player.Name + ": " + player.ClientVersion);
        }

        if (versionsMatch)
        {
            result.AppendLine("all versions match");
        }
        else
        {
            result.AppendLine("!!! versions MISMATCH detected !!!");
            // Only FireStartGameEvent passes log = true, so a mismatch is logged once when a match
            // starts, not on every console query.
            if (log)
            {
                Assets._Debug.DebugManager.LogWarning("Player versions MISMATCH detected !!!");
            }
        }

        return result.ToString();
    }

    public void TryReconnect()
    {
        if (!isOfflineMode)
        {
            PrefsKeys.IsReplayAvailable();
        }
    }

    /// <summary>
    /// Rejoins the room saved in PlayerPrefs under "RoomName" and "GameServer" with the
    /// reconnecting flag set. It then moves to ConnectingRoom, notifies listeners and, if the local
    /// hero still has a transform, points the camera at it.
    /// </summary>
    public void ReconnectToGame()
    {
        var roomName = PlayerPrefs.GetString("RoomName");
        var gameServer = PlayerPrefs.GetString("GameServer");
        reconnecting = true;
        this.lobby.JoinRoomOnGameServer(roomName, gameServer);
        GameStateManager.GoToState(GameStateType.ConnectingRoom);
        if (onReconnect != null)
        {
            onReconnect();
        }
        if (Singleton<PlayerManager>.instance.LocalHero != null && Singleton<PlayerManager>.instance.LocalHero.Trans != null)
        {
            Singleton<CameraController>.instance.LookAtPoint(PlayerManager.instance.LocalHero.Trans.position);
        }
    }

    /// <summary>
    /// Builds the Photon client only once; later calls do nothing. The Lobby and connectionQuality
    /// are handed this same instance, and Initialize then hooks the events and starts the
    /// background thread that uses it.
    /// </summary>
    public void InitPhotonGame()
    {
        if (this.photonInstance == null)
        {
            // Photon instance
            this.photonInstance = new Assets._Network.Photon.PhotonGame
            {
                AppId = "YOUR_PHOTON_APP_ID",
                MasterServerAddress = this.MasterServerAdress,
                AutoJoinLobby = false
            };
            // The peer needs one channel for every Channel constant, or sends on the higher
            // channels would fall outside the configured range.
            this.photonInstance.loadBalancingPeer.ChannelCount = Channel.Count();
            // The value is in milliseconds, so 10000 gives a 10 second disconnect timeout.
            this.photonInstance.loadBalancingPeer.DisconnectTimeout = 1000 * 10; // 10 sec
            this.photonInstance.loadBalancingPeer.SentCountAllowance = 10;
            // CheckVersion later reads this version from each player's properties to spot
            // mismatched clients.
            this.photonInstance.LocalPlayer.ClientVersion = BuildInfo.instance.FullVersion;
            if (ServiceManager.User != null)
            {
                this.photonInstance.LocalPlayer.UserDBID = ServiceManager.User.UserId;
            }
            connectionQuality.photonInstance = this.photonInstance;
            // Lobby instance
            this.lobby = new Assets._Network.Actions.Lobby(this.photonInstance, this.retryInterval);
            this.Initialize();
        }
    }
    
    /// <summary>
    /// Console "msg": joins every argument after the command name with spaces and sends it as chat
    /// to everyone; "msg hello all" sends "hello all".
    /// </summary>
    static object Message(string[] args)
    {
        Singleton<NetworkManager>.instance.SendChat(string.Join(" ", args.Skip(1).ToArray()), false);

        return string.Empty;
    }

    static object DisplayRoomProperties(string[] args)
    {
        return Singleton<NetworkManager>.instance.photonInstance.currentPhotonRoom != null ? Singleton<NetworkManager>.instance.photonInstance.currentPhotonRoom.ToString() : "room is null";
    }

    /// <summary>
    /// Subscribes to the matchmaking debug output, connection quality changes and game state
    /// changes, and starts the keep-alive thread. Called only from InitPhotonGame, after
    /// photonInstance exists, because the thread dereferences it.
    /// </summary>
    private void Initialize()
    {
        this.isInitialized = true;

        QuickGameClient.Instance.OnDebugReturn += this.onQuickGameClientDebugReturn;

        connectionQuality.StatusChanged += OnStatusChanged;

        // A background thread does not keep the process alive on exit; OnDestroy also interrupts
        // it.
        this.photonBackGroundService = new Thread(PhotonBkgService) { IsBackground = true };
        this.photonBackGroundService.Start();
        PersistentSingleton<GameStateManager>.instance.onStateChanged += OnGamestateChanged;
    }

    void Update()
    {
        if (!this.isInitialized || this.photonInstance == null)
        {
            return;
        }
        // Runs before the connection quality update, so received events are handled first in the
        // frame.
        this.DispatchIncomingCommands();

        if (GameStateManager.Current.Type == GameStateType.PlayingGame && this.isMultiplayer)
        {
            connectionQuality.Update();
        }
    }

    void LateUpdate()
    {
        if (!this.isInitialized)
        {
            return;
        }
        
        // Order matters: the queued property packets are handed to Photon first, then the
        // stopwatch is restarted so the background thread sees a recent send, and then everything
        // queued is flushed.
        this.SendPackets();
        this.ResetMillisSinceLastUpdate();
        this.SendOutgoingCommands();
    }

    /// <summary>
    /// Sends the reliable then the unreliable accumulator to the other players, stamped with server
    /// time, only while in a room. Each sent packet is also recorded in the replay when a
    /// serializer exists, then cleared with its lastSendTime updated. Outside a room the packets
    /// keep their data until a later frame.
    /// </summary>
    public void SendPackets()
    {
        if (lobby.IsInRoom)
        {
            if (packetReliable.SomethingToSend)
            {
                var hash = packetReliable.GetAllData(this.ServerTimeInMilliSeconds);

                photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Codes.GameEvent.EntityPropertiesChanged, hash, true, Channel.Reliable, EventCaching.DoNotCache, ReceiverGroup.Others);
                if (this.replaySerializer != null)
                    this.replaySerializer.Serialize(packetReliable);
                packetReliable.Clear();
                packetReliable.lastSendTime = this.ServerTimeInMilliSeconds;
            }

            if (packet.SomethingToSend)
            {
                var hash = packet.GetAllData(this.ServerTimeInMilliSeconds);
                photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Codes.GameEvent.EntityPropertiesChanged, hash, false, Channel.Unreliable, EventCaching.DoNotCache, ReceiverGroup.Others);
                if (this.replaySerializer != null)
                    this.replaySerializer.Serialize(packet);
                packet.Clear();
                packet.lastSendTime = this.ServerTimeInMilliSeconds;
            }
        }
    }

    /// <summary>
    /// True once more than 30 ms of server time have passed since the last reliable send. For
    /// example, with the last send at 1000 ms, 1031 gives true and 1030 gives false.
    /// </summary>
    public bool ShouldPrepareReliablePacket
    {
        get
        {
            // A last send time ahead of the clock, for example after ServerTimeInMilliSeconds
            // switches between Photon and local time, is pulled back to now so the check does not
            // stay false.
            if (this.packetReliable.lastSendTime > this.ServerTimeInMilliSeconds)
            {
                this.packetReliable.lastSendTime = this.ServerTimeInMilliSeconds;
            }

            return this.packetReliable.lastSendTime + 30 < this.ServerTimeInMilliSeconds;
        }
    }

    /// <summary>
    /// Same 30 ms rule as ShouldPrepareReliablePacket, applied to the unreliable packet.
    /// </summary>
    public bool ShouldPrepareUnreliablePacket
    {
        get
        {
            if (this.packet.lastSendTime > this.ServerTimeInMilliSeconds)
            {
                this.packet.lastSendTime = this.ServerTimeInMilliSeconds;
            }

            return this.packet.lastSendTime + 30 < this.ServerTimeInMilliSeconds;
        }
    }

    /// <summary>
    /// Keep-alive thread started by Initialize; its object also serves as the lock for
    /// _isBackgroundServiceRunning.
    /// </summary>
    Thread photonBackGroundService;
    bool _isBackgroundServiceRunning = true;

    /// <summary>
    /// Runs on its own thread and checks every 250 ms whether LateUpdate has flushed within the
    /// last 200 ms. If not, as when the main thread is blocked by loading, it sends outgoing
    /// commands for both Photon and matchmaking itself so the connections are not timed out. Any
    /// exception, including the interrupt from OnDestroy during Sleep, ends the loop.
    /// </summary>
    private void PhotonBkgService()
    {
        try
        {
            while (true)
            {
                if (NetworkManager.IsBackgroundServiceRunning)
                {
                    if (MillisSinceLastUpdate > 200) // packets not sent in 200ms
                    {
                        if (this.photonInstance.loadBalancingPeer != null)
                        {
                            this.photonInstance.loadBalancingPeer.SendOutgoingCommands();
                        }

                        QuickGameClient.Instance.SendOutgoingCommands();

                    }
                }
                Thread.Sleep(250);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Flag that lets the keep-alive thread be paused; reads and writes lock on the thread object
    /// because the thread and the main thread both use it.
    /// </summary>
    public static bool IsBackgroundServiceRunning
    {
        get
        {
            lock (Singleton<NetworkManager>.instance.photonBackGroundService)
            {
                return Singleton<NetworkManager>.instance._isBackgroundServiceRunning;
            }
        }
        set
        {
            if (Singleton<NetworkManager>.instance == null)
            {
                Debug.LogError("You need to initialize Networking before calling IsBackgroundServiceRunning!");
                return;
            }
            // Ignored outside multiplayer, and skipped when the value does not change, so no lock
            // is taken in those cases.
            if (!IsMultiplayer || Singleton<NetworkManager>.instance._isBackgroundServiceRunning == value)
            {
                return;
            }
            lock (Singleton<NetworkManager>.instance.photonBackGroundService)
            {
                Singleton<NetworkManager>.instance._isBackgroundServiceRunning = value;
            }
        }
    }

    private void DispatchIncomingCommands()
    {
         // Loops until Photon reports its queue is empty, so every received command is dispatched
         // this frame; the matchmaking client is then serviced once.
         while (this.photonInstance.loadBalancingPeer.DispatchIncomingCommands()) { }
         QuickGameClient.Instance.Service();
    }


    private void SendOutgoingCommands()
    {
        this.photonInstance.loadBalancingPeer.SendOutgoingCommands();
    }
    
    /// <summary>
    /// Every 30 seconds the game master sends a SyncCheck snapshot from SyncTools; on other clients
    /// it runs through ReceiveSyncToolCommand and VerifyDelay.
    /// </summary>
    private IEnumerator VerifyIntegrity()
    {
        while (true)
        {
            if (IsGameMaster)
            {
                this.SendSyncCommand(Assets._Network.SyncTools.SyncToolsCommand.SyncCheck, 1);
            }

            yield return new WaitForSeconds(30);
        }
    }

    /// <summary>
    /// Delays the snapshot check until local interpolated time catches up with the sender's
    /// timestamp in key 0. For example, sent at 10000 ms with server time 10100 ms and a 250 ms lag
    /// gives interpolationTime 9850 and a 0.15 s wait. Key 0 is then removed so only the snapshot
    /// data reaches SyncTools.VerifyIntegrity.
    /// </summary>
    private static IEnumerator VerifyDelay(Hashtable data)
    {
        int interpolationTime = Singleton<NetworkManager>.instance.ServerTimeInMilliSeconds - InterpolationTimeLagInMilliseconds;
        float wait = ((int)data[0] - interpolationTime) / 1000f;
        if (wait > 0)
        {
            yield return new WaitForSeconds(wait);
        }

        data.Remove(0); // sent time
        SyncTools.VerifyIntegrity(data);
    }

    #region Lobby and Room
    /// <summary>
    /// Wraps the current Photon room in a new Room object on every read.
    /// </summary>
    public Assets._Network.Room CurrentRoom
    {
        get { return new Assets._Network.Room(photonInstance.currentPhotonRoom); }
    }
    
    /// <summary>
    /// Joinable quick-play rooms from the lobby list, meaning visible, not started and not full.
    /// Returns an empty list when not in the lobby.
    /// </summary>
    public List<Assets._Network.Room> GetRoomLobbyCollection()
    {
        if (!lobby.IsInLobby(true))
        {
            return new List<Assets._Network.Room>();
        }

        return photonInstance.RoomInfoList.Values.Select(roomInfo=>new Assets._Network.Room(roomInfo)).Where(r => 
            !r.IsGameRunning && 
            r.isVisible && 
            r.PlayerCount != r.MaxPlayers && 
            ((RoomTag)r.tag == RoomTag.QUICKPLAY)
        ).ToList();
    }
    
    /// <summary>
    /// Rooms flagged ForReconnect, used to offer a rejoin; empty when not in the lobby.
    /// </summary>
    public List<Assets._Network.Room> GetRoomGamesCollection()
    {
        if (!lobby.IsInLobby(true))
        {
            return new List<Assets._Network.Room>();
        }

        return photonInstance.RoomInfoList.Values.Select(roomInfo=>new Assets._Network.Room(roomInfo)).Where(r => 
            r.ForReconnect
        ).ToList();
    }

    public int RoomCount
    {
        get
        {
            int count = this.photonInstance.RoomsCount;

            return count;
        }
    }

    public void JoinLobby()
    {
        this.StartCoroutine(this.lobby.JoinLobby());
    }

    public void LeaveLobby()
    {
        this.lobby.LeaveLobby();
    }

    public void JoinRoom(string name)
    {
        this.StartCoroutine(this.lobby.JoinRoom(name));
    }
    public void JoinHeadlessRoom(QuickgameData.RoomData data, bool isDev)
    {
        this.StartCoroutine(this.lobby.ConnectToFoundHeadless(data, isDev));
    }
    /// <summary>
    /// Passes -1 as the game id, the same value the console command uses when no id is given.
    /// </summary>
    public void JoinSpectateGame()
    {
        this.StartCoroutine(this.lobby.SpectateGame(-1));
    }
    /// <summary>
    /// Console "spectate": an optional second argument is parsed as a 64-bit game id, so a
    /// non-numeric value throws; otherwise -1 is passed.
    /// </summary>
    public static string JoinSpectateGame(string[] args)
    {
        if (args.Length > 1)
        {
            Singleton<NetworkManager>.instance.StartCoroutine(Singleton<NetworkManager>.instance.lobby.SpectateGame(Int64.Parse(args[1])));
        }
        else
        {
            Singleton<NetworkManager>.instance.StartCoroutine(Singleton<NetworkManager>.instance.lobby.SpectateGame(-1));
        }

        return string.Empty;
    }

    public bool LeaveRoom()
    {
        return lobby.LeaveRoom();
    }

    /// <summary>
    /// When a headless master client runs in this process, the room is created directly on Photon;
    /// otherwise the Lobby connects to a headless server that hosts it.
    /// </summary>
    public void CreateRoom(string roomName, Assets.maps.Map map, RoomTag roomTag, bool addBots, DraftType draft)
    {
        if (HeadlessMasterClient.IsRunning)
        {
            this.StartCoroutine(this.lobby.CreateRoom(roomName, map, roomTag, addBots, draft));
        }
        else
        {
            this.StartCoroutine(this.lobby.ConnectToHeadless(roomName, map, addBots, draft, roomTag));
        }
    }

    /// <summary>
    /// Non-zero return codes are failed joins and are dropped without notifying listeners.
    /// </summary>
    public void FireRoomJoinEvent(short returnCode, Dictionary<byte, object> parameters)
    {
        if (returnCode != 0)
        {
            return;
        }
        Debug.LogWarning("!! Fire Join Room Event");
        if (this.JoinRoomCallback == null)
        {
            Debug.LogWarning("Empty event JoinRoomDone!");
        }
        else
        {
            this.JoinRoomCallback(this, new Assets._Network.Delegates.RoomArgs(returnCode, this.CurrentRoom));
        }
    }

    public void FireDisconnectEvent(Assets._Network.Codes.Errors error)
    {
        Assets._Debug.DebugManager.LogWarning("Fired DisconnectCallback, cause: " + error.ToString(), this);
        if (this.DisconnectCallback != null)
        {
            this.DisconnectCallback(error);
        }
    }

    /// <summary>
    /// Sets one custom room property by key. Ignored in single player, and logs an error without
    /// sending when the lobby is not in a room.
    /// </summary>
    public void SetRoomProperty(object obj, string property)
    {
        if (!this.isMultiplayer)
        {
            return;
        }

        if (!this.lobby.IsInRoom)
        {
            Debug.LogError("Not in room");
            return;
        }
        Hashtable roomProps = new Hashtable();
        roomProps[property] = obj;

        this.photonInstance.currentPhotonRoom.SetCustomProperties(roomProps);
    }

    /// <summary>
    /// Every player must be ready and have a character chosen; the master client only needs to be
    /// ready. Single player is always ready.
    /// </summary>
    public bool IsCurrentRoomReady()
    {
        if (!this.isMultiplayer)
        {
            return true;
        }

        return this.photonInstance.currentPhotonRoom.PlayersList.All(player => player.IsReady && (!String.IsNullOrEmpty(player.CharacterName) || player.IsMasterClient));
    }

    public bool IsCurrentRoomReadyWithoutMasterClient()
    {
        if (!this.isMultiplayer)
        {
            return true;
        }

        // Same as requiring every non-master player to be ready; the master client is always
        // accepted.
        return this.photonInstance.currentPhotonRoom.PlayersList.All(player => (player.IsReady && !player.IsMasterClient) || player.IsMasterClient);
    }

    public bool IsCurrentRoomReadyWithoutMasterClientAndSlaveMasterClient()
    {
        if (!this.isMultiplayer)
        {
            return true;
        }

        // Master and slave master clients are exempt; every other player must be ready.
        return this.photonInstance.currentPhotonRoom.PlayersList.All(player => (player.IsMasterClient || player.IsSlaveMasterClient) || (player.IsReady && !player.IsMasterClient && !player.IsSlaveMasterClient));
    }

    /// <summary>
    /// Actor ids of the given team's players, used by the team overload of RaiseEvent to address
    /// teammates; with onlyOthers the local player's id is removed.
    /// </summary>
    public int[] GetIdsofActors(Assets._Client.Team team, bool onlyOthers = true)
    {
        var players = this.photonInstance.currentPhotonRoom.PlayersList.Where(player => player.Team == team);
        if (onlyOthers)
        {
            players = players.Where(p => p.ID != this.PlayerId);
        }

        return players.Select(player => player.ID).ToArray();
    }

    /// <summary>
    /// True only when every player in the room, the master client included, reports loading
    /// progress of at least 1; false when there is no room.
    /// </summary>
    public bool IsCurrentRoomLoaded()
    {
        if (this.photonInstance.currentPhotonRoom == null)
        {
            return false;
        }

        bool result = this.photonInstance.currentPhotonRoom.PlayersList.All(player => player.LoadingProgress >= 1);
        return result;
    }

    /// <summary>
    /// How many of the room's players, the master client included, have finished loading the match.
    /// </summary>
    public int PeersLoaded
    {
        get { return GetPlayersInRoom(true).Count(player => player.LoadingProgress >= 1); }
    }

    /// <summary>
    /// Players whose loading progress is still below 1, or an empty list when there is no room.
    /// </summary>
    public IEnumerable<Assets._Client.PlayerInfo> PlayersStillLoadingGame()
    {
        if (this.photonInstance.currentPhotonRoom == null)
        {
            return new List<Assets._Client.PlayerInfo>();
        }

        return this.photonInstance.currentPhotonRoom.PlayersList.Where(player => player.LoadingProgress < 1).Select(p => p.playerinfo);
    }

    /// <summary>
    /// Outside multiplayer, or before a room exists, the result is a one-element list with the
    /// local PlayerInfo. In a room the master client is left out unless includeHosted is true.
    /// </summary>
    public ICollection<Assets._Client.PlayerInfo> GetPlayersInRoom(bool includeHosted = false)
    {
        if (!isMultiplayer || photonInstance == null || photonInstance.currentPhotonRoom == null)
        {
            return new List<Assets._Client.PlayerInfo>() {PlayerInfo};
        }
        
        if (!includeHosted)
        {
            return this.photonInstance.currentPhotonRoom.PlayersList.Where(p => !p.IsMasterClient).Select(p => p.playerinfo).ToList();
        }
        return this.photonInstance.currentPhotonRoom.PlayersList.Select(p => p.playerinfo).ToList();
    }
    
    public string PlayerName
    {
        get
        {
            return this.LocalPlayer.Name;
        }
        set
        {
            this.LocalPlayer.Name = value;
        }
    }

    public int PlayerId
    {
        get
        {
            return this.LocalPlayer.ID;
        }
    }

    public Assets._Client.Team PlayerTeam
    {
        get
        {
            return this.LocalPlayer.Team;
        }
        set
        {
            this.LocalPlayer.Team = value;
        }
    }

    /// <summary>
    /// Single player always reports not ready, and setting it there has no effect.
    /// </summary>
    public bool IsPlayerReady
    {
        get
        {
            if (this.isMultiplayer)
            {
                return this.photonInstance.LocalPlayer.IsReady;
            }
            return false;
        }
        set
        {
            if (this.isMultiplayer)
            {
                (this.LocalPlayer as Assets._Network.Photon.Player).IsReady = value;
            }
        }
    }

    /// <summary>
    /// Single player always reports fully loaded (1).
    /// </summary>
    public float LoadingProgress
    {
        get
        {
            if (this.isMultiplayer)
            {
                return this.LocalPlayer.LoadingProgress;
            }

            return 1;
        }
        set
        {
            // Progress only moves forward and must be positive, so setting 0.3 after 0.5 keeps
            // 0.5, and 0 is ignored.
            if (this.isMultiplayer && value > 0 && value > this.LocalPlayer.LoadingProgress)
            {
                (this.LocalPlayer as Assets._Network.Photon.Player).LoadingProgress = value;
            }
        }
    }

    /// <summary>
    /// The local simulation is authoritative in solo mode or when this process runs the headless
    /// master client.
    /// </summary>
    public static bool IsGameMaster
    {
        get
        {
            return Singleton<NetworkManager>.instance.isSoloMode || HeadlessMasterClient.IsRunning;
        }
    }

    /// <summary>
    /// Unlike IsGameMaster, solo mode does not count; a headless master client must be running in
    /// multiplayer.
    /// </summary>
    public static bool IsMultiplayerGameMaster
    {
        get
        {
            return Singleton<NetworkManager>.instance.isMultiplayer && HeadlessMasterClient.IsRunning;
        }
    }

    public bool IsSlaveGameMaster
    {
        get
        {
            // Single player counts as slave master as well; in multiplayer it depends on the
            // Photon local player's flag, and is false before that player exists.
            return (!this.isMultiplayer || (this.photonInstance.LocalPlayer != null && this.photonInstance.LocalPlayer.IsSlaveMasterClient));
        }
    }

    /// <summary>
    /// Local player record used whenever isMultiplayer is false; created by the IsSoloMode setter
    /// and by ReplayInitialization.
    /// </summary>
    Assets._Client.PlayerInfo PlayerInfo { get; set; }
    #endregion
    #region ServerTime
    public int Lag
    {
        get
        {
            return connectionQuality.Lag;
        }
    }

    public static int Jitter
    {
        get
        {
            return connectionQuality.Jitter;
        }
    }

    /// <summary>
    /// In multiplayer at normal speed this is Photon's server clock with the sign bit cleared, so a
    /// wrapped negative value still reads as non-negative. For example -5 becomes 2147483643. In
    /// single player, or while time is sped up above 1.01, it is scaled Time.time in ms, so sped-up
    /// replays and solo games advance their own clock. It returns 0 before the peer exists.
    /// </summary>
    public int ServerTimeInMilliSeconds
    {
        get
        {
            if ((this.isMultiplayer) && Time.timeScale < 1.01)
            {
                if (photonInstance != null && photonInstance.loadBalancingPeer != null)
                {
                    return this.photonInstance.loadBalancingPeer.ServerTimeInMilliSeconds & Int32.MaxValue;
                }
                return 0;
            }
            return (int)(Time.time * 1000);
        }
    }

    public float ServerTimeInSeconds
    {
        get
        {
            return this.ServerTimeInMilliSeconds * 0.001f;
        }
    }

    public static bool IsMultiplayer
    {
        get
        {
            return Singleton<NetworkManager>.instance.isMultiplayer;
        }
    }

    /// <summary>
    /// Connected only in multiplayer with a live peer whose state is Connected.
    /// </summary>
    public static bool IsConnected
    {
        get
        {
            return Singleton<NetworkManager>.instance.isMultiplayer && Singleton<NetworkManager>.instance.photonInstance != null
                        && Singleton<NetworkManager>.instance.photonInstance.loadBalancingPeer != null
                        && Singleton<NetworkManager>.instance.photonInstance.loadBalancingPeer.PeerState == PeerStateValue.Connected;
        }
    }

    #endregion
    #region Properties and commands
    public void FireSetPropertiesEvent(short returnCode, Dictionary<byte, object> parameters)
    {
        if (returnCode != 0)
        {
            return;
        }
    }

    /// <summary>
    /// The Photon local player in multiplayer, otherwise the local PlayerInfo; logs an error and
    /// returns null when multiplayer has no Photon client yet.
    /// </summary>
    public Assets._Client.IPlayer LocalPlayer
    {
        get
        {
            if (this.isMultiplayer)
            {
                if (this.photonInstance != null)
                {
                    return this.photonInstance.LocalPlayer;
                }
                Assets._Debug.DebugManager.LogError("photonInstance == null", this);
                return null;
            }
            return this.PlayerInfo;
        }
    }

    /// <summary>
    /// ReplaceCache keeps only the newest copy of this event cached on the server, so players who
    /// join later receive the current player and bot data.
    /// </summary>
    public void SendPlayerAndBotData(Hashtable data)
    {
        if (this.isMultiplayer)
        {
            this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Codes.GameEvent.BotPlayerData, data, true, 0, EventCaching.ReplaceCache, ReceiverGroup.Others);
        }
    }

    /// <summary>
    /// Ally-only chat goes to the team's actor ids, the sender included because onlyOthers stays
    /// false; public chat uses ReceiverGroup.All, so the sender also receives their own message.
    /// </summary>
    public void SendChat(string message, bool allyOnly)
    {
        Hashtable data = new Hashtable();
        data[Assets._Network.Codes.EventProperty.ChatMessage] = message;
        data[Assets._Network.Codes.EventProperty.ChatSender] = PlayerName;

        if (allyOnly)
        {
            this.RaiseEvent(Assets._Network.Codes.GameEvent.ChatMessage, data, true, Channel.Chat, this.PlayerTeam);
        }
        else
        {
            this.RaiseEvent(Assets._Network.Codes.GameEvent.ChatMessage, data, true, Channel.Chat, ReceiverGroup.All);
        }
    }

    /// <summary>
    /// Voice is unreliable on its own channel so lost audio frames are not resent. In both cases
    /// the sender is left out, teammates only or all others.
    /// </summary>
    public void SendVoice(byte[] message, bool allyOnly)
    {
        Hashtable sendData = new Hashtable();


        sendData[Assets._Network.Codes.EventProperty.VoiceMessage] = message;
        sendData[Assets._Network.Codes.EventProperty.ChatSender] = PlayerName;


        if (allyOnly)
        {
            this.RaiseEvent(Assets._Network.Codes.GameEvent.VoiceMessage, sendData, false, Channel.Voice, this.PlayerTeam, true);
        }
        else
        {
            this.RaiseEvent(Assets._Network.Codes.GameEvent.VoiceMessage, sendData, false, Channel.Voice, ReceiverGroup.Others);
        }
    }

    /// <summary>
    /// Reliable, to teammates other than the sender.
    /// </summary>
    public void SendPingTarget(Hashtable data)
    {
        this.RaiseEvent(Assets._Network.Codes.GameEvent.PingTarget, data, true, Channel.Reliable, this.PlayerTeam, true);
    }

    /// <summary>
    /// Skipped in single player; otherwise sent reliably to the other players.
    /// </summary>
    public void SendVoiceSettings(int settings)
    {
        if (!this.isMultiplayer)
        {
            return;
        }

        Hashtable sendData = new Hashtable();

        sendData[Assets._Network.Codes.EventProperty.VoiceSettings] = settings;
        sendData[Assets._Network.Codes.EventProperty.ChatSender] = PlayerName;

        this.RaiseEvent(Assets._Network.Codes.GameEvent.VoiceSettings, sendData, true, Channel.Reliable, ReceiverGroup.Others);


    }

    public void SendStartToAll(int startTime)
    {
        Hashtable data = new Hashtable();
        data[Assets._Network.Codes.EventProperty.StartTime] = startTime;
        // Cached with ReplaceCache, so a player who joins after the start still receives the
        // newest start time.
        this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Actions.Lobby.CommandEvent.StartGame, data, true, Channel.Reliable, EventCaching.ReplaceCache, ReceiverGroup.Others); //has to be true fro StartGameForAll
    }

    /// <summary>
    /// Called when the start event arrives; logs any player version mismatch before passing the
    /// time to StartGameCallback.
    /// </summary>
    public void FireStartGameEvent(int time)
    {
        Debug.Log("Recieved StartGameForAll event!");

        this.CheckVersion(true);

        if (this.StartGameCallback == null)
        {
            Debug.LogWarning("Empty event StartGame!");
        }
        else
        {
            this.StartGameCallback(this, new Assets._Network.Delegates.StartArgs(time));
        }
    }

    /// <summary>
    /// Group-addressed send; events raised this way are never cached on the server.
    /// </summary>
    void RaiseEvent(Assets._Network.Codes.GameEvent eventId, Hashtable data, bool reliable, byte channel, ReceiverGroup receivers = ReceiverGroup.Others)
    {
        this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)eventId, data, reliable, channel, EventCaching.DoNotCache, receivers);
    }

    /// <summary>
    /// Team-addressed send: resolves the team to actor ids through GetIdsofActors, so only players
    /// currently in the room on that team receive it.
    /// </summary>
    void RaiseEvent(Assets._Network.Codes.GameEvent eventId, Hashtable data, bool reliable, byte channel, Assets._Client.Team receivers, bool onlyOthers = false)
    {
        this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)eventId, data, reliable, channel, this.GetIdsofActors(receivers, onlyOthers), EventCaching.DoNotCache);
    }

    /// <summary>
    /// Player input goes only to the master client, which runs the authoritative simulation.
    /// </summary>
    public void SendPlayerCommands(Hashtable evData, bool reliable = true, byte channel = Channel.InputCommand)
    {
        this.RaiseEvent(Assets._Network.Codes.GameEvent.PlayerCommands, evData, reliable, channel, ReceiverGroup.MasterClient);
    }

    public void SendDebugCommands(Hashtable evData, bool reliable = true, byte channel = Channel.Debug, ReceiverGroup group = ReceiverGroup.MasterClient)
    {
        this.RaiseEvent(Assets._Network.Codes.GameEvent.DebugCommands, evData, reliable, channel, group);
    }

    public void SendRoomCommands(Hashtable data, bool toMaster = true)
    {
        ReceiverGroup receivers = toMaster ? ReceiverGroup.MasterClient : ReceiverGroup.Others;
        // Always reliable and always on channel 1, whatever the target.
        this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Codes.GameEvent.RoomCommands, data, true, 1, EventCaching.DoNotCache, receivers); //has to be true fro StartGameForAll
    }

    /// <summary>
    /// Wraps the data with the current server time so receivers can place it on the timeline, and
    /// records it in the replay as a packet carrying only bundleData. Nothing is sent or recorded
    /// outside a room.
    /// </summary>
    public void SendBundleData(Hashtable data, bool reliable = true, byte channel = Channel.Bundle, ReceiverGroup group = ReceiverGroup.Others)
    {
        if (this.lobby.IsInRoom)
        {
            Hashtable bundle = new Hashtable();
            bundle[Assets._Network.Codes.BundleProperty.Time] = this.ServerTimeInMilliSeconds;
            bundle[Assets._Network.Codes.BundleProperty.Data] = data;

            this.RaiseEvent(Assets._Network.Codes.GameEvent.BundleChanged, bundle, reliable, channel, group);
            if (this.replaySerializer != null)
                this.replaySerializer.Serialize(new PropertiesPacket { bundleData = data });
        }
    }

    /// <summary>
    /// Sends to specific actor ids, reliably on Channel.Bundle. This overload does not check the
    /// room and does not record into the replay.
    /// </summary>
    public void SendBundleData(Hashtable data, int[] receivers)
    {
        Hashtable bundle = new Hashtable();
        bundle[Assets._Network.Codes.BundleProperty.Time] = this.ServerTimeInMilliSeconds;
        bundle[Assets._Network.Codes.BundleProperty.Data] = data;

        this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Codes.GameEvent.BundleChanged, bundle, true, Channel.Bundle, receivers, EventCaching.DoNotCache);
    }

    /// <summary>
    /// Writes the entity id into the caller's table, changing it, then queues the table in the
    /// reliable or unreliable accumulator. SendPackets sends it in LateUpdate.
    /// </summary>
    public void AddPropertiesToPacket(int id, Hashtable data, bool reliable = false)
    {
        data[Assets._Network.Codes.EntityProperty.ID] = id;
        if (reliable)
        {
            this.packetReliable.AddData(data, true);
        }
        else
        {
            this.packet.AddData(data);
        }
    }

    /// <summary>
    /// Sends a prepared packet at once to the given actors, using the packet's own reliability and
    /// channel instead of the per-frame accumulators; empty packets are skipped.
    /// </summary>
    public void AddPropertiesToPacket(Assets._Network.PropertiesPacket packetOfProperties, int[] receivers)
    {
        if (packetOfProperties.SomethingToSend)
        {
            this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Codes.GameEvent.EntityPropertiesChanged, packetOfProperties.GetAllData(this.ServerTimeInMilliSeconds), packetOfProperties.Reliable, packetOfProperties.Channel, receivers, EventCaching.DoNotCache);
        }
    }

    /// <summary>
    /// Brings one player fully up to date, for example after a join or reconnect. It collects every
    /// property of each entity this client masters and marks the packet ContainsAllEntities, which
    /// ProccesPropertiesPacket passes on to the slave controllers. It also forces a full bundle
    /// sync for that player before sending.
    /// </summary>
    public void SendAllPropertiesToPlayer(int id)
    {
        //collect properties
        Assets._Network.PropertiesPacket packet = new Assets._Network.PropertiesPacket();

        foreach (Assets._Controllable.BasicEntity.Entity entity in Singleton<EntityManager>.instance.GetAllEntities())
        {
            if (entity.Controller.IsEntityMaster)
            {
                var sender = entity.Sender;
                if (sender != null)
                {
                    Hashtable data = new Hashtable();
                    sender.GetAllProperties(data);
                    packet.AddData(data, true);
                }
            }
        }

        packet.ContainsAllEntities = true;
        Singleton<BundleManager>.instance.ForceFullSync(new int[] { id });
        this.AddPropertiesToPacket(packet, new int[] { id });
    }

    public void ResyncServerTime()
    {
        this.photonInstance.loadBalancingPeer.FetchServerTimestamp();
    }
    #endregion

    #region JSONReplay
    /// <summary>
    /// Recording target for SendPackets and SendBundleData; null means no recording is taking
    /// place.
    /// </summary>
    private ReplaySerializer replaySerializer;

    public void InitReplaySerializer(Assets._Client.IPlayer[] players)
    {
        // Needs a current room, since the map type and name are read from it; recording starts
        // with the next sent packet.
        this.replaySerializer = new ReplaySerializer(this.CurrentRoom.maptype, this.CurrentRoom.mapName, players);
    }

    public void UploadReplay()
    {
        if (this.replaySerializer != null)
        {
            // Uploading disposes the recording; the next match's roster starts a new one.
            this.replaySerializer.UploadFile();
            this.replaySerializer = null;
        }
    }
    #endregion

    #region DEBUG
    /// <summary>
    /// Publishes the previous second's counts once more than a second has passed, then starts
    /// counting again. For example, 20 packets carrying 300 properties give prepertiesPerPacket 15;
    /// with no packets it stays 0 instead of dividing by zero.
    /// </summary>
    private void DataCounter(int count)
    {
        if (Time.time - this.lastPrepertiesCountUpdate > 1)
        {
            this.packetsInLastSecond = this.prevPropertiesPacketsInLastSecond;
            this.prepertiesInLastSecond = this.prevPrepertiesCountInLastSecond;
            this.prepertiesPerPacket = this.packetsInLastSecond != 0 ? this.prepertiesInLastSecond / this.packetsInLastSecond : 0;

            this.prevPropertiesPacketsInLastSecond = 0;
            this.prevPrepertiesCountInLastSecond = 0;

            this.lastPrepertiesCountUpdate = Time.time;
        }

        this.prevPropertiesPacketsInLastSecond++;
        this.prevPrepertiesCountInLastSecond += count;
    }
    #endregion

    /// <summary>
    /// Carries no payload and goes to every player, the sender included.
    /// </summary>
    public void SendSpawnWave()
    {
        this.RaiseEvent(Assets._Network.Codes.GameEvent.SpawnMinions, null, true, 0, ReceiverGroup.All);
    }

    /// <summary>
    /// Sent reliably to the other players, with the winning team and both teams' points.
    /// </summary>
    public void SendWinner(Assets._Client.Team winner, int westPoints, int eastpoints)
    {
        Hashtable data = new Hashtable();
        data[Assets._Network.Codes.EntityProperty.Team] = winner;
        data[Assets._Network.Codes.EntityProperty.WestPoints] = (int)westPoints;
        data[Assets._Network.Codes.EntityProperty.EastPoints] = (int)eastpoints;
        this.RaiseEvent(Assets._Network.Codes.GameEvent.ShowWinner, data, true, 0, ReceiverGroup.Others);
    }

    public void SendFinishGame()
    {
        this.RaiseEvent(Assets._Network.Codes.GameEvent.FinishGame, null, true, 0, ReceiverGroup.Others);
    }

    /// <summary>
    /// Handles every sync command carried in one hashtable. Timed commands turn the sender's target
    /// time in key 0 into a delay in seconds scaled by the current timeScale; a target 150 ms ahead
    /// at timeScale 1 waits 0.15 s. The ping answers are sent back to the sender's actor id.
    /// </summary>
    public void ReceiveSyncToolCommand(Hashtable data, int sender = 0)
    {
        //start with delay
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.SyncCheck))
        {
            this.StartCoroutine(VerifyDelay(data[(byte)Assets._Network.SyncTools.SyncToolsCommand.SyncCheck] as Hashtable));
        }

        //break game
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.StopGame))
        {
            data = data[(byte)Assets._Network.SyncTools.SyncToolsCommand.StopGame] as Hashtable;
            // Pause: slows the game to timeScale 0.01 at the target time.
            this.StartCoroutine(SyncTools.ChangeSpeed(Time.timeScale * (0.001f * ((int)data[0] - ServerTimeInMilliSeconds)), 0.01f));
        }

        //start game
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.StartGame))
        {
            data = data[(byte)Assets._Network.SyncTools.SyncToolsCommand.StartGame] as Hashtable;
            // Resume: restores timeScale 1 at the target time.
            this.StartCoroutine(SyncTools.ChangeSpeed(Time.timeScale * (0.001f * ((int)data[0] - ServerTimeInMilliSeconds)), 1));
        }

        //fast forward
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.ChangeSpeed))
        {
            data = data[(byte)Assets._Network.SyncTools.SyncToolsCommand.ChangeSpeed] as Hashtable;
            // Key 1 carries the new speed factor, set by the speed argument of SendSyncCommand.
            this.StartCoroutine(SyncTools.ChangeSpeed(Time.timeScale * (0.001f * ((int)data[0] - ServerTimeInMilliSeconds)), (float)data[1]));
        }

        //break game
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.BreakGame))
        {
            data = data[(byte)Assets._Network.SyncTools.SyncToolsCommand.BreakGame] as Hashtable;
            this.StartCoroutine(SyncTools.BreakGame(Time.timeScale * (0.001f * ((int)data[0] - ServerTimeInMilliSeconds))));
        }

        //ping test
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.PingTest))
        {
            Hashtable sendData = new Hashtable();
            sendData.Add(Assets._Network.SyncTools.SyncToolsCommand.PingAnswer, true);
            data = sendData;
            this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Actions.Lobby.CommandEvent.PingTest, data, true, 0, new int[] { sender });
        }

        //ping test with lag Start
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.PingTestWithLag))
        {
            data = data[(byte)Assets._Network.SyncTools.SyncToolsCommand.PingTestWithLag] as Hashtable;
            // Replies only once server time passes the sent time plus the interpolation lag, so
            // the measured round trip includes that lag.
            this.StartCoroutine(PingResponse(((int)data[0]) + InterpolationTimeLagInMilliseconds, sender));
        }

        //ping test
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.PingAnswer))
        {
            // The round trip is measured locally from pingStartTime, set when the ping was sent,
            // to now, converted to ms.
            Debug.Log("Ping to: " + this.photonInstance.currentPhotonRoom.GetPlayer(sender).Name + "  " + (((Time.time - Assets._Network.SyncTools.pingStartTime) * 1000)) + "ms");
        }

        //ping test with lag Stop
        if (data.ContainsKey((byte)Assets._Network.SyncTools.SyncToolsCommand.PingAnswerWithLag))
        {
            int pingTime = ((int)data[(byte)Assets._Network.SyncTools.SyncToolsCommand.PingTestWithLag]);
            this.StartCoroutine(PingOutput(pingTime + InterpolationTimeLagInMilliseconds, this.photonInstance.currentPhotonRoom.GetPlayer(sender).Name));
        }
    }

    /// <summary>
    /// Polls each frame until server time reaches answerTime, then replies to the sender with the
    /// current server time.
    /// </summary>
    private IEnumerator PingResponse(int answerTime, int sender)
    {
        while (answerTime > this.ServerTimeInMilliSeconds)
        {
            yield return 0;
        }

        Hashtable sendData = new Hashtable();
        sendData.Add(Assets._Network.SyncTools.SyncToolsCommand.PingAnswer, this.ServerTimeInMilliSeconds);
        var data = sendData;
        this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Actions.Lobby.CommandEvent.PingTest, data, true, 0, new int[] { sender });
    }

    /// <summary>
    /// Waits until outputTime on the server clock before logging, then prints the elapsed local
    /// time since the ping started.
    /// </summary>
    private IEnumerator PingOutput(int outputTime, string name)
    {
        while (outputTime > this.ServerTimeInMilliSeconds)
        {
            yield return 0;
        }

        Debug.Log("Ping with Lag to: " + name + "  " + ((Time.time - Assets._Network.SyncTools.pingStartTime) * 1000) + "ms");
    }

    public static object PingTest(string[] args)
    {
        Singleton<NetworkManager>.instance.SendSyncCommand(Assets._Network.SyncTools.SyncToolsCommand.PingTest);

        return string.Empty;
    }

    public static object PingTestLag(string[] args)
    {
        Singleton<NetworkManager>.instance.SendSyncCommand(Assets._Network.SyncTools.SyncToolsCommand.PingTestWithLag);

        return string.Empty;
    }

    /// <summary>
    /// Console "pause" toggles: below timeScale 0.5 it sends StartGame, otherwise StopGame.
    /// </summary>
    public static object Pause(string[] args)
    {
        Singleton<NetworkManager>.instance.SendSyncCommand((Time.timeScale < 0.5f) ? Assets._Network.SyncTools.SyncToolsCommand.StartGame : Assets._Network.SyncTools.SyncToolsCommand.StopGame);

        return string.Empty;
    }

    /// <summary>
    /// An optional argument sets the frame rate and must be an integer; without one it goes back to
    /// 60.
    /// </summary>
    static object ChangeTargetFps(string[] args)
    {
        if (args.Length > 1)
        {
            Application.targetFrameRate = int.Parse(args[1]);
        }
        else
        {
            Application.targetFrameRate = 60;
        }

        return "Target FPS changet to" + Application.targetFrameRate;
    }

    /// <summary>
    /// Builds the payload for a sync command and raises it under the PingTest command event code,
    /// whatever the command. The timed commands use a target of now + 150 ms and are also applied
    /// locally at once through ReceiveSyncToolCommand, so the sender changes speed at the same
    /// moment as the others.
    /// </summary>
    public void SendSyncCommand(Assets._Network.SyncTools.SyncToolsCommand command, float speed = 1)
    {
        Hashtable data = null;

        switch (command)
        {
            case Assets._Network.SyncTools.SyncToolsCommand.SyncCheck:
                // The SyncTools snapshot gets the send time in key 0, which VerifyDelay reads and
                // removes on the receiving side.
                data = SyncTools.GetHashtable();
                data[0] = this.ServerTimeInMilliSeconds;
                data = new Hashtable { { (byte)command, data } };
                break;
            case Assets._Network.SyncTools.SyncToolsCommand.BreakGame:
            case Assets._Network.SyncTools.SyncToolsCommand.StopGame:
            case Assets._Network.SyncTools.SyncToolsCommand.ChangeSpeed:
            case Assets._Network.SyncTools.SyncToolsCommand.StartGame:
                {
                    data = new Hashtable { { 0, this.ServerTimeInMilliSeconds + 150 }, { 1, speed } };
                    data = new Hashtable { { (byte)command, data } };
                    this.ReceiveSyncToolCommand(data);
                }
                break;
            case Assets._Network.SyncTools.SyncToolsCommand.PingTest:
                {
                    Assets._Network.SyncTools.pingStartTime = Time.time;

                    data = new Hashtable { { (byte)command, true } };
                }
                break;

            case Assets._Network.SyncTools.SyncToolsCommand.PingTestWithLag:
                {
                    Assets._Network.SyncTools.pingStartTime = Time.time;
                    data = new Hashtable { { 0, this.ServerTimeInMilliSeconds } };
                    data = new Hashtable { { (byte)command, data } };
                }
                break;
        }
        if (this.photonInstance != null)
        {
            this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Actions.Lobby.CommandEvent.PingTest, data, true, 0);
        }
    }
    
    /// <summary>
    /// Sorts a copy, then returns the middle value, or the mean of the two middle values truncated
    /// to int. For example [3,1,2] gives 2 and [4,1,3,2] gives (2+3)/2 = 2.5, which becomes 2. It
    /// expects at least one value; with an empty sequence ElementAt is called with -1 and throws.
    /// </summary>
    public static int Median(IEnumerable<int> list)
    {
        List<int> numbers = list.OrderBy(number => number).ToList();
        int numberCount = numbers.Count;
        double median;
        if ((numberCount % 2) == 0)
        {
            int halfIndex = numberCount / 2;
            median = (numbers.ElementAt(halfIndex - 1) + numbers.ElementAt(halfIndex)) / 2.0f;
        }
        else
        {
            // For an odd count the half is rounded away from zero, so 5 gives 2.5, then 3, then
            // index 2, the middle element.
            double halfIndex = (double)numberCount / 2;
            halfIndex = System.Math.Round(halfIndex, MidpointRounding.AwayFromZero);
            median = numbers.ElementAt((int)halfIndex - 1);
        }
        return (int)median;
    }

    /// <summary>
    /// Console "lerp": with no argument it shows the current lag. An argument of 0 turns forceLerp
    /// off and keeps the lag value; any other number turns forceLerp on and sets the lag in ms.
    /// </summary>
    static object Lerp(string[] args)
    {
        if (args.Count() == 1)
        {
            return "Interpolation lag: " + InterpolationTimeLagInMilliseconds.ToString() + "ms";
        }
        var num = Convert.ToInt32(args[1]);
        if (num == 0)
        {
            forceLerp = false;
        }
        else
        {
            forceLerp = true;
            InterpolationTimeLagInMilliseconds = num;
        }

        return "Interpolation lag set to: " + InterpolationTimeLagInMilliseconds.ToString() + "ms";
    }

    public void SendPlayerReconnectEvent()
    {
        this.photonInstance.loadBalancingPeer.OpRaiseEvent((byte)Assets._Network.Codes.GameEvent.PlayerReconnect, null, true, Channel.Reliable, EventCaching.DoNotCache, ReceiverGroup.Others);
    }

    /// <summary>
    /// Routes each entity entry to its slave controller. An entity not known here is spawned only
    /// when the entry has NewEntity set; any other unknown entry is dropped. Each entry has its own
    /// try, so one bad entry is logged and the rest of the packet is still applied.
    /// </summary>
    public void ProccesPropertiesPacket(Assets._Network.PropertiesPacket packet)
    {
        foreach (Hashtable dataS in packet)
        {
            try
            {
                int entityId = (int)dataS[(byte)Assets._Network.Codes.EntityProperty.ID];
                // Entities mastered locally do not have a slave controller, so the cast gives null
                // and their entries fall through to the NewEntity check.
                EntitySlaveController controller = Singleton<EntityManager>.instance.GetController(entityId) as EntitySlaveController;
                if (controller != null)
                {
                    controller.UpdateQueues(dataS, packet.ContainsAllEntities);
                }
                else if (dataS.ContainsKey((byte)Assets._Network.Codes.EntityProperty.NewEntity) && (bool)dataS[(byte)Assets._Network.Codes.EntityProperty.NewEntity])
                {
                    Singleton<EntityManager>.instance.SpawnEntity(dataS);
                }
            }
            catch (Exception e)
            {
                Assets._Debug.DebugManager.LogError(e.ToString());
            }
        }
    }

    /// <summary>
    /// Logs which property keys arrived for an entity, each key shown by its EntityProperty name.
    /// </summary>
    private static void PrintProperties(Hashtable dataS, int entityId)
    {
        string keys = string.Empty;
        foreach (byte key in dataS.Keys)
        {
            keys += ((Assets._Network.Codes.EntityProperty)key).ToString() + "|";
        }
        Debug.LogWarning("[Network] Entity ID: " + entityId.ToString() + ", recieved properties: " + keys);
    }

    #region JSONReplay
    private ReplayDeSerializer replayDeSerializer;

    /// <summary>
    /// Console "replay": exactly one argument is used as the match id; otherwise an empty id is
    /// passed, and the playback starts without delay.
    /// </summary>
    public static object PlayReaplay(string[] args)
    {
        Singleton<NetworkManager>.instance.StartCoroutine(Singleton<NetworkManager>.instance.ReplayInitialization(args.Length == 2 ? args[1] : String.Empty ,0));
        return string.Empty;
    }

    /// <summary>
    /// Waits 5 seconds before the replay starts.
    /// </summary>
    public void ViewReplay(string matchID)
    {
        Debug.Log("Playing replay from link");
        this.StartCoroutine(ReplayInitialization(matchID, 5));
    }

    /// <summary>
    /// Switches to offline playback: it marks the client as single player, creates a local
    /// PlayerInfo, disconnects from Photon and loads the match's replay. If anything fails in that
    /// step, multiplayer is restored and nothing more happens. After one frame it sets the map and
    /// roster from the replay, marks the viewer as a West spectator and starts loading; playback
    /// begins from OnGameStartForReplay.
    /// </summary>
    private IEnumerator ReplayInitialization(string matchID, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        try
        {
            this.isMultiplayer = false; // here to handle actions
            this.PlayerInfo = new Assets._Client.PlayerInfo(Singleton<PlayerManager>.instance.name, BuildInfo.instance.FullVersion);
            if (this.photonInstance != null)
            {
                this.photonInstance.Disconnect();
            }
            this.replayDeSerializer = ReplayDeSerializer.GetReplayDeSerializer(string.Empty, matchID);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            this.isMultiplayer = true;
            yield break;
        }
        yield return 0;
        PersistentSingleton<GUIManager>.instance.SelectedMap = this.replayDeSerializer.MapAsset;
        PersistentSingleton<GUIManager>.instance.SelectedMapType = this.replayDeSerializer.MapType;
        Singleton<PlayerManager>.instance.PlayersInRoomOnStart = this.replayDeSerializer.Players;
        // Assigns the field directly, so reconnecting and the Photon player's spectator flag stay
        // as they are.
        this.spectator = true;
        this.LocalPlayer.Team = Assets._Client.Team.West;
        Singleton<Assets.game.GameManager>.instance.onGameStartEvent += OnGameStartForReplay;
        // The match id must parse as a 64-bit integer.
        Singleton<Assets.game.GameManager>.instance.matchId = Int64.Parse(matchID);
        GameStateManager.GoToState(GameStateType.LoadingGame);
    }

    private void OnGameStartForReplay()
    {
        this.StartCoroutine(this.ReplayCorutine());
    }

    /// <summary>
    /// Plays recorded packets against the local clock: in offline mode ServerTimeInMilliSeconds is
    /// scaled Time.time, so it follows the replay's own speed. For example, a game started at 12 s
    /// gives localStartTime 12000, and at 15000 ms every packet recorded at or before 3000 ms is
    /// applied in that frame. Reaching the end shows the recorded winner; a read failure reports
    /// ReplayDownloadingError. Both restore timeScale 1.
    /// </summary>
    private IEnumerator ReplayCorutine()
    {
        int localStartTime = (int)(Singleton<Assets.game.GameManager>.instance.GameStartTime * 1000);
        // Loads the first packet, so LastPropertiesPacket exists before the loop reads it.
        this.replayDeSerializer.GetNewPropertiesPacket();
        while (true)
        {
            int timeSinceStartGame = ServerTimeInMilliSeconds - localStartTime;
            while (this.replayDeSerializer.LastPropertiesPacket.ServerTime <= timeSinceStartGame)
            {
                // Moves the recorded time onto the local timeline before the packet is applied.
                this.replayDeSerializer.LastPropertiesPacket.ServerTime += localStartTime;

                if (this.replayDeSerializer.LastPropertiesPacket.bundleData != null)
                {
                    Singleton<BundleManager>.instance.UpdateProperties(this.replayDeSerializer.LastPropertiesPacket.bundleData);
                }
                this.ProccesPropertiesPacket(this.replayDeSerializer.LastPropertiesPacket);
                try
                {
                    PropertiesPacket p = this.replayDeSerializer.GetNewPropertiesPacket();
                    if (p == null)
                    {
                        Time.timeScale = 1;
                        Singleton<Assets.game.GameManager>.instance.ShowWinner(this.replayDeSerializer.WinnerTeam, -1, -1);
                        yield break;
                    }
                }
                catch (Exception)
                {
                    Time.timeScale = 1;
                    if (this.DisconnectCallback != null)
                    {
                        this.DisconnectCallback(Codes.Errors.ReplayDownloadingError);
                    }
                    yield break;
                }
            }
            yield return 0;
        }
    }
    #endregion

    #region PingSending
    WaitForSeconds intervalpingsending = new WaitForSeconds(1f);

    /// <summary>
    /// While joined to a room, copies the measured lag into the local player's PingValue every
    /// second so others can see it; the loop ends when the client leaves the Joined state.
    /// </summary>
    private IEnumerator SendPing()
    {
        while (photonInstance.State == Assets._Network.Photon.LoadbalancingApi.ClientState.Joined)
        {
            photonInstance.LocalPlayer.PingValue = Lag;
            yield return intervalpingsending;
        }
    }
    #endregion

    #region Debug/Log
    private void onQuickGameClientDebugReturn(DebugLevel level, string message)
    {
        Assets._Debug.DebugManager.Log("[MM] " + level.ToString() + ": " + message);
    }

    /// <summary>
    /// Disconnected ends the session with HeadlessError. Interrupted while in a room shows the
    /// disruption popup. Any change away from Interrupted starts the recovery in
    /// HidePopupAndResync.
    /// </summary>
    private void OnStatusChanged(Codes.ConnectionQuality status, Codes.ConnectionQuality prevStatus)
    {
        if (status == Codes.ConnectionQuality.Disconnected)
        {
            this.FireDisconnectEvent(Assets._Network.Codes.Errors.HeadlessError);
        }
        else if (status == Codes.ConnectionQuality.Interrupted && this.lobby.IsInRoom)
        {
            _GUI._Daikon.Popup.UIPopup.instance.Show(_GUI._Daikon.Popup.UIPopup.PopupType.CONNECTION_DISRUPTED, null, false, false);
        }
        else if (prevStatus == Codes.ConnectionQuality.Interrupted)
        {
            this.StartCoroutine(this.HidePopupAndResync());
        }
    }

    /// <summary>
    /// Waits 2 s for the link to settle, fetches a fresh server timestamp, then hides the popup a
    /// second later.
    /// </summary>
    private IEnumerator HidePopupAndResync()
    {
        yield return new WaitForSeconds(2);
        this.ResyncServerTime();
        yield return new WaitForSeconds(1);
        _GUI._Daikon.Popup.UIPopup.instance.Hide();
    }

    private void OnGamestateChanged(GameStateType type)
    {
    }
        #region Timing
    /// <summary>
    /// Read by the background thread and reset by LateUpdate on the main thread, so both take the
    /// same lock on the stopwatch.
    /// </summary>
    private double MillisSinceLastUpdate
    {
        get
        {
            lock (_stopwatch)
            {
                return _stopwatch.ElapsedMilliseconds;
            }
        }
    }

    private void ResetMillisSinceLastUpdate()
    {
        lock (_stopwatch)
        {
            _stopwatch.Reset();
            _stopwatch.Start();
        }
    }

    /// <summary>
    /// Started at construction, so the 200 ms check in PhotonBkgService already has a reference
    /// before the first LateUpdate.
    /// </summary>
    private readonly System.Diagnostics.Stopwatch _stopwatch = System.Diagnostics.Stopwatch.StartNew();

    private static readonly DateTime Jan1St2014 = new DateTime(2014, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Seconds as a double since the fixed UTC epoch in Jan1St2014, independent of Unity time and
    /// of the Photon clock.
    /// </summary>
    public static double CurrentTime
    {
        get { return (DateTime.UtcNow - Jan1St2014).TotalSeconds; }
    }
        #endregion
    /// <summary>
    /// Unsubscribes from every source this component hooked, disposes any replay recording still in
    /// progress and disconnects Photon. Interrupting the keep-alive thread wakes it from Sleep with
    /// an exception, which ends its loop.
    /// </summary>
    protected override void OnDestroy()
    {
        if (PersistentSingleton<GameStateManager>.instance != null)
        {
            PersistentSingleton<GameStateManager>.instance.onStateChanged -= OnGamestateChanged;
        }
        if (MatchmakingClient.QuickGameClient.Instance != null)
        {
            MatchmakingClient.QuickGameClient.Instance.OnDebugReturn -= this.onQuickGameClientDebugReturn;
        }
        if (connectionQuality != null)
        {
            connectionQuality.StatusChanged -= OnStatusChanged;
        }

        if (Singleton<Assets.game.GameManager>.instance != null)
        {
            Singleton<Assets.game.GameManager>.instance.onGameStartEvent -= OnGameStartForReplay;
        }

        if (replaySerializer != null)
        {
            replaySerializer.Dispose();
        }

        if (this.photonInstance != null)
        {
            this.photonInstance.Disconnect();
        }

        if (this.photonBackGroundService != null)
        {
            this.photonBackGroundService.Interrupt();
        }

        base.OnDestroy();
    }
    #endregion
}
