using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Matchmaking;
using MatchmakingClient;
using QuickgameData;
using Xunit;

/// <summary>
/// The game's matchmaking client against the matchmaking stand-in, started on a free loopback port
/// for each test; QuickGameClient.serverAddress points there as NetworkManager sets it from its
/// settings. Other players are further clients. Events are taken as the game takes them: by calling
/// Service on this thread.
/// </summary>
public class MatchmakingTests : IDisposable
{
    private const string PhotonMaster = "localhost:5055";
    private readonly MatchmakingServer server;

    public MatchmakingTests()
    {
        server = new MatchmakingServer(new MatchmakingSettings { Port = 0, PhotonAddress = PhotonMaster, PlayersToStart = 2, TeamSize = 3 });
        server.Start();
        QuickGameClient.serverAddress = server.Address;
        QuickGameClient.serverBranch = "default8";
    }

    public void Dispose()
    {
        server.Dispose();
    }

    private sealed class Player
    {
        public readonly QuickGameClient Client;
        public readonly PlayerData Data;
        public readonly List<QuickgameStatus> Returns = new List<QuickgameStatus>();
        public readonly List<QuickgameStatus> Statuses = new List<QuickgameStatus>();
        public RoomData Room;

        public Player(QuickGameClient client, int userId)
        {
            Client = client;
            Data = new PlayerData { Id = 1, Name = "player" + userId, UserID = userId };
            client.OnRequestReturn += (operation, code, gameId, address) => Returns.Add(code);
            client.OnStatusUpdate += (code, value) => Statuses.Add(code);
            client.OnRoomFound += (code, room) => { if (code == QuickgameStatus.Successful) Room = room; };
        }
    }

    private static void Pump(Func<bool> done, params Player[] players)
    {
        DateTime deadline = DateTime.UtcNow.AddSeconds(10);
        while (!done() && DateTime.UtcNow < deadline)
        {
            foreach (Player player in players)
            {
                player.Client.Service();
            }
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void UnreachableOrLostServerEndsTheRequestWithAnError()
    {
        var player = new Player(new QuickGameClient(), 6);
        QuickGameClient.serverAddress = "127.0.0.1:" + Backend.LoopbackHttpServer.FreePort();
        player.Client.RequestRoom(player.Data, "map", RoomTag.PVP);
        Pump(() => player.Returns.Count > 0, player);
        Assert.Equal(QuickgameStatus.Error, player.Returns.Single());

        QuickGameClient.serverAddress = server.Address;
        player.Client.RequestRoom(player.Data, "map", RoomTag.PVP);
        Pump(() => player.Statuses.Contains(QuickgameStatus.PoolSearch), player);
        server.Dispose();
        Pump(() => player.Statuses.Contains(QuickgameStatus.Error), player);
        Assert.Contains(QuickgameStatus.Error, player.Statuses);
    }
}
