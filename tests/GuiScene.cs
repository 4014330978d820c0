using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using _GUI._Daikon.Core;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Menu.RoomLobby;
using _GUI._Daikon.Popup;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// What the jobs' tests build of the scenes and layouts: controls as a layout would hold them (the
/// popup, the menu layout's lobby), the updater scene's managers and the start program's main scene,
/// the minimap and hero prefab a unit's spawn reaches, a content server on loopback that serves the
/// files a test writes, with the outside host names the code downloads from pointed at it, and the
/// parts of an issue the bug tracker kept.
/// </summary>
internal static class GuiScene
{
    internal static readonly Settings settings = new Settings(Settings.DefaultFile);

    internal static T Child<T>(Component parent, string name = null) where T : Component
    {
        var child = new GameObject(name ?? typeof(T).Name);
        child.transform.parent = parent.transform;
        return child.AddComponent<T>();
    }

    // The common layout's popup and its dialog, which every menu and state shows its messages in.
    internal static UIPopup Popup()
    {
        var panel = new GameObject("Popup");
        panel.SetActive(false);
        panel.AddComponent<dfPanel>();
        UIPopup popup = panel.AddComponent<UIPopup>();
        popup.Dialog = Dialog(popup);
        panel.SetActive(true);
        return popup;
    }

    // A dialog as the layouts hold it, under a parent that is not awake yet.
    internal static UIDialog Dialog(Component parent)
    {
        UIDialog dialog = Child<dfPanel>(parent, "Dialog").gameObject.AddComponent<UIDialog>();
        dialog.textMessage = Child<dfLabel>(dialog, "Message");
        dialog.buttonLeft = Button(dialog, "ButtonLeft");
        dialog.buttonCenter = Button(dialog, "ButtonCenter");
        dialog.buttonRight = Button(dialog, "ButtonRight");
        dialog.FullScreenBackground = Child<dfPanel>(dialog, "FullScreenBackground");
        dialog.preloader = Child<dfSprite>(dialog, "Preloader").gameObject;
        return dialog;
    }

    private static dfButton Button(Component parent, string name)
    {
        dfButton button = Child<dfButton>(parent, name);
        button.BackgroundSprite = "button-red";
        button.FocusSprite = "button-red-focus";
        button.gameObject.AddComponent<ControlNavigation>();
        return button;
    }

    /// <summary>
    /// A GUI element of the layout, holding the df controls its fields name.
    /// </summary>
    internal static T Control<T>(Component parent, Action<T> setup = null) where T : Component
    {
        return Scenes.Control(parent.gameObject, setup);
    }

    // The menu layout with its room lobby, and what the lobby's lists are built from.
    internal static void MenuLayout()
    {
        var menus = new GameObject("iPad3_LayoutMenu");
        menus.transform.parent = GUIManager.instance.guiContainer;
        menus.AddComponent<dfGUIManager>();
        menus.AddComponent<dfInputManager>();
        var layout = menus.AddComponent<UIMenuLayout>();
        var lobby = Scenes.Control<UIRoomLobby>(menus);
        var atlas = new GameObject("Atlas").AddComponent<dfAtlas>();
        lobby.playerListItemWestPrefab = lobby.playerListItemEastPrefab = PlayerLoop.CreatePrefab("Player");
        lobby.playerListItemWestPrefab.AddComponent<dfButton>();
        Scenes.Control<PlayerLobbyListItemDaikon>(lobby.playerListItemWestPrefab).labelPlayerName.Atlas = atlas;
        lobby.championItemListPrefab = PlayerLoop.CreatePrefab("Champion");
        lobby.championItemListPrefab.AddComponent<dfButton>();
        Scenes.Fill(lobby.championItemListPrefab.AddComponent<UIRoomLobbyChampionCard>());
        lobby.startButton.Click += lobby.OnStartButton;
        layout.menuItems = new[] { new UIMenuItem { Type = UIMenuType.RoomLobby, Menu = lobby } };
        LayoutManager.instance.currentMenuLayout = layout;
    }

    // What a fresh process has before the start program runs: no init data loaded yet, no room
    // found by the matchmaking.
    internal static void FreshProcess()
    {
        PlayerLoop.Reset();
        ForgetInitData();
        RoomLobbyLogic.RoomData = null;
    }

    // The addresses a started program's messages file injected name servers that are gone once it
    // ends, and so is the backend's session its last login was given.
    internal static void ForgetInjectedServers()
    {
        Galmetec.ServerEngine.Client.Communication.ServiceSettings.InjectedUrl = null;
        Galmetec.ServerEngine.Client.Communication.CommunicationManager.SessionToken = null;
        NetworkManager.InjectedMatchmakingAdress = string.Empty;
        XmppClient.InjectedServerAdress = string.Empty;
    }

    // What a fresh process has: no init data loaded yet.
    internal static void ForgetInitData()
    {
        typeof(InitDataManager).GetField("dataLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    // The updater scene's managers as the main scene finds them (the build's info the licence gate
    // made from the resources, the languages, the downloader, the quality, and the updater, its own
    // start long over), then the start program's main scene, loaded as the updater loads it, its
    // managers starting with the shipped init data; GameManager does not start, as its start would
    // enter the game's state machine.
    internal static UpdateManager MainScene()
    {
        Scenes.RegisterResources(settings);
        UnityEngine.Object.Instantiate(Resources.Load("BuildInfo"));
        new GameObject("LanguageManager").AddComponent<LanguageManager>();
        new GameObject("FileDownloader").AddComponent<FileDownloader>();
        new GameObject("QualityManager").AddComponent<QualityManager>();
        var holder = new GameObject("UpdateManager");
        holder.SetActive(false);
        UpdateManager updater = holder.AddComponent<UpdateManager>();
        updater.guiContainers = new List<GameObject>();
        updater.enabled = false;
        holder.SetActive(true);
        PlayerLoop.RegisterScene("main", () =>
        {
            Scenes.Main(settings, false);
            GameObject.Find("InitDataManager").GetComponent<InitDataManager>().LoadDataFromJson();
            GameObject.Find("GameManager").GetComponent<Assets.game.GameManager>().enabled = false;
        });
        Application.LoadLevel("main");
        PlayerLoop.RunFrame();
        return updater;
    }

    // The map's minimap, whose extent the entities' quadtree takes, and the map's pathfinding. The
    // minimap's drawing has no camera to draw with here.
    internal static GameObject Minimap()
    {
        var map = new GameObject("Minimap");
        map.SetActive(false);
        PawnDrawer pawns = map.AddComponent<PawnDrawer>();
        MinimapScreener minimap = map.AddComponent<MinimapScreener>();
        minimap.mapLeftBot = new Vector2(-50, -50);
        minimap.mapSize = new Vector2(100, 100);
        minimap.fullViewMapPlane = new GameObject("MapPlane").transform;
        map.SetActive(true);
        minimap.enabled = false;
        pawns.enabled = false;
        map.AddComponent<QuadTreeSystem>();
        map.AddComponent<AstarPath>();
        return map;
    }

    // The heroes' prefab the PlayerManager spawns.
    internal static Hero HeroPrefab()
    {
        GameObject prefab = PlayerLoop.CreatePrefab("Hero");
        prefab.AddComponent<Seeker>();
        prefab.AddComponent<lolAvoidance>();
        prefab.AddComponent<EntityPath>();
        Hero hero = prefab.AddComponent<Hero>();
        hero.EntityType = EType.Hero;
        prefab.AddComponent<HeroMasterController>();
        PlayerManager.instance.prefab = hero;
        return hero;
    }

    // A team's hero spawn point, as the map's spawn points give it to the entity manager.
    internal static void HeroSpawn(Team team, Vector3 point)
    {
        var spawn = new DictionaryTeam<DictionaryEType<List<Vector3>>>();
        spawn[team] = new DictionaryEType<List<Vector3>>();
        spawn[team][EType.Hero] = new List<Vector3> { point };
        EntityManager.instance.spawn = spawn;
    }

    // A content server serving the files (path -> text) written to a folder of the tests' own, the
    // host names the code downloads from pointed at it.
    internal static ContentServer Content(Dictionary<string, string> files)
    {
        string folder = Path.Combine(AppContext.BaseDirectory, "TestContent");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        foreach (var file in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file.Key)));
            File.WriteAllText(Path.Combine(folder, file.Key), file.Value);
        }
        var server = new ContentServer(folder, 0);
        server.Start();
        PlayerLoop.hosts["devserver.example"] = server.Url;
        return server;
    }

    // A part of an issue the bug tracker kept, as text.
    internal static string Part(string issue, string name)
    {
        return File.ReadAllText(Path.Combine(issue, name));
    }

    internal static void RunUntil(Func<bool> done, int seconds = 10)
    {
        DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < deadline)
        {
            PlayerLoop.RunFrame();
            Thread.Sleep(5);
        }
        Assert.True(done(), "timed out");
    }
}
