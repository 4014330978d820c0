using System;
using System.Collections.Generic;
using System.Linq;
using Assets._Network.Photon;
using Assets._Network.Photon.LoadbalancingApi;
using Assets._Others.Tools;
using Galmetec.ServerEngine.Client.Service;
using Host;
using _GUI._Daikon.Popup;
using QuickgameData;
using UnityEngine;
using Xunit;

// The start program's scenes and stand-in servers, run in-process.
public class StartTests : IDisposable
{
    // What the game logs once its console is there, each line after its type.
    private readonly List<string> log = new List<string>();

    public StartTests()
    {
        LogCatcher.onAnyLog += Logged;
        GuiScene.FreshProcess();
    }

    private void Logged(string text, string stack, LogType type)
    {
        log.Add(type + ": " + text);
    }

    public void Dispose()
    {
        LogCatcher.onAnyLog -= Logged;
        PlayerLoop.Reset();
        HeadlessMasterClient.IsRunning = HeadlessMasterClient.TestBots = false;
        GuiScene.ForgetInjectedServers();
    }

    // Through the licence gate and the updater into the main scene, whose state machine enters its
    // first state, with the init data downloaded from the content-server stand-in.
    [Fact]
    public void StartSequenceEntersTheStateMachineWithInitDataFromTheContentServer()
    {
        using (Startup startup = Startup.Begin(new Settings(Settings.DefaultFile), false))
        {
            GuiScene.RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded, 60);

            Assert.Equal(GameStateType.Initializing, GameStateManager.Current.Type);
            Assert.Contains("moba/gamedata/8/initData.json 200", startup.Content.Served);
            Assert.Contains(InitDataManager.instance.Heroes, hero => hero.entityName == "Warrior");
        }
    }

    // Once the start has loaded the common layout and waits for the menu layout, the updater's GUI
    // is gone and the popup is the common layout's. The console's testmap then starts a solo match
    // on the test map: loading begins on the common layout's loading screen, and the map's load
    // stops at its bundle, which the content server's file list lacks.
    [Fact]
    public void TestMapTypedIntoTheConsoleStartsLoadingTheTestMap()
    {
        using (Startup.Begin(new Settings(Settings.DefaultFile), false))
        {
            GuiScene.RunUntil(() => GameStateManager.Current != null && GameStateManager.Current.Type == GameStateType.LoadingMenu && InitDataManager.instance.DataLoaded, 60);
            Assert.Null(DontDestroyUpdaterGUI.instance);
            Assert.Same(LayoutManager.instance.currentCommonLayout.popup, UIPopup.instance);

            Assert.Equal("Test solo Map", DebugConsole.Execute("testmap"));
            Assert.Equal(GameStateType.LoadingGame, GameStateManager.Current.Type);
            Assert.Contains("Log: Loading map: 3x3_arena_test Game Mode: Classic", log);
            Assert.Contains("Error: No dependencies for arena", log);
            Assert.DoesNotContain(log, line => line.StartsWith("Exception"));
        }
    }

    // The unattended match host with test bots opens its room on the room server as master, enters
    // its lobby and, once that has entered, starts loading the match with its room marked in game;
    // nothing it runs throws. Its start loads no layout, so the test adds the menu layout's lobby
    // and the start's common layout, under a name of its own, once the main scene is loaded.
    [Fact]
    public void HeadlessHostOpensItsRoomOnTheRoomServer()
    {
        HeadlessMasterClient.TestBots = true;
        using (Startup.Begin(new Settings(Settings.DefaultFile), true))
        {
            GuiScene.RunUntil(() => GameStateManager.Current != null, 60);
            GuiScene.MenuLayout();
            Scenes.CommonLayout(GuiScene.settings, "Common");
            GuiScene.RunUntil(() => log.Any(line => line.StartsWith("Exception")) || GameStateManager.Current.Type == GameStateType.LoadingGame, 60);

            Assert.DoesNotContain(log, line => line.StartsWith("Exception"));
            Assert.True(NetworkManager.instance.lobby.IsInRoom);
            Assert.True(NetworkManager.IsMultiplayerGameMaster);
            Assert.Equal(RoomState.InGame, NetworkManager.instance.photonInstance.currentPhotonRoom.CustomProperties["RoomState"]);
        }
    }

    // Alice, signed in on the start's backend, joins the match host's room and is ready; the host
    // fills the empty seats with bots, logs each in on the backend and starts the match there, so
    // the backend's record holds Alice once, and no bot under her id, Bob's or no id at all.
    [Fact]
    public void HeadlessHostRecordsItsBotsUnderAccountsOfTheirOwn()
    {
        // A fresh install: no bot's account id kept from an earlier match.
        GalmetecPrefs.DeleteAll();
        using (Startup.Begin(new Settings(Settings.DefaultFile), true))
        {
            GuiScene.RunUntil(() => GameStateManager.Current != null, 60);
            GuiScene.MenuLayout();
            Scenes.CommonLayout(GuiScene.settings, "Common");
            GuiScene.RunUntil(() => GameStateManager.Current.Type == GameStateType.RoomLobby && NetworkManager.instance.lobby.IsInRoom, 60);

            // Alice's game, which takes her user id from her login.
            var alice = new PhotonGame { MasterServerAddress = NetworkManager.instance.MasterServerAdress, AutoJoinLobby = false };
            alice.LocalPlayer.UserDBID = new UserService().Login("alice", "alice-secret").UserId;
            alice.Connect();
            GuiScene.RunUntil(() => { alice.loadBalancingPeer.Service(); return alice.State == ClientState.Authenticated; });
            alice.OpJoinRoom(NetworkManager.instance.CurrentRoom.idName);
            GuiScene.RunUntil(() => { alice.loadBalancingPeer.Service(); return alice.State == ClientState.Joined; });
            alice.LocalPlayer.IsReady = true;
            GuiScene.RunUntil(() => { alice.loadBalancingPeer.Service(); return ServiceManager.instance.currentMatch != null; }, 30);

            List<int> ids = ServiceManager.instance.currentMatch.UserStats.Select(stat => stat.UserId).ToList();
            Assert.Equal(6, ids.Count);
            Assert.Single(ids, 1);
            Assert.DoesNotContain(2, ids);
            Assert.All(ids, id => Assert.True(id > 0));
        }
    }
}
