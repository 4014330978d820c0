// Stand-in for the Photon LoadBalancing API (the game's copy, namespace
// Assets._Network.Photon.LoadbalancingApi): the client that connects to the master server, lists
// the lobby's rooms, creates and joins rooms and keeps the room's players and their properties.
// The game's players are a type parameter here (the game's Player is its own code, built from
// src/); src/Assets/_Network/Photon/LoadbalancingApi/LoadBalancingClient.cs makes it the
// LoadBalancingClient of the game's Player, from which PhotonGame derives. Written from the game's
// calls; see README.md.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Assets._Network.Photon.LoadbalancingApi
{
    public enum ClientState
    {
        PeerCreated,
        Connecting,
        Authenticated,
        JoinedLobby,
        Joining,
        Joined,
        Disconnecting,
        Disconnected
    }

    /// <summary>
    /// What a player uses of the client it belongs to.
    /// </summary>
    public interface ILoadBalancingClient
    {
        ClientState State { get; }

        bool OpSetPropertiesOfActor(int actorNr, Hashtable actorProperties);

        bool OpSetPropertiesOfRoom(Hashtable gameProperties);
    }

    /// <summary>
    /// Connect() reaches the master server at MasterServerAddress and authenticates
    /// (State Authenticated, then JoinedLobby with AutoJoinLobby). The room server of this stand-in
    /// is master and game server at once, so a room is joined on the same connection; its address
    /// comes back as GameServerAddress.
    /// </summary>
    public abstract class LoadBalancingClient<TPlayer> : IPhotonPeerListener, ILoadBalancingClient where TPlayer : PhotonPlayer
    {
        public LoadBalancingPeer loadBalancingPeer;

        public PhotonRoom<TPlayer> currentPhotonRoom;

        public Dictionary<string, RoomInfo> RoomInfoList = new Dictionary<string, RoomInfo>();

        /// <summary>
        /// A room to join once connected to GameServerAddress (OpJoinRoomOnGameServer).
        /// </summary>
        private string roomToJoinOnGameServer;

        private ClientState stateBeforeJoining;

        protected LoadBalancingClient()
        {
            loadBalancingPeer = new LoadBalancingPeer(this);
            AutoJoinLobby = true;
            State = ClientState.PeerCreated;
            LocalPlayer = CreatePlayer(string.Empty, -1, true, null);
            LocalPlayer.LoadBalancingClient = this;
        }

        /// <summary>
        /// Raised when creating or joining a room fails.
        /// </summary>
        public event Action onJoinToRoomFailed;

        public string AppId { get; set; }

        public string MasterServerAddress { get; set; }

        public string GameServerAddress { get; protected set; }

        public bool AutoJoinLobby { get; set; }

        public ClientState State { get; protected set; }

        public TPlayer LocalPlayer { get; private set; }

        public int RoomsCount
        {
            get { return RoomInfoList.Count; }
        }

        /// <summary>
        /// The local player's name; in a room the others get it as a property change.
        /// </summary>
        public string PlayerName
        {
            get { return LocalPlayer.name; }
            set
            {
                LocalPlayer.name = value;
                if (State == ClientState.Joined)
                {
                    OpSetPropertiesOfActor(LocalPlayer.actorID, new Hashtable { { ActorProperties.PlayerName, value } });
                }
            }
        }

        public bool Connect()
        {
            roomToJoinOnGameServer = null;
            if (!loadBalancingPeer.Connect(MasterServerAddress, AppId))
            {
                return false;
            }
            State = ClientState.Connecting;
            return true;
        }

        public void Disconnect()
        {
            roomToJoinOnGameServer = null;
            if (State != ClientState.Disconnected && State != ClientState.PeerCreated)
            {
                State = ClientState.Disconnecting;
                loadBalancingPeer.Disconnect();
            }
        }

        /// <summary>
        /// Creates a room (a null name lets the server choose one) and joins it.
        /// </summary>
        public bool OpCreateRoom(string roomName, bool isVisible, bool isOpen, byte maxPlayers, Hashtable customRoomProperties = null, string[] propsListedInLobby = null)
        {
            var gameProperties = new Hashtable();
            gameProperties.MergeStringKeys(customRoomProperties);
            gameProperties[GamePropertyKey.IsOpen] = isOpen;
            gameProperties[GamePropertyKey.IsVisible] = isVisible;
            gameProperties[GamePropertyKey.MaxPlayers] = maxPlayers;
            if (propsListedInLobby != null)
            {
                gameProperties[GamePropertyKey.PropsListedInLobby] = propsListedInLobby;
            }
            return Join(OperationCode.CreateGame, roomName, gameProperties);
        }

        public bool OpJoinRoom(string roomName)
        {
            return Join(OperationCode.JoinGame, roomName, null);
        }

        /// <summary>
        /// Joins a room on the given game server: at once when connected to it, else after
        /// (re)connecting there. False when the client is busy (connecting, joining or in a room).
        /// </summary>
        public bool OpJoinRoomOnGameServer(string roomName, string gameServerAddress)
        {
            if (State == ClientState.Authenticated || State == ClientState.JoinedLobby)
            {
                GameServerAddress = gameServerAddress;
                if (loadBalancingPeer.IsConnectedTo(gameServerAddress))
                {
                    return OpJoinRoom(roomName);
                }
                roomToJoinOnGameServer = roomName;
                State = ClientState.Disconnecting;
                loadBalancingPeer.Disconnect();
                return true;
            }
            if (State == ClientState.Disconnected || State == ClientState.PeerCreated)
            {
                GameServerAddress = gameServerAddress;
                return ConnectToGameServer(roomName);
            }
            return false;
        }

        /// <summary>
        /// Sends the properties and applies them here at once; the server passes them to the
        /// room's other players. PlayerPropertiesChanged tells of the changes the server passes on,
        /// not of this client's own.
        /// </summary>
        public bool OpSetPropertiesOfActor(int actorNr, Hashtable actorProperties)
        {
            bool sent = loadBalancingPeer.OpSetProperties(actorNr, actorProperties);
            TPlayer target = currentPhotonRoom != null ? currentPhotonRoom.GetPlayer(actorNr) : null;
            if (sent && target != null)
            {
                target.CacheProperties(actorProperties);
            }
            return sent;
        }

        public bool OpSetPropertiesOfRoom(Hashtable gameProperties)
        {
            bool sent = loadBalancingPeer.OpSetProperties(0, gameProperties);
            if (sent && currentPhotonRoom != null)
            {
                currentPhotonRoom.CacheProperties(gameProperties);
            }
            return sent;
        }

        protected internal abstract TPlayer CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties);

        public virtual void DebugReturn(DebugLevel level, string message)
        {
        }

        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            switch (statusCode)
            {
                case StatusCode.Connect:
                    loadBalancingPeer.OpAuthenticate();
                    break;
                case StatusCode.Disconnect:
                    State = ClientState.Disconnected;
                    currentPhotonRoom = null;
                    LocalPlayer.Room = null;
                    if (roomToJoinOnGameServer != null)
                    {
                        ConnectToGameServer(roomToJoinOnGameServer);
                    }
                    break;
                case StatusCode.ExceptionOnConnect:
                    DebugReturn(DebugLevel.ERROR, "No server answers at " + loadBalancingPeer.ServerAddress + ".");
                    if (roomToJoinOnGameServer != null)
                    {
                        roomToJoinOnGameServer = null;
                        JoinFailed();
                    }
                    break;
            }
        }

        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            bool ok = operationResponse.ReturnCode == (short)ErrorCode.Ok;
            if (!ok)
            {
                DebugReturn(DebugLevel.ERROR, operationResponse.ToStringFull());
            }
            switch (operationResponse.OperationCode)
            {
                case OperationCode.Authenticate:
                    if (!ok)
                    {
                        Disconnect();
                        break;
                    }
                    State = ClientState.Authenticated;
                    if (roomToJoinOnGameServer != null)
                    {
                        string roomName = roomToJoinOnGameServer;
                        roomToJoinOnGameServer = null;
                        OpJoinRoom(roomName);
                    }
                    else if (AutoJoinLobby)
                    {
                        loadBalancingPeer.OpJoinLobby();
                    }
                    break;
                case OperationCode.JoinLobby:
                    if (ok)
                    {
                        State = ClientState.JoinedLobby;
                    }
                    break;
                case OperationCode.LeaveLobby:
                    if (ok)
                    {
                        State = ClientState.Authenticated;
                    }
                    break;
                case OperationCode.CreateGame:
                case OperationCode.JoinGame:
                    if (ok)
                    {
                        EnterRoom(operationResponse);
                    }
                    else
                    {
                        State = stateBeforeJoining;
                        JoinFailed();
                    }
                    break;
            }
        }

        /// <summary>
        /// Keeps the lobby's room list, adds joining players to the room and applies property
        /// changes. A leaving player stays in the room: PhotonGame removes it once it has handled
        /// the leave.
        /// </summary>
        public virtual void OnEvent(EventData photonEvent)
        {
            switch (photonEvent.Code)
            {
                case EventCode.GameList:
                case EventCode.GameListUpdate:
                    if (photonEvent.Code == EventCode.GameList)
                    {
                        RoomInfoList.Clear();
                    }
                    foreach (System.Collections.DictionaryEntry room in (Hashtable)photonEvent[ParameterCode.GameList])
                    {
                        var info = new RoomInfo((string)room.Key, (Hashtable)room.Value);
                        if (info.Removed)
                        {
                            RoomInfoList.Remove(info.Name);
                        }
                        else
                        {
                            RoomInfoList[info.Name] = info;
                        }
                    }
                    break;
                case EventCode.Join:
                    {
                        int actorNr = (int)photonEvent[ParameterCode.ActorNr];
                        if (currentPhotonRoom != null && currentPhotonRoom.GetPlayer(actorNr) == null)
                        {
                            AddRemotePlayer(actorNr, (Hashtable)photonEvent[ParameterCode.PlayerProperties]);
                        }
                        break;
                    }
                case EventCode.PropertiesChanged:
                    {
                        if (currentPhotonRoom == null)
                        {
                            break;
                        }
                        int target = (int)photonEvent[ParameterCode.TargetActorNr];
                        var properties = (Hashtable)photonEvent[ParameterCode.Properties];
                        if (target == 0)
                        {
                            currentPhotonRoom.CacheProperties(properties);
                            break;
                        }
                        TPlayer player = currentPhotonRoom.GetPlayer(target);
                        if (player != null)
                        {
                            player.CacheProperties(properties);
                            currentPhotonRoom.OnPlayerPropertiesChanged();
                        }
                        break;
                    }
            }
        }

        private bool Join(byte operationCode, string roomName, Hashtable gameProperties)
        {
            if (!loadBalancingPeer.OpJoin(operationCode, roomName, gameProperties, LocalPlayer.AllProperties))
            {
                return false;
            }
            if (State != ClientState.Joining)
            {
                stateBeforeJoining = State;
                State = ClientState.Joining;
            }
            return true;
        }

        private bool ConnectToGameServer(string roomName)
        {
            roomToJoinOnGameServer = null;
            if (!loadBalancingPeer.Connect(GameServerAddress, AppId))
            {
                return false;
            }
            roomToJoinOnGameServer = roomName;
            State = ClientState.Connecting;
            return true;
        }

        /// <summary>
        /// The join response holds the local actor number, the room's properties and every
        /// player's properties by actor number.
        /// </summary>
        private void EnterRoom(OperationResponse response)
        {
            GameServerAddress = (string)response[ParameterCode.Address];
            var room = new PhotonRoom<TPlayer>((string)response[ParameterCode.RoomName], (Hashtable)response[ParameterCode.GameProperties], this);
            currentPhotonRoom = room;
            SetLocalActorNr((int)response[ParameterCode.ActorNr]);
            room.AddPlayer(LocalPlayer);
            foreach (System.Collections.DictionaryEntry actor in (Hashtable)response[ParameterCode.PlayerProperties])
            {
                if ((int)actor.Key != LocalPlayer.actorID)
                {
                    AddRemotePlayer((int)actor.Key, (Hashtable)actor.Value);
                }
            }
            State = ClientState.Joined;
        }

        /// <summary>
        /// The client of the game's Player overrides this: Player hides ChangeLocalID to keep its
        /// own ID in step.
        /// </summary>
        internal virtual void SetLocalActorNr(int actorNr)
        {
            LocalPlayer.ChangeLocalID(actorNr);
        }

        private void AddRemotePlayer(int actorNr, Hashtable properties)
        {
            string actorName = properties != null ? properties[ActorProperties.PlayerName] as string : null;
            currentPhotonRoom.AddPlayer(CreatePlayer(actorName ?? string.Empty, actorNr, false, properties));
        }

        private void JoinFailed()
        {
            if (onJoinToRoomFailed != null)
            {
                onJoinToRoomFailed();
            }
        }
    }
}
