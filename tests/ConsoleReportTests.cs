using System;
using System.Linq;
using Galmetec.ServerEngine.Client.Communication;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// A report sent from the console of the started program (the start program hands typed lines to
/// DebugConsole.Execute): ReportSender posts the title, the device description, the build version
/// and the log (reportBattleLog: the battle log) to the bug tracker, here a server of the test's own
/// that the tracker's host name points at.
/// </summary>
public class ConsoleReportTests : IDisposable
{
    public ConsoleReportTests()
    {
        PlayerLoop.Reset();
        GuiScene.ForgetInitData();
        RoomLobbyLogic.RoomData = null;
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        ServiceSettings.InjectedUrl = null;
        NetworkManager.InjectedMatchmakingAdress = string.Empty;
        XmppClient.InjectedServerAdress = string.Empty;
    }

    [Fact]
    public void ReportLogTypedIntoTheConsolePostsTheLogToTheBugTracker()
    {
        using (var tracker = new FormServer("{\"result\":true}"))
        using (Startup.Begin(new Settings(Settings.DefaultFile), false))
        {
            GuiScene.RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded, 60);
            PlayerLoop.hosts["issues.example"] = tracker.Url;

            Assert.Equal("Reported", DebugConsole.Execute("reportLog Crash_after_the_start"));
            GuiScene.RunUntil(() => tracker.Posts.Count > 0);

            string body = tracker.Posts.Single().Value;
            Assert.Equal("/api/issue/add", tracker.Posts[0].Key);
            Assert.Equal("Crash after the start ", FormServer.Field(body, "title"));
            string description = FormServer.Field(body, "description");
            Assert.StartsWith("Manual ReportLog\n", description);
            Assert.Contains("\nQuality: ", description);
            Assert.StartsWith("8#start.0", FormServer.Field(body, "version"));
            Assert.Contains("Init data loaded", FormServer.Field(body, "file_log"));

            // The battle log comes from the main scene's battle logger.
            Assert.Equal("Reported", DebugConsole.Execute("reportBattleLog"));
            GuiScene.RunUntil(() => tracker.Posts.Count > 1);
            Assert.StartsWith("BattleLog ", FormServer.Field(tracker.Posts[1].Value, "title"));
            Assert.StartsWith("Manual BattleLog\n", FormServer.Field(tracker.Posts[1].Value, "description"));
        }
    }
}
