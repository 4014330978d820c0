namespace MatchmakingClient
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using ExitGames.Client.Photon;
    using Pathfinding.Serialization.JsonFx;
    using QuickgameData;

    /// <summary>
    /// Client of the game's matchmaking server, which queues room requests and answers each with a
    /// room on a Photon server once its players are found. Requests are queued and written to the
    /// server by SendOutgoingCommands; what the server sends waits until Service, on the main thread,
    /// raises it as OnRequestReturn, OnStatusUpdate or OnRoomFound. Each message is one line of JSON.
    /// The connection opens with the first request, to serverAddress ("host:port") or to the server a
    /// party token names; losing it is reported as an Error.
    /// </summary>
    public class QuickGameClient
    {
        private const int DefaultPort = 5005;

        public static string serverAddress;

        public static string serverBranch;

        private static readonly object instanceLock = new object();
        private static QuickGameClient instance;

        private readonly object sync = new object();
        private readonly Queue<Message> outgoing = new Queue<Message>();
        private readonly Queue<Message> incoming = new Queue<Message>();
        private Connection connection;
        private QuickgameOperationCodes lastOperation;
        private bool searching;
        private Action<QuickgameStatus, RoomData> roomFoundCallback;

        public static QuickGameClient Instance
        {
            get
            {
                lock (instanceLock)
                {
                    return instance ?? (instance = new QuickGameClient());
                }
            }
        }

        public event Action<DebugLevel, string> OnDebugReturn;

        /// <summary>
        /// The server's answer to a request: for a party, its token and the server that keeps it.
        /// </summary>
        public event Action<QuickgameOperationCodes, QuickgameStatus, string, string> OnRequestReturn;

        /// <summary>
        /// Progress of the search; the number is a wait in seconds, a queue place or a player id.
        /// </summary>
        public event Action<QuickgameStatus, int> OnStatusUpdate;

        public event Action<QuickgameStatus, RoomData> OnRoomFound;

        /// <summary>
        /// The wire form of every request and answer; Event is empty in requests.
        /// </summary>
        internal sealed class Message
        {
            public string Event;
            public QuickgameOperationCodes Operation;
            public QuickgameStatus Status;
            public string Branch;
            public string Map;
            public byte Tag;
            public PlayerData[] Players;
            public string Token;
            public string Server;
            public int Value;
            public string Text;
            public RoomData Room;
        }

        public void RequestRoom(PlayerData player, string map, RoomTag tag, Action<QuickgameStatus, RoomData> onRoomFound = null)
        {
            Request(QuickgameOperationCodes.RequestRoom, new[] { player }, map, tag, onRoomFound);
        }

        /// <summary>
        /// Asks for a room for a party: the server answers with a token that the other members pass
        /// to JoinParty, and searches once all of them joined.
        /// </summary>
        public void RequestRoom(PlayerData player, List<PlayerData> party, string map, RoomTag tag, Action<QuickgameStatus, RoomData> onRoomFound = null)
        {
            var players = new List<PlayerData> { player };
            players.AddRange(party.FindAll(member => member.Name != player.Name));
            Request(QuickgameOperationCodes.RequestRoom, players.ToArray(), map, tag, onRoomFound);
        }

        /// <summary>
        /// A room for development: it waits for as many players as SetDevParams last asked for.
        /// </summary>
        public void RequestDevRoom(PlayerData player, string map, RoomTag tag, Action<QuickgameStatus, RoomData> onRoomFound = null)
        {
            Request(QuickgameOperationCodes.RequestDevRoom, new[] { player }, map, tag, onRoomFound);
        }

        public void JoinParty(PlayerData player, string token, string server, Action<QuickgameStatus, RoomData> onRoomFound = null)
        {
            roomFoundCallback = onRoomFound;
            Send(new Message { Operation = QuickgameOperationCodes.JoinParty, Branch = serverBranch, Players = new[] { player }, Token = token },
                string.IsNullOrEmpty(server) ? serverAddress : server);
        }

        /// <summary>
        /// Leaves the queue (and the party); nothing is sent when no connection is open.
        /// </summary>
        public void RequestCancel()
        {
            lock (sync)
            {
                roomFoundCallback = null;
                searching = false;
                if (connection != null)
                {
                    Send(new Message { Operation = QuickgameOperationCodes.Cancel, Branch = serverBranch }, connection.Address);
                }
            }
        }

        public void SetDevParams(int playersToStart)
        {
            Send(new Message { Operation = QuickgameOperationCodes.SetDevParams, Branch = serverBranch, Value = playersToStart }, serverAddress);
        }

        /// <summary>
        /// Raises what arrived, then sends what is queued. Call it from the main thread.
        /// </summary>
        public void Service()
        {
            while (true)
            {
                Message message;
                lock (sync)
                {
                    if (incoming.Count == 0)
                    {
                        break;
                    }
                    message = incoming.Dequeue();
                }
                Dispatch(message);
            }
            SendOutgoingCommands();
        }

        /// <summary>
        /// Writes the queued requests once connected; safe from any thread.
        /// </summary>
        public void SendOutgoingCommands()
        {
            lock (sync)
            {
                if (connection == null || !connection.Connected || outgoing.Count == 0)
                {
                    return;
                }
                try
                {
                    while (outgoing.Count > 0)
                    {
                        connection.Writer.WriteLine(JsonWriter.Serialize(outgoing.Dequeue()));
                    }
                    connection.Writer.Flush();
                }
                catch (Exception e)
                {
                    Lost(connection, e.Message);
                }
            }
        }

        private void Request(QuickgameOperationCodes operation, PlayerData[] players, string map, RoomTag tag, Action<QuickgameStatus, RoomData> onRoomFound)
        {
            roomFoundCallback = onRoomFound;
            Send(new Message { Operation = operation, Branch = serverBranch, Players = players, Map = map, Tag = (byte)tag }, serverAddress);
        }

        private void Send(Message message, string address)
        {
            lock (sync)
            {
                if (connection != null && connection.Address != address)
                {
                    connection.Close();
                    connection = null;
                }
                if (connection == null)
                {
                    connection = new Connection(this, address);
                }
                lastOperation = message.Operation;
                searching = message.Operation != QuickgameOperationCodes.Cancel && message.Operation != QuickgameOperationCodes.SetDevParams;
                outgoing.Enqueue(message);
            }
        }

        private void Dispatch(Message message)
        {
            switch (message.Event)
            {
                case "RequestReturn":
                    if (OnRequestReturn != null)
                    {
                        OnRequestReturn(message.Operation, message.Status, message.Token, message.Server);
                    }
                    break;
                case "StatusUpdate":
                    if (OnStatusUpdate != null)
                    {
                        OnStatusUpdate(message.Status, message.Value);
                    }
                    break;
                case "RoomFound":
                    Action<QuickgameStatus, RoomData> callback = roomFoundCallback;
                    roomFoundCallback = null;
                    searching = false;
                    if (OnRoomFound != null)
                    {
                        OnRoomFound(message.Status, message.Room);
                    }
                    if (callback != null)
                    {
                        callback(message.Status, message.Room);
                    }
                    break;
                case "DebugReturn":
                    if (OnDebugReturn != null)
                    {
                        OnDebugReturn((DebugLevel)message.Value, message.Text);
                    }
                    break;
            }
        }

        private void Receive(Message message)
        {
            lock (sync)
            {
                incoming.Enqueue(message);
            }
        }

        /// <summary>
        /// A connection that failed or closed: a request it never sent returns an Error, and a
        /// search it carried ends with an Error status.
        /// </summary>
        private void Lost(Connection lost, string reason)
        {
            lock (sync)
            {
                if (connection != lost)
                {
                    return;
                }
                connection.Close();
                connection = null;
                incoming.Enqueue(new Message { Event = "DebugReturn", Value = (int)DebugLevel.ERROR, Text = "Matchmaking server " + lost.Address + ": " + reason });
                if (!lost.Connected || outgoing.Count > 0)
                {
                    incoming.Enqueue(new Message { Event = "RequestReturn", Operation = lastOperation, Status = QuickgameStatus.Error });
                }
                else if (searching)
                {
                    incoming.Enqueue(new Message { Event = "StatusUpdate", Status = QuickgameStatus.Error });
                }
                outgoing.Clear();
                searching = false;
            }
        }

        private sealed class Connection
        {
            public readonly string Address;
            public volatile bool Connected;
            public StreamWriter Writer;
            private readonly QuickGameClient client;
            private TcpClient socket;
            private volatile bool closed;

            public Connection(QuickGameClient client, string address)
            {
                this.client = client;
                Address = address;
                new Thread(Run) { IsBackground = true, Name = "QuickGameClient " + address }.Start();
            }

            public void Close()
            {
                closed = true;
                if (socket != null)
                {
                    socket.Close();
                }
            }

            private void Run()
            {
                string reason = "connection closed";
                try
                {
                    // An outside address the start points at this machine is reached there.
                    string address;
                    if (!UnityEngine.PlayerLoop.hosts.TryGetValue(Address, out address))
                    {
                        address = Address;
                    }
                    int colon = address.LastIndexOf(':');
                    string host = colon > 0 ? address.Substring(0, colon).Trim('[', ']') : address;
                    socket = new TcpClient();
                    socket.Connect(host, colon > 0 ? int.Parse(address.Substring(colon + 1)) : DefaultPort);
                    var reader = new StreamReader(socket.GetStream(), Encoding.UTF8);
                    Writer = new StreamWriter(socket.GetStream(), new UTF8Encoding(false)) { NewLine = "\n" };
                    Connected = true;
                    client.Receive(new Message { Event = "DebugReturn", Value = (int)DebugLevel.INFO, Text = "Connected to matchmaking server " + Address });
                    client.SendOutgoingCommands();
                    string line;
                    while (!closed && (line = reader.ReadLine()) != null)
                    {
                        client.Receive(JsonReader.Deserialize<Message>(line));
                    }
                }
                catch (Exception e)
                {
                    reason = e.Message;
                }
                if (!closed)
                {
                    client.Lost(this, reason);
                }
            }
        }
    }
}
