using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Assets._Client;
using Assets._Network;
using Assets._Network.Codes;
using Assets._Network.Photon;
using Assets.game;
using Assets.maps;
using ExitGames.Client.Photon;
using Matchmaking;
using MatchmakingClient;
using QuickgameData;
using UnityEngine;
using Xunit;

/// <summary>
/// The network jobs that run through NetworkManager: a room the matchmaking stand-in found is joined
/// on the Photon master of this machine, and a recorded replay is read back. The scene holds what the
/// start scene gives these managers.
/// </summary>
public class NetworkJobTests : IDisposable
{
    private readonly NetworkManager network;
    private readonly BuildInfo build;

    public NetworkJobTests()
    {
        PlayerLoop.Reset();
        build = new GameObject("BuildInfo").AddComponent<BuildInfo>();
        build.version = "1.0";
        build.branch = "default8";
        // The state machine as the main scene holds it; the menus (the play menu among them) are up.
        GameStateManager.Current = GuiScene.States(typeof(MainMenuState), typeof(PlayingGameState)).stateItems[0];
        // The match clock; its Start would enter the Initializing state, whose menus this scene lacks.
        new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
        new GameObject("GUIManager").AddComponent<GUIManager>();
        // The audio the playing state starts, and the quality its emitter pool is sized by.
        new GameObject("QualityManager").AddComponent<QualityManager>();
        GuiScene.Audio();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        var maps = new GameObject("MapManager").AddComponent<MapManager>();
        maps.maps = new[] { new Map { mapName = "3x3_arena", mapType = MapType.Map3x3 } };
        network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        NetworkManager.InjectedMatchmakingAdress = string.Empty;
        HeadlessMasterClient.IsRunning = false;
    }

    [Fact]
    public void RoomFoundForThePlayMenuIsJoinedByNetworkManager()
    {
        using (var server = new MatchmakingServer(new MatchmakingSettings { Port = 0, PhotonAddress = "localhost:5055" }))
        {
            server.Start();
            NetworkManager.InjectedMatchmakingAdress = server.Address;
            PlayerLoop.RunFrame();
            Assert.Equal(server.Address, QuickGameClient.serverAddress);

            RoomData found = null;
            QuickgameStatus status = QuickgameStatus.Error;
            QuickGameClient.Instance.OnRoomFound += (code, room) => { status = code; found = room; };
            QuickGameClient.Instance.RequestRoom(new PlayerData { Name = "player", UserID = 7 }, "3x3_arena", RoomTag.COOP_EASY, null);
            GuiScene.RunUntil(() => found != null);
            Assert.Equal(QuickgameStatus.Successful, status);

            // The game server's headless master opens the room the matchmaking server named.
            var host = new PhotonGame { MasterServerAddress = found.Server, AutoJoinLobby = false };
            host.Connect();
            for (int i = 0; i < 200 && host.State != Assets._Network.Photon.LoadbalancingApi.ClientState.Authenticated; i++)
            {
                host.loadBalancingPeer.Service();
                Thread.Sleep(5);
            }
            host.OpCreateRoom(found.Name, true, true, 11);
            host.loadBalancingPeer.Service();

            RoomLobbyLogic.RoomData = found;
            network.JoinHeadlessRoom(found, false);
            GuiScene.RunUntil(() => network.lobby.IsInRoom);
            Assert.Equal(found.Name, network.CurrentRoom.idName);
            host.Disconnect();
        }
    }

    /// <summary>
    /// A player in the room that keeps the roster the match host hands on (event BotPlayerData) and
    /// leaves the game's other events alone.
    /// </summary>
    private sealed class RosterCatcher : PhotonGame
    {
        public IPlayer[] Roster;

        public override void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code == (byte)GameEvent.BotPlayerData)
                Roster = (IPlayer[])((Hashtable)photonEvent.Parameters[Assets._Network.Photon.LoadbalancingApi.ParameterCode.Data]).Values.Single();
            else if (photonEvent.Code > (byte)GameEvent.ShowWinner)
                base.OnEvent(photonEvent);
        }
    }

    [Fact]
    public void MatchHostHandsOnTheRosterAndUploadsTheReplayItRecorded()
    {
        HeadlessMasterClient.IsRunning = true;
        new GameObject("FileUploader").AddComponent<FileUploader>();
        new GameObject("BotManager").AddComponent<BotManager>();
        new GameObject("PlayerManager").AddComponent<Assets._Manager.PlayerManager>();
        network.MasterServerAdress = "localhost:5056";
        PlayerLoop.RunFrame();
        build.stage = Stage.PRODUCTION;
        network.CreateRoom("replayRoom", MapManager.instance.maps[0], RoomTag.Faceted, false, DraftType.AllPick);
        GuiScene.RunUntil(() => network.lobby.IsInRoom);

        var player = new RosterCatcher { MasterServerAddress = "localhost:5056", AutoJoinLobby = false };
        player.LocalPlayer.Name = "player";
        player.Connect();
        GuiScene.RunUntil(() => { player.loadBalancingPeer.Service(); return player.State == Assets._Network.Photon.LoadbalancingApi.ClientState.Authenticated; });
        player.OpJoinRoom("replayRoom");
        GuiScene.RunUntil(() => { player.loadBalancingPeer.Service(); return network.GetPlayersInRoom().Count == 1; });

        // The host starts the match: the roster goes to the room, and the host records the replay.
        RoomLobbyLogic.Initialize();
        RoomLobbyLogic.instance.SendPlayerAndBotData();
        GuiScene.RunUntil(() => { player.loadBalancingPeer.Service(); return player.Roster != null; });
        Assert.Equal("player", player.Roster.Single().Name);

        InGameSettings.currentInstance = new InGameSettings();
        GameManager.instance.StartGame();
        for (int id = 1; id <= 2; id++)
        {
            network.AddPropertiesToPacket(id, new ExitGames.Client.Photon.Hashtable { { EntityProperty.LostLife, 5f * id } });
            PlayerLoop.RunFrame();
        }
        float uploadedFrom = network.ServerTimeInSeconds;
        network.UploadReplay();
        float uploadedBy = network.ServerTimeInSeconds;
        player.Disconnect();

        string file = Path.Combine(Application.temporaryCachePath, "gameData/_replays/replay" + network.CurrentRoom.matchID);
        var listener = new HttpListener();
        int port = Backend.LoopbackHttpServer.FreePort();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        listener.BeginGetContext(result =>
        {
            HttpListenerContext context = listener.EndGetContext(result);
            byte[] bytes = File.ReadAllBytes(file);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }, null);

        ReplayDeSerializer replay = ReplayDeSerializer.GetReplayDeSerializer("127.0.0.1:" + port, network.CurrentRoom.matchID.ToString());
        listener.Close();
        Assert.Equal(build.FullVersion, replay.FullVersion);
        Assert.Equal(MapType.Map3x3, replay.MapType);
        Assert.Equal("3x3_arena", replay.MapAsset);
        Assert.Equal(Team.None, replay.WinnerTeam);
        Assert.InRange(replay.GameLength, uploadedFrom, uploadedBy);
        Assert.Equal("player", replay.Players.Single().Name);
        for (int id = 1; id <= 2; id++)
        {
            Hashtable entity = replay.GetNewPropertiesPacket().Single();
            Assert.Equal(id, entity[(byte)EntityProperty.ID]);
            Assert.Equal(5f * id, entity[(byte)EntityProperty.LostLife]);
        }
        Assert.Null(replay.GetNewPropertiesPacket());
    }
}
