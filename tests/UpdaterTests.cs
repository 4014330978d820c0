using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using _GUI._Daikon.Popup;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// The updater's side of the start: the server messages and the game version it downloads from the
/// content server, shown by the main menu state, and the start that goes on offline from the last
/// start's cache when the content server can't be reached.
/// </summary>
public class UpdaterTests : IDisposable
{
    private static readonly FieldInfo serverGameVersion = typeof(UpdateManager).GetField("serverGameVersion", BindingFlags.NonPublic | BindingFlags.Static);
    private ContentServer content;
    private UIPopup popup;

    public UpdaterTests()
    {
        PlayerLoop.Reset();
        PlayerPrefs.DeleteKey(PrefsKeys.UpdateMessages);
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        if (content != null)
            content.Dispose();
        PlayerPrefs.DeleteKey(PrefsKeys.UpdateMessages);
        serverGameVersion.SetValue(null, -1);
        NetworkManager.isOfflineMode = ServiceManager.ServiceCrash = false;
        ServiceManager.User = null;
        GuiScene.ForgetInjectedServers();
    }

    // The updater with its messages file on the content server, and the main scene's main menu
    // state (current) whose check shows them in the common layout's popup.
    private MainMenuState MainMenu(string messages)
    {
        content = GuiScene.Content(new Dictionary<string, string> { { "moba/gamedata/messagesAndroid", messages } });
        GuiScene.MainScene();
        popup = GuiScene.Popup();
        GameStateManager.Current = GameStates.instance.GetGameStateItem(GameStateType.MainMenu);
        return MainMenuState.instance;
    }

    private static Queue<UpdateManager.UpdateMessage> Download()
    {
        UpdateManager.instance.CheckGameVersion();
        GuiScene.RunUntil(() => UpdateManager.instance.MessagesToDisplay != null);
        return UpdateManager.instance.MessagesToDisplay;
    }

    // Only the messages between their start and expiry are queued; the main menu shows each in the
    // popup until it is confirmed, and a confirmed message is not shown again.
    [Fact]
    public void MessagesInTheirTimeAreShownOnceByTheMainMenu()
    {
        MainMenuState menu = MainMenu("8\nold 2000-01-01 2000-01-02 Maintenance is over\nnow 2000-01-01 2100-01-01 Welcome<br>back\nlater 2099-01-01 2100-01-01 Coming soon\n");

        Assert.Equal(new[] { "Welcome\nback" }, Download().Select(m => m.Text));
        Assert.Equal(8, UpdateManager.ServerGameVersion);
        Assert.False(NetworkManager.isOfflineMode);

        menu.CheckGameVersionAndShowMessages();
        Assert.True(popup.IsVisible);
        Assert.Equal("Welcome\nback", popup.Dialog.textMessage.Text);
        Assert.True(dfInputManager.ClickControl(popup.Dialog.buttonCenter));
        Assert.False(popup.IsVisible);
        Assert.Empty(UpdateManager.instance.MessagesToDisplay);

        Assert.Empty(Download());
    }

    // A message marked <offline> turns the game offline (no backend calls) while it is in force, and
    // is shown on every start made online, even once confirmed.
    [Fact]
    public void OfflineMessageTurnsTheGameOfflineAndComesBackOnEveryOnlineStart()
    {
        MainMenu("8\ndown 2000-01-01 2100-01-01 <offline>Servers are down\n");
        PrefsKeys.MarkMessageRead("down");

        UpdateManager.UpdateMessage message = Download().Single();
        Assert.Equal("Servers are down", message.Text);
        Assert.True(message.ForceOffline);
        Assert.True(NetworkManager.isOfflineMode);
        Assert.True(ServiceManager.ServiceCrash);
    }

    // A server game version above the client's (8) forces the game offline with the new-version
    // popup; confirming it goes on to the menu.
    [Fact]
    public void ServerVersionAboveTheClientsForcesOfflineWithTheNewVersionPopup()
    {
        MainMenuState menu = MainMenu("9\n");
        Assert.Empty(Download());

        menu.CheckGameVersionAndShowMessages();
        Assert.Equal(UIPopup.PopupType.NEW_VERSION_AVAILABLE, popup.CurrentPopupType);
        Assert.True(popup.IsVisible);
        Assert.True(NetworkManager.isOfflineMode);
        Assert.True(ServiceManager.ServiceCrash);
        Assert.True(dfInputManager.ClickControl(popup.Dialog.buttonCenter));
        Assert.False(popup.IsVisible);
    }

    // A start whose content server can't be reached goes on offline from what the last start cached
    // (the build and file lists, the bundles and the init data) into the main scene's state machine.
    [Fact]
    public void StartWithTheContentServerDownGoesOnOfflineFromTheLastStartsCache()
    {
        var settings = new Settings(Settings.DefaultFile);
        GuiScene.ForgetInitData();
        using (Startup.Begin(settings, false))
            GuiScene.RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded, 60);
        Assert.False(NetworkManager.isOfflineMode);

        PlayerLoop.Reset();
        GuiScene.ForgetInitData();
        Scenes.Register(settings, false);
        Application.LoadLevel(0);
        GuiScene.RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded, 60);

        Assert.Equal(GameStateType.Initializing, GameStateManager.Current.Type);
        Assert.True(NetworkManager.isOfflineMode);
        Assert.True(ServiceManager.ServiceCrash);
        Assert.Contains(InitDataManager.instance.Heroes, hero => hero.entityName == "Warrior");
    }

    // A file the update list names but the version list lacks is not downloaded, and the start goes
    // on into the main scene's state machine.
    [Fact]
    public void FileTheVersionListLacksIsSkippedAndTheStartGoesOn()
    {
        string shipped = Path.Combine(AppContext.BaseDirectory, "content");
        string folder = Path.Combine(AppContext.BaseDirectory, "TestContent");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(folder, Path.GetRelativePath(shipped, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        foreach (string list in Directory.GetFiles(Path.Combine(folder, "moba/gamedata/8"), "filesToUpdate_*"))
            File.AppendAllText(list, "Extra.unity3d\n");
        var settings = new Settings(Settings.DefaultFile);
        settings.Server("content")["folder"] = folder;
        GuiScene.ForgetInitData();

        using (Startup.Begin(settings, false))
            GuiScene.RunUntil(() => GameStateManager.Current != null && InitDataManager.instance.DataLoaded, 60);
        Assert.Equal(GameStateType.Initializing, GameStateManager.Current.Type);
    }
}
