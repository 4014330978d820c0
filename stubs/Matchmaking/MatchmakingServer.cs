// Stand-in for the game's matchmaking server (not the real one). It speaks the protocol of the
// game's MatchmakingClient.QuickGameClient: one JSON object a line each way over TCP on loopback.
// Room requests queue by room tag (the mode), branch and dev flag; a queue is answered once enough
// players wait, or at once for one request in a mode that fills the room with bots (seats of user id
// -1), with the room of a free match host on the Photon master (free as the game's
// Lobby.GetEmptyRoom judges it, of the request's branch and not handed out before), or with an error
// when there is none. A party asks for a token that its other members join with; it queues once all
// of them joined. Cancelling, or losing the connection, leaves the queue and breaks up the party.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets._Network;
using Assets._Network.Photon;
using Assets._Network.Photon.LoadbalancingApi;
using ExitGames.Client.Photon;
using MatchmakingClient;
using Pathfinding.Serialization.JsonFx;
using QuickgameData;

namespace Matchmaking
{
    public sealed class MatchmakingSettings
    {
        public int Port = 5005;
        public string PhotonAddress = "localhost:5055";
        public int PlayersToStart = 2;
        public int TeamSize = 3;
        public byte[] BotTags = { (byte)RoomTag.COOP_EASY, (byte)RoomTag.COOP_MEDIUM, (byte)RoomTag.COOP_HARD };
        public int ExtendWaitSeconds = 30;
    }

    public sealed class MatchmakingServer : IDisposable
    {
        private readonly MatchmakingSettings settings;
        private readonly TcpListener listener;
        private readonly object gate = new object();
        private readonly List<Ticket> queue = new List<Ticket>();
        private readonly Dictionary<string, Ticket> parties = new Dictionary<string, Ticket>();
        private readonly Dictionary<string, int> devPlayers = new Dictionary<string, int>();
        private readonly List<Client> clients = new List<Client>();
        private readonly HashSet<string> handedOut = new HashSet<string>();
        private RoomList roomList;
        private Timer timer;

        private sealed class Client
        {
            public TcpClient Socket;
            public StreamWriter Writer;
            public Ticket Ticket;
        }

        private sealed class Member
        {
            public Client Client;
            public string Name;
            public int UserId;
        }

        /// <summary>
        /// A request waiting for a room: one player, or a party (Token set) whose Expected players
        /// have not all joined yet.
        /// </summary>
        private sealed class Ticket
        {
            public string Branch;
            public byte Tag;
            public bool Dev;
            public string Map;
            public string Token;
            public List<string> Expected = new List<string>();
            public List<Member> Members = new List<Member>();
            public DateTime Since;
            public bool ExtendSent;
        }

        /// <summary>
        /// A client in the Photon master's lobby, which lists the rooms there.
        /// </summary>
        private sealed class RoomList : LoadBalancingClient
        {
            protected internal override Player CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
            {
                return new Player(actorName, actorNumber, isLocal);
            }
        }

        public MatchmakingServer(MatchmakingSettings settings)
        {
            this.settings = settings;
            listener = new TcpListener(IPAddress.Loopback, settings.Port);
        }

        public string Address
        {
            get { return "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "Matchmaking accept" }.Start();
            timer = new Timer(state => OfferOtherModes(), null, 1000, 1000);
        }

        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
            }
            listener.Stop();
            lock (gate)
            {
                if (roomList != null)
                {
                    roomList.Disconnect();
                }
                foreach (Client client in clients.ToArray())
                {
                    client.Socket.Close();
                }
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient socket;
                try
                {
                    socket = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                var client = new Client { Socket = socket, Writer = new StreamWriter(socket.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true } };
                lock (gate)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "Matchmaking client" }.Start();
            }
        }

        private void Serve(Client client)
        {
            try
            {
                var reader = new StreamReader(client.Socket.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var request = JsonReader.Deserialize<QuickGameClient.Message>(line);
                    lock (gate)
                    {
                        Handle(client, request);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (gate)
            {
                Leave(client);
                clients.Remove(client);
            }
            client.Socket.Close();
        }

        private void Handle(Client client, QuickGameClient.Message request)
        {
            QuickgameOperationCodes operation = request.Operation;
            string branch = request.Branch ?? string.Empty;
            PlayerData[] players = request.Players;
            switch (operation)
            {
                case QuickgameOperationCodes.RequestRoom:
                case QuickgameOperationCodes.RequestDevRoom:
                    Leave(client);
                    var ticket = new Ticket
                    {
                        Branch = branch,
                        Tag = request.Tag,
                        Dev = operation == QuickgameOperationCodes.RequestDevRoom,
                        Map = request.Map,
                        Since = DateTime.UtcNow
                    };
                    ticket.Members.Add(NewMember(client, players[0]));
                    client.Ticket = ticket;
                    if (players.Length == 1)
                    {
                        Reply(client, operation, QuickgameStatus.Ok, null, null);
                        Enqueue(ticket);
                        return;
                    }
                    ticket.Token = Guid.NewGuid().ToString("N");
                    ticket.Expected.AddRange(players.Skip(1).Select(player => player.Name));
                    parties[ticket.Token] = ticket;
                    Reply(client, operation, QuickgameStatus.Success, ticket.Token, Address);
                    return;
                case QuickgameOperationCodes.JoinParty:
                    Leave(client);
                    Ticket party;
                    Member member = NewMember(client, players[0]);
                    if (!parties.TryGetValue(request.Token ?? string.Empty, out party) || !party.Expected.Remove(member.Name))
                    {
                        Reply(client, operation, QuickgameStatus.Error, null, null);
                        return;
                    }
                    party.Members.Add(member);
                    client.Ticket = party;
                    Reply(client, operation, QuickgameStatus.Ok, party.Token, Address);
                    if (party.Expected.Count == 0)
                    {
                        parties.Remove(party.Token);
                        party.Since = DateTime.UtcNow;
                        Enqueue(party);
                    }
                    return;
                case QuickgameOperationCodes.Cancel:
                    Leave(client);
                    Reply(client, operation, QuickgameStatus.Ok, null, null);
                    return;
                case QuickgameOperationCodes.SetDevParams:
                    devPlayers[branch] = request.Value;
                    Reply(client, operation, QuickgameStatus.Ok, null, null);
                    return;
            }
        }

        private static Member NewMember(Client client, PlayerData player)
        {
            return new Member { Client = client, Name = player.Name, UserId = player.UserID };
        }

        private void Enqueue(Ticket ticket)
        {
            queue.Add(ticket);
            foreach (Member member in ticket.Members)
            {
                Status(member.Client, QuickgameStatus.PoolSearch, settings.ExtendWaitSeconds);
            }
            Match(ticket);
        }

        /// <summary>
        /// Makes rooms for the queue the ticket joined: one per ticket where bots fill the room, else
        /// one for the first waiting players once they are enough for the mode.
        /// </summary>
        private void Match(Ticket joined)
        {
            List<Ticket> waiting = queue.Where(ticket => ticket.Branch == joined.Branch && ticket.Tag == joined.Tag && ticket.Dev == joined.Dev).ToList();
            if (settings.BotTags.Contains(joined.Tag))
            {
                foreach (Ticket ticket in waiting)
                {
                    MakeRoom(new List<Ticket> { ticket });
                }
                return;
            }

            int needed = joined.Dev ? (devPlayers.ContainsKey(joined.Branch) ? devPlayers[joined.Branch] : 1) : settings.PlayersToStart;
            var chosen = new List<Ticket>();
            int count = 0;
            foreach (Ticket ticket in waiting)
            {
                if (count + ticket.Members.Count <= 2 * settings.TeamSize)
                {
                    chosen.Add(ticket);
                    count += ticket.Members.Count;
                }
            }
            if (count >= Math.Min(needed, 2 * settings.TeamSize))
            {
                MakeRoom(chosen);
            }
        }

        private void MakeRoom(List<Ticket> tickets)
        {
            var first = new List<int>();
            var second = new List<int>();
            bool bots = settings.BotTags.Contains(tickets[0].Tag);
            foreach (Ticket ticket in tickets)
            {
                queue.Remove(ticket);
                List<int> team = bots || first.Count <= second.Count ? first : second;
                team.AddRange(ticket.Members.Select(member => member.UserId));
            }

            Room free = FreeRoom(tickets[0].Branch);
            var room = free == null ? null : new RoomData
            {
                Name = free.idName,
                Map = tickets[0].Map,
                Server = settings.PhotonAddress,
                Tag = tickets[0].Tag,
                FirstTeam = Seats(first),
                SecondTeam = Seats(second)
            };
            foreach (Member member in tickets.SelectMany(ticket => ticket.Members))
            {
                member.Client.Ticket = null;
                if (room != null)
                {
                    Status(member.Client, QuickgameStatus.MatchFound, 0);
                }
                Send(member.Client, new QuickGameClient.Message { Event = "RoomFound", Status = room == null ? QuickgameStatus.Error : QuickgameStatus.Successful, Room = room });
            }
        }

        /// <summary>
        /// A match host's room on the Photon master that is free as the game's lobby judges it (only
        /// its host in it, the game not running, not the test room), of the branch and not handed out
        /// before; null when there is none.
        /// </summary>
        private Room FreeRoom(string branch)
        {
            if (roomList == null || roomList.State == ClientState.Disconnected)
            {
                roomList = new RoomList { MasterServerAddress = settings.PhotonAddress };
                roomList.Connect();
            }
            for (int i = 0; i < 100 && roomList.State != ClientState.JoinedLobby && roomList.State != ClientState.Disconnected; i++)
            {
                roomList.loadBalancingPeer.Service();
                Thread.Sleep(5);
            }
            roomList.loadBalancingPeer.Service();
            Room free = roomList.RoomInfoList.Values.Select(info => new Room(info))
                .FirstOrDefault(room => !room.isVisible && !room.IsGameRunning && room.idName != "TestRoom" && room.branch == branch && !handedOut.Contains(room.idName));
            if (free != null)
            {
                handedOut.Add(free.idName);
            }
            return free;
        }

        private int[] Seats(List<int> userIds)
        {
            var seats = new int[Math.Max(settings.TeamSize, userIds.Count)];
            for (int i = 0; i < seats.Length; i++)
            {
                seats[i] = i < userIds.Count ? userIds[i] : -1;
            }
            return seats;
        }

        /// <summary>
        /// The client leaves what it waits in; a party it was in breaks up, and the other members
        /// learn who left.
        /// </summary>
        private void Leave(Client client)
        {
            Ticket ticket = client.Ticket;
            if (ticket == null)
            {
                return;
            }
            queue.Remove(ticket);
            if (ticket.Token != null)
            {
                parties.Remove(ticket.Token);
            }
            Member leaver = ticket.Members.First(member => member.Client == client);
            foreach (Member member in ticket.Members)
            {
                member.Client.Ticket = null;
                if (member != leaver)
                {
                    Status(member.Client, QuickgameStatus.NotInParty, leaver.UserId);
                }
            }
        }

        private void OfferOtherModes()
        {
            lock (gate)
            {
                foreach (Ticket ticket in queue.Where(ticket => !ticket.ExtendSent && (DateTime.UtcNow - ticket.Since).TotalSeconds >= settings.ExtendWaitSeconds))
                {
                    ticket.ExtendSent = true;
                    foreach (Member member in ticket.Members)
                    {
                        Status(member.Client, QuickgameStatus.ExtendWait, -1);
                    }
                }
            }
        }

        private void Reply(Client client, QuickgameOperationCodes operation, QuickgameStatus status, string token, string server)
        {
            Send(client, new QuickGameClient.Message { Event = "RequestReturn", Operation = operation, Status = status, Token = token, Server = server });
        }

        private void Status(Client client, QuickgameStatus status, int value)
        {
            Send(client, new QuickGameClient.Message { Event = "StatusUpdate", Status = status, Value = value });
        }

        private static void Send(Client client, QuickGameClient.Message message)
        {
            try
            {
                client.Writer.WriteLine(JsonWriter.Serialize(message));
            }
            catch (Exception)
            {
            }
        }
    }
}
