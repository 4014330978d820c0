using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// A report sent from the console of the started program (the start program hands typed lines to
/// DebugConsole.Execute): ReportSender posts the title, the device description, the build version
/// and the log (reportBattleLog: the battle log) to the bug tracker, the start's stand-in, which keeps
/// each report as an issue.
/// </summary>
public class ConsoleReportTests : IDisposable
{
    public ConsoleReportTests()
    {
        GuiScene.FreshProcess();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        GuiScene.ForgetInjectedServers();
    }

    [Fact]
    public void ReportLogTypedIntoTheConsolePostsTheLogToTheBugTracker()
    {
        using (Startup startup = Startup.Begin(new Settings(Settings.DefaultFile), false))
        {
            GuiScene.RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded, 60);

            Assert.Equal("Reported", DebugConsole.Execute("reportLog Crash_after_the_start"));
            GuiScene.RunUntil(() => startup.Tracker.Issues.Count > 0);

            Assert.Equal("Crash after the start ", GuiScene.Part(startup.Tracker.Issues[0], "title"));
            string description = GuiScene.Part(startup.Tracker.Issues[0], "description");
            Assert.StartsWith("Manual ReportLog\n", description);
            Assert.Contains("\nQuality: ", description);
            Assert.StartsWith("8#start.0", GuiScene.Part(startup.Tracker.Issues[0], "version"));
            Assert.Contains("Init data loaded", GuiScene.Part(startup.Tracker.Issues[0], "file_log"));

            // The battle log comes from the main scene's battle logger.
            Assert.Equal("Reported", DebugConsole.Execute("reportBattleLog"));
            GuiScene.RunUntil(() => startup.Tracker.Issues.Count > 1);
            Assert.StartsWith("BattleLog ", GuiScene.Part(startup.Tracker.Issues[1], "title"));
            Assert.StartsWith("Manual BattleLog\n", GuiScene.Part(startup.Tracker.Issues[1], "description"));
        }
    }
}
