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
}
