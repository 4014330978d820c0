// Stand-in for the Photon LoadBalancing API (the game's copy, namespace
// Assets._Network.Photon.LoadbalancingApi): the codes of its operations, events, parameters and
// errors, and the peer that builds its operations. Written from the game's calls; see README.md.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;

namespace Assets._Network.Photon.LoadbalancingApi
{
    public enum ErrorCode : short
    {
        Ok = 0,
        OperationNotAllowedInCurrentState = -3,
        InvalidOperationCode = -2,
        InternalServerError = -1,
        InvalidAuthentication = 32767,
        GameIdAlreadyExists = 32766,
        GameFull = 32765,
        GameClosed = 32764,
        GameDoesNotExist = 32758
    }

    public class OperationCode
    {
        public const byte Authenticate = 230;
        public const byte JoinLobby = 229;
        public const byte LeaveLobby = 228;
        public const byte CreateGame = 227;
        public const byte JoinGame = 226;
        public const byte JoinRandomGame = 225;
        public const byte Leave = 254;
        public const byte RaiseEvent = 253;
        public const byte SetProperties = 252;
    }

    public class EventCode
    {
        public const byte GameList = 230;
        public const byte GameListUpdate = 229;
        public const byte Join = 255;
        public const byte Leave = 254;
        public const byte PropertiesChanged = 253;
    }

    public class ParameterCode
    {
        public const byte RoomName = 255;
        public const byte ActorNr = 254;
        public const byte TargetActorNr = 253;
        public const byte ActorList = 252;
        public const byte Properties = 251;
        public const byte PlayerProperties = 249;
        public const byte GameProperties = 248;
        public const byte Cache = 247;
        public const byte ReceiverGroup = 246;
        public const byte Data = 245;
        public const byte Code = 244;
        public const byte Address = 230;
        public const byte GameList = 222;
    }

    /// <summary>
    /// Byte keys of the room properties the server itself reads; all other room properties are the
    /// game's own (string keys).
    /// </summary>
    public class GamePropertyKey
    {
        public const byte MaxPlayers = 255;
        public const byte IsVisible = 254;
        public const byte IsOpen = 253;
        public const byte PlayerCount = 252;
        public const byte Removed = 251;
        public const byte PropsListedInLobby = 250;
    }

    public class LoadBalancingPeer : PhotonPeer
    {
        public LoadBalancingPeer(IPhotonPeerListener listener) : base(listener)
        {
        }

        public virtual bool OpJoinLobby()
        {
            return OpCustom(OperationCode.JoinLobby, new Dictionary<byte, object>(), true, 0);
        }

        public virtual bool OpLeaveLobby()
        {
            return OpCustom(OperationCode.LeaveLobby, new Dictionary<byte, object>(), true, 0);
        }

        public virtual bool OpRaiseEvent(byte eventCode, Hashtable evData, bool sendReliable, byte channelId)
        {
            return OpRaiseEvent(eventCode, evData, sendReliable, channelId, EventCaching.DoNotCache, ReceiverGroup.Others);
        }

        public virtual bool OpRaiseEvent(byte eventCode, Hashtable evData, bool sendReliable, byte channelId, int[] targetActors)
        {
            return OpRaiseEvent(eventCode, evData, sendReliable, channelId, targetActors, EventCaching.DoNotCache);
        }

        /// <summary>
        /// Sends the event to the listed actors only.
        /// </summary>
        public virtual bool OpRaiseEvent(byte eventCode, Hashtable evData, bool sendReliable, byte channelId, int[] targetActors, EventCaching eventCaching)
        {
            Dictionary<byte, object> parameters = RaiseEventParameters(eventCode, evData, eventCaching);
            parameters[ParameterCode.ActorList] = targetActors;
            return OpCustom(OperationCode.RaiseEvent, parameters, sendReliable, channelId);
        }

        public virtual bool OpRaiseEvent(byte eventCode, Hashtable evData, bool sendReliable, byte channelId, EventCaching cache, ReceiverGroup receivers)
        {
            Dictionary<byte, object> parameters = RaiseEventParameters(eventCode, evData, cache);
            parameters[ParameterCode.ReceiverGroup] = (byte)receivers;
            return OpCustom(OperationCode.RaiseEvent, parameters, sendReliable, channelId);
        }

        /// <summary>
        /// Authenticates with no parameters, unlike the Photon LoadBalancing API, whose
        /// OpAuthenticate sends the application id and version; here the application name only goes
        /// to PhotonPeer.Connect.
        /// </summary>
        internal bool OpAuthenticate()
        {
            return OpCustom(OperationCode.Authenticate, new Dictionary<byte, object>(), true, 0);
        }

        /// <summary>
        /// Create and join share one form: room name (none for a server-made name), the room
        /// properties and the joining player's properties.
        /// </summary>
        internal bool OpJoin(byte operationCode, string roomName, Hashtable gameProperties, Hashtable actorProperties)
        {
            var parameters = new Dictionary<byte, object>();
            parameters[ParameterCode.RoomName] = roomName;
            parameters[ParameterCode.GameProperties] = gameProperties;
            parameters[ParameterCode.PlayerProperties] = actorProperties;
            return OpCustom(operationCode, parameters, true, 0);
        }

        /// <summary>
        /// Actor 0 stands for the room's own properties.
        /// </summary>
        internal bool OpSetProperties(int actorNr, Hashtable properties)
        {
            var parameters = new Dictionary<byte, object>();
            parameters[ParameterCode.ActorNr] = actorNr;
            parameters[ParameterCode.Properties] = properties;
            return OpCustom(OperationCode.SetProperties, parameters, true, 0);
        }

        private static Dictionary<byte, object> RaiseEventParameters(byte eventCode, Hashtable evData, EventCaching cache)
        {
            var parameters = new Dictionary<byte, object>();
            parameters[ParameterCode.Code] = eventCode;
            parameters[ParameterCode.Data] = evData;
            parameters[ParameterCode.Cache] = (byte)cache;
            return parameters;
        }
    }
}
