// Stand-in for the Photon server the game connects to (a LoadBalancing master and game server in
// one, not rebuilt): a plain room server inside the game's process, reached by a PhotonPeer that
// connects to a loopback address (one server per port, 5055 when none is given). It keeps the rooms
// with their properties and players, answers authenticate, lobby, create, join and property
// operations, and passes raised events to their receivers. It never calls the game's
// custom-type serialisers: those values travel on as the sender wrote them. See README.md.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Assets._Network.Photon.LoadbalancingApi;
using ExitGames.Client.Photon.Lite;

namespace ExitGames.Client.Photon
{
    internal sealed class RoomServer
    {
        private const int DefaultPort = 5055;
        private static readonly Dictionary<int, RoomServer> servers = new Dictionary<int, RoomServer>();

        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private readonly List<Connection> connections = new List<Connection>();

        internal sealed class Connection
        {
            internal RoomServer Server;
            internal PhotonPeer Peer;
            internal string Address;
            internal Room Room;
            internal int ActorNr;
            internal bool InLobby;

            internal void Receive(byte[] request, int sentTime)
            {
                Server.Process(this, request, sentTime);
            }

            internal void Close()
            {
                Server.Close(this);
            }
        }

        internal sealed class Room
        {
            public string Name;
            public byte MaxPlayers;
            public bool IsOpen = true;
            public bool IsVisible = true;
            public string[] LobbyKeys = new string[0];
            public Hashtable Properties = new Hashtable();
            public SortedDictionary<int, Actor> Actors = new SortedDictionary<int, Actor>();
            public int LastActorNr;
            public List<CachedEvent> Cache = new List<CachedEvent>();
        }

        internal sealed class Actor
        {
            public int Nr;
            public Connection Connection;
            public Hashtable Properties;
        }

        internal sealed class CachedEvent
        {
            public int ActorNr;
            public byte Code;
            public byte[] Message;
        }

        internal int Time
        {
            get { return (int)clock.ElapsedMilliseconds; }
        }

        /// <summary>
        /// The server at a loopback address ("localhost", "127.0.0.1", "[::1]", with or without a
        /// port), or at the one UnityEngine.PlayerLoop.hosts points the address at; null for any
        /// other address.
        /// </summary>
        internal static RoomServer Find(string address)
        {
            Uri uri;
            IPAddress ip;
            string local;
            if (address != null && UnityEngine.PlayerLoop.hosts.TryGetValue(address, out local))
            {
                address = local;
            }
            if (string.IsNullOrEmpty(address) || !Uri.TryCreate("udp://" + address, UriKind.Absolute, out uri)
                || !(uri.IsLoopback || (IPAddress.TryParse(uri.DnsSafeHost, out ip) && IPAddress.IsLoopback(ip))))
            {
                return null;
            }
            int port = uri.Port > 0 ? uri.Port : DefaultPort;
            lock (servers)
            {
                RoomServer server;
                if (!servers.TryGetValue(port, out server))
                {
                    servers[port] = server = new RoomServer();
                }
                return server;
            }
        }

        internal Connection Connect(PhotonPeer peer, string address)
        {
            lock (this)
            {
                var connection = new Connection { Server = this, Peer = peer, Address = address };
                connections.Add(connection);
                return connection;
            }
        }

        private void Close(Connection connection)
        {
            lock (this)
            {
                if (connections.Remove(connection))
                {
                    Leave(connection);
                }
            }
        }

        private void Process(Connection connection, byte[] request, int sentTime)
        {
            lock (this)
            {
                if (!connections.Contains(connection))
                {
                    return;
                }
                var reader = new BinaryReader(new MemoryStream(request));
                byte operationCode = reader.ReadByte();
                var parameters = (Dictionary<byte, object>)Protocol.Read(reader, false);
                var responder = new Responder { Connection = connection, OperationCode = operationCode, SentTime = sentTime };
                switch (operationCode)
                {
                    // Authentication always answers Ok and reads no parameter, so a wrong or
                    // missing app id, version or user id still succeeds here, unlike the Photon
                    // server, which checks them before letting the client on.
                    case OperationCode.Authenticate:
                        responder.Send(ErrorCode.Ok);
                        break;
                    case OperationCode.JoinLobby:
                        connection.InLobby = true;
                        responder.Send(ErrorCode.Ok);
                        var list = new Hashtable();
                        foreach (Room room in rooms.Values.Where(room => room.IsVisible))
                        {
                            list[room.Name] = LobbyProperties(room);
                        }
                        connection.Peer.Receive(EventMessage(EventCode.GameList, new Dictionary<byte, object> { { ParameterCode.GameList, list } }), sentTime);
                        break;
                    case OperationCode.LeaveLobby:
                        connection.InLobby = false;
                        responder.Send(ErrorCode.Ok);
                        break;
                    case OperationCode.CreateGame:
                    case OperationCode.JoinGame:
                        JoinRoom(responder, parameters);
                        break;
                    case OperationCode.SetProperties:
                        SetProperties(responder, parameters);
                        break;
                    case OperationCode.RaiseEvent:
                        RaiseEvent(responder, parameters);
                        break;
                    // Operations this stub does not serve land here and get InvalidOperationCode,
                    // among them joining a random room and leaving a room while staying connected,
                    // which the Photon server handles; a player leaves a room here only when its
                    // connection closes.
                    default:
                        responder.Send(ErrorCode.InvalidOperationCode, "Unknown operation " + operationCode + ".");
                        break;
                }
            }
        }

        private void JoinRoom(Responder responder, Dictionary<byte, object> parameters)
        {
            Connection connection = responder.Connection;
            if (connection.Room != null)
            {
                responder.Send(ErrorCode.OperationNotAllowedInCurrentState, "Already in room " + connection.Room.Name + ".");
                return;
            }
            var roomName = Get(parameters, ParameterCode.RoomName) as string;
            var gameProperties = Get(parameters, ParameterCode.GameProperties) as Hashtable;
            Room room;
            if (responder.OperationCode == OperationCode.CreateGame)
            {
                roomName = roomName ?? Guid.NewGuid().ToString();
                if (rooms.ContainsKey(roomName))
                {
                    responder.Send(ErrorCode.GameIdAlreadyExists, "Room " + roomName + " exists.");
                    return;
                }
                room = new Room { Name = roomName };
                SetRoomProperties(room, gameProperties);
                rooms[roomName] = room;
            }
            else
            {
                if (roomName == null || !rooms.TryGetValue(roomName, out room))
                {
                    responder.Send(ErrorCode.GameDoesNotExist, "No room " + roomName + ".");
                    return;
                }
                if (!room.IsOpen || IsFull(room))
                {
                    responder.Send(room.IsOpen ? ErrorCode.GameFull : ErrorCode.GameClosed, "Room " + roomName + " is full or closed.");
                    return;
                }
            }

            var actor = new Actor { Nr = ++room.LastActorNr, Connection = connection };
            actor.Properties = Get(parameters, ParameterCode.PlayerProperties) as Hashtable ?? new Hashtable();
            room.Actors[actor.Nr] = actor;
            connection.Room = room;
            connection.ActorNr = actor.Nr;
            connection.InLobby = false;

            var players = new Hashtable();
            foreach (Actor member in room.Actors.Values)
            {
                players[member.Nr] = member.Properties;
            }
            // The address in the response is the one the client already connected to, because this
            // single server plays both master and game server; a Photon master server instead
            // answers create and join with the address of a separate game server for the client to
            // connect to next.
            responder.Send(ErrorCode.Ok, string.Empty, new Dictionary<byte, object>
            {
                { ParameterCode.RoomName, room.Name },
                { ParameterCode.ActorNr, actor.Nr },
                { ParameterCode.GameProperties, RoomProperties(room) },
                { ParameterCode.PlayerProperties, players },
                { ParameterCode.Address, connection.Address }
            });
            SendEvent(room.Actors.Values, EventCode.Join, new Dictionary<byte, object>
            {
                { ParameterCode.ActorNr, actor.Nr },
                { ParameterCode.PlayerProperties, actor.Properties }
            });
            foreach (CachedEvent cached in room.Cache)
            {
                connection.Peer.Receive(cached.Message, responder.SentTime);
            }
            UpdateLobbies(room);
        }

        /// <summary>
        /// Actor 0 (or none) sets the room's properties; a null value removes a property. The
        /// room's other players get the change as an event.
        /// </summary>
        private void SetProperties(Responder responder, Dictionary<byte, object> parameters)
        {
            Room room = responder.Connection.Room;
            // Expected values sent with the change are never read, so the update is applied
            // whatever the current values are, unlike the Photon server, which refuses the change
            // when they do not match.
            var properties = Get(parameters, ParameterCode.Properties) as Hashtable;
            int target = Get(parameters, ParameterCode.ActorNr) as int? ?? 0;
            Actor actor = null;
            if (room == null || properties == null || (target != 0 && !room.Actors.TryGetValue(target, out actor)))
            {
                responder.Send(ErrorCode.OperationNotAllowedInCurrentState, "No room, properties or actor " + target + ".");
                return;
            }
            if (actor == null)
            {
                SetRoomProperties(room, properties);
            }
            else
            {
                actor.Properties.Merge(properties);
                actor.Properties.StripKeysWithNullValues();
            }
            responder.Send(ErrorCode.Ok);
            SendEvent(room.Actors.Values.Where(other => other.Nr != responder.Connection.ActorNr), EventCode.PropertiesChanged, new Dictionary<byte, object>
            {
                { ParameterCode.TargetActorNr, target },
                { ParameterCode.Properties, properties },
                { ParameterCode.ActorNr, responder.Connection.ActorNr }
            });
            if (actor == null)
            {
                UpdateLobbies(room);
            }
        }

        /// <summary>
        /// Sends the event to the listed actors, else to the receiver group; ReplaceCache keeps it
        /// for those who join later. A raised event has no response.
        /// </summary>
        private void RaiseEvent(Responder responder, Dictionary<byte, object> parameters)
        {
            Connection connection = responder.Connection;
            Room room = connection.Room;
            if (room == null)
            {
                responder.Send(ErrorCode.OperationNotAllowedInCurrentState, "Not in a room.");
                return;
            }
            byte code = (byte)parameters[ParameterCode.Code];
            var targetActors = Get(parameters, ParameterCode.ActorList) as int[];
            IEnumerable<Actor> receivers;
            if (targetActors != null)
            {
                receivers = room.Actors.Values.Where(actor => targetActors.Contains(actor.Nr));
            }
            else
            {
                switch ((ReceiverGroup)(byte)(Get(parameters, ParameterCode.ReceiverGroup) ?? (byte)ReceiverGroup.Others))
                {
                    case ReceiverGroup.All:
                        receivers = room.Actors.Values;
                        break;
                    case ReceiverGroup.MasterClient:
                        receivers = room.Actors.Values.Take(1);
                        break;
                    default:
                        receivers = room.Actors.Values.Where(actor => actor.Nr != connection.ActorNr);
                        break;
                }
            }
            byte[] message = SendEvent(receivers, code, new Dictionary<byte, object>
            {
                { ParameterCode.Data, Get(parameters, ParameterCode.Data) },
                { ParameterCode.ActorNr, connection.ActorNr }
            });
            // Only ReplaceCache keeps the event, and every other caching option acts like
            // DoNotCache here, whereas the Photon server also adds to the room cache and removes
            // from it for the other options.
            if ((EventCaching)(byte)(Get(parameters, ParameterCode.Cache) ?? (byte)EventCaching.DoNotCache) == EventCaching.ReplaceCache)
            {
                room.Cache.RemoveAll(cached => cached.ActorNr == connection.ActorNr && cached.Code == code);
                room.Cache.Add(new CachedEvent { ActorNr = connection.ActorNr, Code = code, Message = message });
            }
        }

        /// <summary>
        /// The actor leaves its room with its cached events; the others get a leave event, and an
        /// empty room is closed.
        /// </summary>
        private void Leave(Connection connection)
        {
            Room room = connection.Room;
            if (room == null)
            {
                return;
            }
            room.Actors.Remove(connection.ActorNr);
            room.Cache.RemoveAll(cached => cached.ActorNr == connection.ActorNr);
            connection.Room = null;
            if (room.Actors.Count == 0)
            {
                rooms.Remove(room.Name);
            }
            else
            {
                SendEvent(room.Actors.Values, EventCode.Leave, new Dictionary<byte, object>
                {
                    { ParameterCode.ActorNr, connection.ActorNr }
                });
            }
            UpdateLobbies(room);
        }

        private void UpdateLobbies(Room room)
        {
            var entry = rooms.ContainsKey(room.Name) && room.IsVisible ? LobbyProperties(room) : new Hashtable { { GamePropertyKey.Removed, true } };
            var list = new Hashtable { { room.Name, entry } };
            SendEvent(connections.Where(connection => connection.InLobby).Select(connection => new Actor { Connection = connection }),
                EventCode.GameListUpdate, new Dictionary<byte, object> { { ParameterCode.GameList, list } });
        }

        private static void SetRoomProperties(Room room, Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }
            foreach (KeyValuePair<object, object> property in (Dictionary<object, object>)properties)
            {
                if (property.Key is byte)
                {
                    switch ((byte)property.Key)
                    {
                        case GamePropertyKey.MaxPlayers:
                            room.MaxPlayers = Convert.ToByte(property.Value);
                            continue;
                        case GamePropertyKey.IsOpen:
                            room.IsOpen = (bool)property.Value;
                            continue;
                        case GamePropertyKey.IsVisible:
                            room.IsVisible = (bool)property.Value;
                            continue;
                        case GamePropertyKey.PropsListedInLobby:
                            room.LobbyKeys = property.Value as string[] ?? new string[0];
                            continue;
                    }
                }
                room.Properties[property.Key] = property.Value;
            }
            room.Properties.StripKeysWithNullValues();
        }

        private static Hashtable RoomProperties(Room room)
        {
            var properties = new Hashtable();
            properties.Merge(room.Properties);
            properties[GamePropertyKey.MaxPlayers] = room.MaxPlayers;
            properties[GamePropertyKey.IsOpen] = room.IsOpen;
            properties[GamePropertyKey.IsVisible] = room.IsVisible;
            properties[GamePropertyKey.PropsListedInLobby] = room.LobbyKeys;
            return properties;
        }

        private static Hashtable LobbyProperties(Room room)
        {
            var properties = new Hashtable
            {
                { GamePropertyKey.MaxPlayers, room.MaxPlayers },
                { GamePropertyKey.IsOpen, room.IsOpen },
                { GamePropertyKey.PlayerCount, (byte)room.Actors.Count }
            };
            foreach (string key in room.LobbyKeys.Where(room.Properties.ContainsKey))
            {
                properties[key] = room.Properties[key];
            }
            return properties;
        }

        private static bool IsFull(Room room)
        {
            return room.MaxPlayers > 0 && room.Actors.Count >= room.MaxPlayers;
        }

        private static object Get(Dictionary<byte, object> parameters, byte code)
        {
            object value;
            return parameters.TryGetValue(code, out value) ? value : null;
        }

        private static byte[] SendEvent(IEnumerable<Actor> receivers, byte code, Dictionary<byte, object> parameters)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(PhotonPeer.EventMessage);
            writer.Write(code);
            Protocol.Write(writer, parameters);
            byte[] message = stream.ToArray();
            foreach (Actor receiver in receivers.ToList())
            {
                receiver.Connection.Peer.Receive(message, 0);
            }
            return message;
        }

        private static byte[] EventMessage(byte code, Dictionary<byte, object> parameters)
        {
            return SendEvent(Enumerable.Empty<Actor>(), code, parameters);
        }

        private sealed class Responder
        {
            public Connection Connection;
            public byte OperationCode;
            public int SentTime;

            public void Send(ErrorCode returnCode, string debugMessage = "", Dictionary<byte, object> parameters = null)
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(PhotonPeer.ResponseMessage);
                writer.Write(OperationCode);
                writer.Write((short)returnCode);
                writer.Write(debugMessage);
                Protocol.Write(writer, parameters ?? new Dictionary<byte, object>());
                Connection.Peer.Receive(stream.ToArray(), SentTime);
            }
        }
    }
}
