/*
 * Drives a PhotonGame client between the master server, the lobby and rooms. Most entry points are
 * coroutines that poll the client state every retryInterval seconds until it is ready, then issue
 * Photon join or create operations. Properties chosen before joining a headless room are stored
 * and applied by the JoinRoomCallback handler registered in the constructor. That handler also
 * records the room name and game server address so that JoinLastRoom can rejoin. When no room can
 * be reached, the coroutines raise a NetworkManager disconnect event with an error code instead of
 * returning a result.
 */
using System;
using System.Collections;
using System.Linq;
using Assets._Debug;
using Assets._Manager;
using Assets._Network.Codes;
using Assets._Network.Delegates;
using Assets._Network.Photon;
using Assets._Network.Photon.LoadbalancingApi;
using Assets.maps;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;

namespace Assets._Network.Actions
{
    public class Lobby
    {
        /// <summary>
        /// Photon event codes of the room commands; PhotonGame.OnEvent reads them as GameEvent.Start and
        /// GameEvent.SyncTools.
        /// </summary>
        public enum CommandEvent : byte
        {
            StartGame = (byte)GameEvent.Start,
            PingTest = (byte)GameEvent.SyncTools
        }

        private PhotonGame photonInstance;
        /// <summary>
        /// Caps the attempts in ConnectToHeadless and SpectateGame. With 10 tries and a
        /// retryInterval of 0.5 s, either one gives up after about 5 s.
        /// </summary>
        private int maxRetrys = 10;
        private float retryInterval;
        /// <summary>
        /// Filled by the two headless-connect methods and cleared by the join callback once sent,
        /// so the properties apply to the next joined room only.
        /// </summary>
        private Hashtable propertiesToSetAfterJoiningRoom;
        private string lastRoomID;
        private string lastGameServerAddress;

        public Lobby(PhotonGame photonInstance, float retryInterval)
        {
            this.photonInstance = photonInstance;
            this.retryInterval = retryInterval;
            NetworkManager.instance.JoinRoomCallback += instance_JoinRoomCallback;
        }

        /// <summary>
        /// Only ConnectToFoundHeadless reads this static; ConnectToHeadless and CreateRoom use
        /// their own addBots parameter instead.
        /// </summary>
        public static bool addBots = true;

        void instance_JoinRoomCallback(object oSender, EventArgs oEventArgs)
        {
            // Recorded on every join, so JoinLastRoom always targets the most recent room; before
            // the first join both values are null.
            lastRoomID = photonInstance.currentPhotonRoom.Name;
            lastGameServerAddress = photonInstance.GameServerAddress;

            if (propertiesToSetAfterJoiningRoom != null)
            {
                photonInstance.OpSetPropertiesOfRoom(propertiesToSetAfterJoiningRoom);
                propertiesToSetAfterJoiningRoom = null;
            }
        } 

        public bool IsConnectedToMasterServer(bool tryConnect = false)
        {
            // IsInLobby is called with false here, so the two methods call each other at most one
            // level deep.
            if (photonInstance.State == ClientState.Authenticated || IsInLobby(false))
                return true;

            // A connect is started only from Disconnected or PeerCreated. In any other state, such
            // as mid-connect, it just returns false and the polling callers try again later.
            if (photonInstance.State == ClientState.Disconnected || photonInstance.State == ClientState.PeerCreated)
                photonInstance.Connect();

            return false;
        }

        public bool IsInLobby(bool tryConnect = false)
        {
            if (photonInstance.State == ClientState.JoinedLobby)
                return true;

            // With tryConnect, a client already on the master server is asked to join the lobby,
            // and this still returns false until the state reaches JoinedLobby.
            if (tryConnect && IsConnectedToMasterServer(true))
                photonInstance.loadBalancingPeer.OpJoinLobby();

            return false;
        }

        public bool IsInRoom
        {
            get
            {
                return photonInstance.State == ClientState.Joined;
            }
        }

        public bool IsDisconnected
        {
            get
            {
                return photonInstance.State == ClientState.Disconnected;
            }
        }

        public IEnumerator JoinLobby()
        {
            while (!IsConnectedToMasterServer(true))
                yield return new WaitForSeconds(retryInterval);

            if (!IsInLobby())
                photonInstance.loadBalancingPeer.OpJoinLobby();
        }

        public void LeaveLobby()
        {
            if (IsDisconnected)
                return;

            if (IsInLobby())
                photonInstance.loadBalancingPeer.OpLeaveLobby();
        }

        

        /// <summary>
        /// Rejoins through the game server address directly rather than searching the lobby again.
        /// </summary>
        public bool JoinLastRoom()
        {
            return JoinRoomOnGameServer(lastRoomID, lastGameServerAddress);
        }

        public bool JoinRoomOnGameServer(string name, string gameServerAddress)
        {
            return photonInstance.OpJoinRoomOnGameServer(name, gameServerAddress);
        }

        public IEnumerator JoinRoom(string name)
        {
            while (!IsConnectedToMasterServer(true))
                yield return new WaitForSeconds(retryInterval);

            photonInstance.OpJoinRoom(name);
        }

        /// <summary>
        /// Leaving is done by disconnecting the whole client. The result is true in every path, so
        /// callers cannot tell whether anything was left.
        /// </summary>
        public bool LeaveRoom()
        {
            if (IsDisconnected)
                return true;

            if (IsInRoom)
                photonInstance.Disconnect();

            return true;
        }

        /// <summary>
        /// Returns null while not yet in the lobby, after requesting to join it, so callers must
        /// poll. Candidate rooms are invisible and not running a game. The testroom debug option
        /// selects only the room named "TestRoom"; otherwise that room is excluded and the first
        /// other match wins.
        /// </summary>
        public Room GetEmptyRoom()
        {

            if (!IsInLobby(true))
                return null;

            if (DebugManager.options[DebugOption.testroom])
            {
                return
                    photonInstance.RoomInfoList.Values.Select(roomInfo => new Room(roomInfo))
                        .FirstOrDefault(
                            r =>
                                r.isVisible == false && r.IsGameRunning == false &&
                                r.idName == "TestRoom");
            }

            return
                photonInstance.RoomInfoList.Values.Select(roomInfo => new Room(roomInfo))
                    .FirstOrDefault(
                        r =>
                            r.isVisible == false && r.IsGameRunning == false &&
                            r.idName != "TestRoom");
        }

        /// <summary>
        /// Joins a room already chosen by matchmaking without polling the lobby. An unknown map
        /// name ends the coroutine silently.
        /// </summary>
        public IEnumerator ConnectToFoundHeadless(QuickgameData.RoomData data, bool isDev = false)
        {
            if (HeadlessMasterClient.IsRunning)
            {
                DebugManager.LogError("Headless cannot connect to headless");
                yield break;
            }

            Debug.Log("Connecting to matchmaking game");

            Map map = MapManager.instance.GetMap(data.Map);

            if (map != null)
            {
                byte maxPlayersInRoom = 0;

                // Capacities are 10, 14 and 7 plus one extra slot, so Map5x5 gives 15. Any other
                // map type stays at 0 and becomes 1. Key 255 is Photon's max-players room
                // property.
                if (map.mapType == MapType.Map3x3)
                    maxPlayersInRoom = 10;
                else if (map.mapType == MapType.Map5x5)
                    maxPlayersInRoom = 14;
                else if (map.mapType == MapType.Map3xEnv)
                    maxPlayersInRoom = 7; 

                maxPlayersInRoom++;


                propertiesToSetAfterJoiningRoom = new Hashtable
                {
                    {(byte) 255, maxPlayersInRoom},
                    {"Map", map.mapName},
                    {"MapType", map.mapType},
                    {"Tag", data.Tag},
                    {"AddBots", addBots},
                    {"Draft", DraftType.AllPick},
                    {"GameMode", map.gameMode}
                };


                // Without a server address the join goes through NetworkManager by name. With one,
                // a false return from the direct game-server join raises NetworkError at once.
                if (data.Server.IsEmptyOrNull())
                {
                    NetworkManager.instance.JoinRoom(data.Name);
                }
                else
                {
                    if (!JoinRoomOnGameServer(data.Name, data.Server))
                        NetworkManager.instance.FireDisconnectEvent(Errors.NetworkError);
                }
            }
        }

        public IEnumerator ConnectToHeadless(string roomName, Map map, bool addBots, DraftType draft, QuickgameData.RoomTag roomTag)
        {
            if (HeadlessMasterClient.IsRunning)
            {
                DebugManager.LogError("Headless cannot connect to headless");
                yield break;
            }

            Debug.Log("Connecting to headless");

            Room headlessRoom = null;
            // GetEmptyRoom is tried up to maxRetrys times with a wait after each miss. If it is
            // still null afterwards, the player gets NoHeadlessRooms instead of a join.
            for (int i = 0; i < maxRetrys; i++)
            {
                headlessRoom = GetEmptyRoom();

                if (headlessRoom != null)
                {
                    break;
                }

                yield return new WaitForSeconds(retryInterval);
            }
            byte maxPlayersInRoom = 0;

            if (map.mapType == MapType.Map3x3)
                maxPlayersInRoom = 10;
            else if (map.mapType == MapType.Map5x5)
                maxPlayersInRoom = 14;
            else if (map.mapType == MapType.Map3xEnv)
                maxPlayersInRoom = 7;

            maxPlayersInRoom++;

            if (headlessRoom != null)
            {
                // Unlike ConnectToFoundHeadless, this also sets DisplayName and uses the caller's
                // draft and bot choice.
                propertiesToSetAfterJoiningRoom = new Hashtable
                {
                    {(byte) 255, maxPlayersInRoom},
                    {"DisplayName", roomName},
                    {"Map", map.mapName},
                    {"MapType", map.mapType},
                    {"Tag", roomTag},
                    {"AddBots", addBots},
                    {"Draft", draft},
                    {"GameMode", map.gameMode}
                };

                NetworkManager.instance.JoinRoom(headlessRoom.idName);
            }
            else
            {
                NetworkManager.instance.FireDisconnectEvent(Errors.NoHeadlessRooms);
            }
        }

        public IEnumerator SpectateGame(long matchID = -1)
        {
            for (int i = 0; i < maxRetrys; i++)
            {
                // A matchID of -1 accepts any running game; otherwise only rooms whose matchID
                // matches count. The first room in the list is joined.
                var rooms = matchID == -1
                    ? NetworkManager.instance.GetRoomGamesCollection()
                    : NetworkManager.instance.GetRoomGamesCollection().Where(s => s.matchID == matchID).ToList();

                if (rooms.Count == 0)
                {
                    yield return new WaitForSeconds(retryInterval);
                }
                else
                {
                    // Spectator mode and the ConnectingRoom state are set one interval before the
                    // join request is sent. After maxRetrys empty checks the coroutine raises
                    // NetworkError instead.
                    NetworkManager.instance.Spectator = true;
                    GameStateManager.GoToState(GameStateType.ConnectingRoom, false);
                    Debug.Log("joinning " + rooms[0].matchID);
                    yield return new WaitForSeconds(retryInterval);
                    NetworkManager.instance.JoinRoom(rooms[0].idName);
                    yield break;
                }
            }

            NetworkManager.instance.FireDisconnectEvent(Errors.NetworkError);
        }

        [Obsolete(message: "Very old. Probably not working properly")]
        public IEnumerator QuickGame(Map map, DraftType draft)
        {
            while (!IsInLobby(true))
            {
                yield return new WaitForSeconds(retryInterval);
            }

            foreach (Room room in
                photonInstance.RoomInfoList.Values
                    .Select(info =>
                        new Room(info)))
            {
                // Skips full rooms, tagged rooms and rooms with a different map or draft.
                // OpJoinRoom is then retried on the first match until Photon accepts the request.
                if (room.PlayerCount == room.MaxPlayers
                    || room.tag != QuickgameData.RoomTag.None
                    || room.mapName != map.mapName
                    || room.draft != draft)
                    continue;

                while (!photonInstance.OpJoinRoom(room.idName))
                {
                    yield return new WaitForSeconds(retryInterval);
                }

                yield break;
            }

            Debug.Log("Trying headless");
            // The fallback steps the ConnectToHeadless enumerator by hand and yields each of its
            // values, so its waits run inside this coroutine.
            for (var e = ConnectToHeadless(string.Empty, map, true, draft, QuickgameData.RoomTag.None); e.MoveNext(); )
            {
                yield return e.Current;
            }
        }

        public IEnumerator CreateRoom(string roomName, Map map, QuickgameData.RoomTag roomTag, bool addBots, DraftType draft)
        {
            while (!IsConnectedToMasterServer(true))
                yield return new WaitForSeconds(retryInterval);

            // CreateRoomMethod returns true when already in a room, which also ends this loop. A
            // false result from OpCreateRoom waits and tries again.
            while (!CreateRoomMethod(roomName, map, roomTag, addBots, draft))
                yield return new WaitForSeconds(retryInterval);
        }

        private bool CreateRoomMethod(string roomName, Map map, QuickgameData.RoomTag roomTag, bool addBots, DraftType draft)
        {
            if (IsInRoom)
            {
                Debug.LogError(string.Format("ERR[NET]: Already in a room: {0}", photonInstance.currentPhotonRoom.Name));
                return true;
            }

            Hashtable roomProperties;

            roomProperties = new Hashtable()
            {
                { "Map", map.mapName },
                { "MapType", map.mapType },
                { "Tag", roomTag },
                { "SpecCount", 0 },
                { "MatchID", -1L },
                { "RoomState", QuickgameData.RoomState.Open },
                { "AddBots", addBots },                
                { "Draft", draft },
                { "Branch", "default8"},

                { "GameMode", map.gameMode},
                { "GUID", HeadlessMasterClient.gameServerGuid.ToByteArray()}
            };

           // These names are the properties exposed to the lobby list. DisplayName and Server are
           // listed but not set here. AddBots and GUID are set but not listed, so they are seen
           // only inside the room.
           string[] lobbyPropertiesArray = {
                "Map",
                "MapType",
                "Tag",
                "SpecCount",
                "Draft",
                "MatchID",
                "RoomState",
                "DisplayName",
                "Branch",

                "GameMode",
                "Server"
            };

            Debug.Log(string.Format("INFO[NET]: Creating room: {0}", roomName));

            return photonInstance.OpCreateRoom(roomName, true, true, 10, roomProperties, lobbyPropertiesArray);
        }
    }
}
