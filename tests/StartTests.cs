using System;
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
        GuiScene.ForgetInitData();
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

    // The unattended match host opens its room on the room server and enters its lobby as the room's
    // master.
    [Fact]
    public void HeadlessHostOpensItsRoomOnTheRoomServer()
    {
        using (Startup.Begin(new Settings(Settings.DefaultFile), true))
        {
            GuiScene.RunUntil(() => GameStateManager.Current != null && GameStateManager.Current.Type == GameStateType.RoomLobby, 60);

            Assert.Equal(GameStateType.RoomLobby, GameStateManager.Current.Type);
            Assert.True(NetworkManager.instance.lobby.IsInRoom);
            Assert.True(NetworkManager.IsMultiplayerGameMaster);
        }
    }
}
