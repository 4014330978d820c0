using System.Reflection;
using _GUI._Daikon.HUD;
using UnityEngine;
using Xunit;

public class DebugConsoleTests
{
    // Lines typed into the console, with the commands the debug manager joins at its start: a command
    // prints its handler's answer, a cheat on the local hero goes through DebugManager.RemoteCommand
    // (offline and with no hero it says so), and an unknown word is reported.
    [Fact]
    public void TypedLinesRunTheirHandlersAndUnknownWordsAreReported()
    {
        PlayerLoop.Reset();
        GuiScene.MainScene();
        NetworkManager.instance.isMultiplayer = false;

        string info = DebugConsole.Execute("info").ToString();
        Assert.StartsWith("is multiplayer: False", info);
        Assert.Equal(info, DebugConsole.LastLogMessage());
        Assert.Equal("no localhero", DebugConsole.Execute("WinGame"));
        Assert.Equal("Command nosuchword not found", DebugConsole.Execute("nosuchword"));
        Assert.Equal("Command nosuchword not found", DebugConsole.LastLogMessage());
    }

    // The console's clearBattleLog with the HUD's battle log in place, before the log has shown a
    // line: the panel is emptied and the stored history too.
    [Fact]
    public void ClearBattleLogEmptiesTheHistoryBeforeTheHudsLogShowsALine()
    {
        PlayerLoop.Reset();
        GuiScene.MainScene();
        HUDBattleLog hud = GuiScene.Control<HUDBattleLog>(Singleton<BattleLogger>.instance, log =>
        {
            var scroll = GuiScene.Child<dfScrollPanel>(log).gameObject.AddComponent<dfRecycleScroll>();
            typeof(HUDBattleLog).GetField("recycleScrollPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(log, scroll);
        });
        Singleton<BattleLogger>.instance.HudBattleLog = hud;
        BattleLogger.LogHistory.Add("old line");

        Assert.Equal("cleared", DebugConsole.Execute("clearBattleLog"));
        Assert.Empty(BattleLogger.LogHistory);
    }
}
