using System;
using System.Diagnostics;
using System.Reflection;
using Galmetec.ServerEngine.Client.Communication;
using Host;
using UnityEngine;
using Xunit;

// The start program's scenes and stand-in servers, run in-process.
public class StartTests : IDisposable
{
    public StartTests()
    {
        PlayerLoop.Reset();
        // What a fresh process has: no init data loaded yet, no room found by the matchmaking.
        typeof(InitDataManager).GetField("dataLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        RoomLobbyLogic.RoomData = null;
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        HeadlessMasterClient.IsRunning = false;
        // The addresses the messages file injected name servers that are gone now.
        ServiceSettings.InjectedUrl = null;
        NetworkManager.InjectedMatchmakingAdress = string.Empty;
        XmppClient.InjectedServerAdress = string.Empty;
    }

    static void RunUntil(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed < TimeSpan.FromSeconds(60))
            PlayerLoop.Run(1);
    }

    // Through the licence gate and the updater into the main scene, whose state machine enters its
    // first state, with the init data downloaded from the content-server stand-in.
    [Fact]
    public void StartSequenceEntersTheStateMachineWithInitDataFromTheContentServer()
    {
        using (Startup startup = Startup.Begin(new Settings(Settings.DefaultFile), false))
        {
            RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded);

            Assert.Equal(GameStateType.Initializing, GameStateManager.Current.Type);
            Assert.Contains("moba/gamedata/8/initData.json 200", startup.Content.Served);
            Assert.Contains(InitDataManager.instance.Heroes, hero => hero.entityName == "Warrior");
        }
    }

    // The unattended match host opens its room on the room server and enters its lobby as the room's
    // master.
    [Fact]
    public void HeadlessHostOpensItsRoomOnTheRoomServer()
    {
        using (Startup.Begin(new Settings(Settings.DefaultFile), true))
        {
            RunUntil(() => GameStateManager.Current != null && GameStateManager.Current.Type == GameStateType.RoomLobby);

            Assert.Equal(GameStateType.RoomLobby, GameStateManager.Current.Type);
            Assert.True(NetworkManager.instance.lobby.IsInRoom);
            Assert.True(NetworkManager.IsMultiplayerGameMaster);
        }
    }
}
