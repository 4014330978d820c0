using System;
using System.Collections.Generic;
using Host;
using MatchmakingClient;
using QuickgameData;
using UnityEngine;
using Xunit;

/// <summary>
/// The console's server commands in the started program: the fixed LAN address that "lan" selects and
/// the production matchmaking host that "SetServers production" selects for the next start are among
/// the outside addresses the start's settings point at the stand-ins on this machine, so the room
/// server and the matchmaking stand-in answer them.
/// </summary>
public class ConsoleServerTests : IDisposable
{
    public ConsoleServerTests()
    {
        GuiScene.FreshProcess();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        // The started game saved the prefs; the next test's start reads them again.
        PlayerPrefs.DeleteKey(PrefsKeys.Servers);
        PlayerPrefs.Save();
        GuiScene.ForgetInjectedServers();
    }

    [Fact]
    public void LanAndTheProductionServersReachTheStandInsOnThisMachine()
    {
        var returns = new List<QuickgameStatus>();
        Action<QuickgameOperationCodes, QuickgameStatus, string, string> onReturn = (operation, status, token, address) => returns.Add(status);
        QuickGameClient.Instance.OnRequestReturn += onReturn;
        try
        {
            using (Startup.Begin(new Settings(Settings.DefaultFile), false))
            {
                GuiScene.RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded, 60);
                DebugConsole.Execute("lan");
                NetworkManager.instance.JoinLobby();
                DebugConsole.Execute("mm 3");
                GuiScene.RunUntil(() => NetworkManager.instance.lobby.IsInLobby() && returns.Count > 0);
                Assert.Equal(QuickgameStatus.Ok, returns[0]);
                DebugConsole.Execute("SetServers production");
            }

            // The next start takes the production servers.
            PlayerLoop.Reset();
            GuiScene.ForgetInitData();
            using (Startup.Begin(new Settings(Settings.DefaultFile), false))
            {
                GuiScene.RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded, 60);
                Assert.Equal(NetworkManager.matchmakingAdresses["production"], QuickGameClient.serverAddress);
                DebugConsole.Execute("mm 4");
                GuiScene.RunUntil(() => returns.Count > 1);
                Assert.Equal(QuickgameStatus.Ok, returns[1]);
            }
        }
        finally
        {
            QuickGameClient.Instance.OnRequestReturn -= onReturn;
        }
    }
}
