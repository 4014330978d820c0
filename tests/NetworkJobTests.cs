using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets._Client;
using Assets._Network;
using Assets._Network.Codes;
using Assets._Network.Photon;
using Assets.game;
using Assets.maps;
using Backend;
using ExitGames.Client.Photon;
using Galmetec.ServerEngine.Client.Communication;
using Host;
using Matchmaking;
using MatchmakingClient;
using QuickgameData;
using UnityEngine;
using Xunit;

/// <summary>
/// The network jobs that run through NetworkManager: the match host's room the matchmaking stand-in
/// found is joined on the Photon master of this machine, and the replay the match host records under
/// the match id the backend gave it is uploaded to the content server and downloaded back. The scene
/// is the start program's main scene.
/// </summary>
public class NetworkJobTests : IDisposable
{
    private readonly NetworkManager network;

    public NetworkJobTests()
    {
        PlayerLoop.Reset();
        // The main scene, its menus (the play menu among them) up.
        GuiScene.MainScene();
        GameStateManager.Current = GameStates.instance.GetGameStateItem(GameStateType.MainMenu);
        // The map's camera, which the match's start reaches.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        camera.AddComponent<CameraController>();
        MapManager.instance.maps = new[] { new Map { mapName = "3x3_arena", mapType = MapType.Map3x3 } };
        network = NetworkManager.instance;
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        QuickGameClient.serverAddress = null;
        ServiceSettings.InjectedUrl = null;
        HeadlessMasterClient.IsRunning = false;
    }

    [Fact]
    public void RoomFoundForThePlayMenuIsTheMatchHostsAndIsJoinedByNetworkManager()
    {
        using (var server = new MatchmakingServer(new MatchmakingSettings { Port = 0, PhotonAddress = "localhost:5057" }))
        {
            server.Start();
            QuickGameClient.serverAddress = server.Address;
            // The game server's headless master, a process of its own, has opened its room of the
            // game's branch, named by the room server, with only itself in it.
            var host = new PhotonGame { MasterServerAddress = "localhost:5057", AutoJoinLobby = false };
            host.Connect();
            GuiScene.RunUntil(() => { host.loadBalancingPeer.Service(); return host.State == Assets._Network.Photon.LoadbalancingApi.ClientState.Authenticated; });
            host.OpCreateRoom(null, true, true, 11, new Hashtable { { "Branch", "default8" } }, new[] { "Branch" });
            host.loadBalancingPeer.Service();

            RoomData found = null;
            QuickgameStatus status = QuickgameStatus.Error;
            QuickGameClient.Instance.OnRoomFound += (code, room) => { status = code; found = room; };
            QuickGameClient.Instance.RequestRoom(new PlayerData { Name = "player", UserID = 7 }, "3x3_arena", RoomTag.COOP_EASY, null);
            GuiScene.RunUntil(() => found != null);
            Assert.Equal(QuickgameStatus.Successful, status);

            RoomLobbyLogic.RoomData = found;
            network.JoinHeadlessRoom(found, false);
            GuiScene.RunUntil(() => network.lobby.IsInRoom);
            Assert.Equal(found.Name, network.CurrentRoom.idName);
            Assert.Equal(2, network.photonInstance.currentPhotonRoom.PlayerCount);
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
    public void MatchHostRecordsTheReplayUnderTheMatchIdAndTheContentServerServesItBack()
    {
        HeadlessMasterClient.IsRunning = true;
        // The backend the match host reports its matches to, and the content server the replays are
        // uploaded to and downloaded from.
        using var backend = new BackendServer(BackendStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")), 0);
        using ContentServer content = GuiScene.Content(new Dictionary<string, string>());
        backend.Start();
        ServiceSettings.InjectedUrl = backend.Url;
        PlayerLoop.hosts["gamedata.example"] = content.Url;
        network.MasterServerAdress = "localhost:5056";
        PlayerLoop.RunFrame();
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

        // The loading state has the game master, signed in as nobody, start the match on the room's
        // map with the backend; the id it gives is the room's match id, which the players and
        // spectators see.
        ServiceManager.instance.StartMatch();
        GuiScene.RunUntil(() => { player.loadBalancingPeer.Service(); return new Room(player.currentPhotonRoom).matchID > 0; });
        long matchId = ServiceManager.instance.currentMatch.MatchId;
        Assert.Equal(matchId, new Room(player.currentPhotonRoom).matchID);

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
        GuiScene.RunUntil(() => content.Served.Contains("moba/uploadFile.php 200"));

        // The console's "replay <id>" downloads it by the match's id.
        ReplayDeSerializer replay = ReplayDeSerializer.GetReplayDeSerializer(string.Empty, matchId.ToString());
        Assert.Equal(BuildInfo.instance.FullVersion, replay.FullVersion);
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
