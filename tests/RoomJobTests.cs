using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using _GUI._Daikon.Menu.Play;
using _GUI._Daikon.Popup;
using Assets._Client;
using Assets._Network.Codes;
using Assets._Network.Photon;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using Assets.maps;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;
using MatchmakingClient;
using QuickgameData;
using UnityEngine;
using Xunit;
using ClientState = Assets._Network.Photon.LoadbalancingApi.ClientState;
using LoadBalancingClient = Assets._Network.Photon.LoadbalancingApi.LoadBalancingClient;

/// <summary>
/// The room jobs on the in-process Photon room server, reached at a loopback master address of its
/// own for each test. The NetworkManager is a player's, or the match host's where the job runs on
/// the host. The others run in processes of their own: here they are LoadBalancing clients of the
/// game's Player (Remote), pumped by the test, that keep the events they get; where a job needs a
/// player's own calls, the player is the game's PhotonGame and the call runs with it (AsPlayer).
/// The scene is the start program's main scene in its main menu, with the popup the connecting
/// state shows and the maps of the menus.
/// </summary>
public class RoomJobTests : IDisposable
{
    private static int lastPort = 5100;
    private readonly string master = "localhost:" + Interlocked.Increment(ref lastPort);
    private readonly List<LoadBalancingClient> clients = new List<LoadBalancingClient>();
    private readonly NetworkManager network;

    public RoomJobTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0.1f;
        // What a fresh process has: no matched room, no match host, online.
        RoomLobbyLogic.RoomData = null;
        HeadlessMasterClient.IsRunning = HeadlessMasterClient.TestBots = false;
        NetworkManager.isOfflineMode = false;
        GuiScene.MainScene();
        GameStateManager.Current = GameStates.instance.GetGameStateItem(GameStateType.MainMenu);
        GuiScene.Popup();
        MapManager.instance.maps = new[] { new Map { mapName = "3x3_arena", mapType = MapType.Map3x3 } };
        network = NetworkManager.instance;
        network.MasterServerAdress = master;
        PlayerLoop.RunFrame();
    }

    public void Dispose()
    {
        foreach (LoadBalancingClient client in clients)
            client.Disconnect();
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0;
        RoomLobbyLogic.RoomData = null;
        HeadlessMasterClient.IsRunning = false;
        PrefsKeys.RemoveReconnectData();
        PlayerPrefs.DeleteKey(PrefsKeys.LastMatchHeroID);
        PlayerPrefs.DeleteKey(PrefsKeys.Servers);
        PlayerPrefs.DeleteKey("TestBotsData");
        QuickGameClient.serverAddress = null;
    }

    /// <summary>
    /// Another process's client of the room server: a LoadBalancing client of the game's Player.
    /// </summary>
    private sealed class Remote : LoadBalancingClient
    {
        public readonly List<EventData> Events = new List<EventData>();

        protected internal override Player CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
        {
            return actorProperties == null ? new Player(actorName, actorNumber, isLocal) : new Player(actorName, actorNumber, isLocal, actorProperties);
        }

        public override void OnEvent(EventData photonEvent)
        {
            base.OnEvent(photonEvent);
            Events.Add(photonEvent);
        }
    }

    /// <summary>
    /// Frames of the game, each after the test's clients have taken what the server sent them.
    /// </summary>
    private void RunUntil(Func<bool> done)
    {
        DateTime deadline = DateTime.UtcNow.AddSeconds(10);
        while (!done() && DateTime.UtcNow < deadline)
        {
            foreach (LoadBalancingClient client in clients)
                client.loadBalancingPeer.Service();
            PlayerLoop.RunFrame();
        }
        Assert.True(done(), "timed out");
    }

    /// <summary>
    /// Another player's client (or the match host's), connected to the room server.
    /// </summary>
    private T Connect<T>(string name) where T : LoadBalancingClient, new()
    {
        var client = new T { MasterServerAddress = master, AutoJoinLobby = false };
        client.loadBalancingPeer.ChannelCount = NetworkManager.Channel.Count();
        client.LocalPlayer.Name = name;
        clients.Add(client);
        client.Connect();
        RunUntil(() => client.State == ClientState.Authenticated);
        return client;
    }

    /// <summary>
    /// The match host of a game server, on no team: it opens a room that only it is in, which the
    /// lobby lists as empty, for a player to take.
    /// </summary>
    private Remote Host(string roomName, Hashtable properties = null)
    {
        Remote host = Connect<Remote>("host");
        host.LocalPlayer.Team = Team.None;
        host.OpCreateRoom(roomName, true, true, 11, properties, new[] { "Map", "MapType", "Tag", "Draft", "MatchID", "RoomState", "DisplayName", "GameMode" });
        RunUntil(() => host.State == ClientState.Joined);
        return host;
    }

    // The create-game menu takes the first map and, pressed, puts the player into the
    // empty room of a match host with the custom game's name, map and tag, then into its lobby.
    [Fact]
    public void CreateGameMenuTakesAnEmptyHostRoomForTheCustomGame()
    {
        Remote host = Host("hosted");
        var errors = new List<Errors>();
        network.DisconnectCallback += errors.Add;

        CreateGameMenu();
        Assert.True(dfInputManager.ClickControl("PlayGame"));
        RunUntil(() => GameStateManager.Current.Type == GameStateType.RoomLobby);

        Assert.Empty(errors);
        Assert.Equal("hosted", network.CurrentRoom.idName);
        RunUntil(() => new Assets._Network.Room(host.currentPhotonRoom).tag == RoomTag.CUSTOMROOM);
        var room = new Assets._Network.Room(host.currentPhotonRoom);
        Assert.StartsWith("test_room", room.displayName);
        Assert.Equal("3x3_arena", room.mapName);
        Assert.Equal(2, host.currentPhotonRoom.PlayersList.Count);
    }

    /// <summary>
    /// The create-game menu as the menu layout holds it, with its map list item.
    /// </summary>
    private static void CreateGameMenu()
    {
        var panel = new GameObject("CreateGame");
        panel.AddComponent<dfPanel>();
        var menu = panel.AddComponent<UICreateGame>();
        menu.mapList = GuiScene.Child<dfScrollPanel>(menu, "MapList");
        menu.mapListItemPrefab = PlayerLoop.CreatePrefab("MapListItem");
        menu.mapListItemPrefab.AddComponent<dfButton>();
        menu.mapListItemPrefab.AddComponent<UIMapScrollListItem>();
        menu.playGameButton = GuiScene.Child<dfButton>(menu, "PlayGame");
        PlayerLoop.RunFrame();
    }

    // With no match host's room free, creating a game ends in "no servers available".
    [Fact]
    public void CreateGameWithNoFreeHostRoomSaysNoServersAreAvailable()
    {
        CreateGameMenu();
        Assert.True(dfInputManager.ClickControl("PlayGame"));
        RunUntil(() => UIPopup.instance.CurrentPopupType == UIPopup.PopupType.NO_AVAILABLE_SERVERS);

        Assert.Equal(GameStateType.ConnectingRoom, GameStateManager.Current.Type);
        Assert.False(network.lobby.IsInRoom);
    }

    // A custom game another player made in a host's room is listed by the join-game menu,
    // which joins the one it selected and goes to its lobby.
    [Fact]
    public void JoinGameMenuListsACustomGameAndJoinsIt()
    {
        Remote host = Host("hosted", new Hashtable
        {
            { "Map", "3x3_arena" }, { "MapType", MapType.Map3x3 }, { "Tag", RoomTag.CUSTOMROOM }, { "DisplayName", "test_room123" },
            { "RoomState", RoomState.Open }, { "Draft", DraftType.AllPick }, { "GameMode", GameMode.Classic }
        });
        Remote creator = Connect<Remote>("creator");
        creator.OpJoinRoom("hosted");
        RunUntil(() => creator.State == ClientState.Joined);
        var panel = new GameObject("JoinGame");
        panel.AddComponent<dfPanel>();
        var menu = panel.AddComponent<UIJoinGame>();
        menu.roomsList = GuiScene.Child<dfScrollPanel>(menu, "RoomsList");
        menu.gameListItemPrefab = PlayerLoop.CreatePrefab("GameListItem");
        menu.gameListItemPrefab.AddComponent<dfButton>();
        var item = menu.gameListItemPrefab.AddComponent<UIGameScrollListItem>();
        item.playerLabel = GuiScene.Child<dfLabel>(item, "Players");
        item.mapLabel = GuiScene.Child<dfLabel>(item, "Map");
        menu.joinButton = GuiScene.Child<dfButton>(menu, "Join");
        menu.labelNoRooms = GuiScene.Child<dfLabel>(menu, "NoRooms");
        menu.labelRefreshing = GuiScene.Child<dfLabel>(menu, "Refreshing");

        RunUntil(() => menu.roomsList.Controls.Count == 1);
        Assert.StartsWith("test_room123", menu.roomsList.Controls[0].GetComponent<UIGameScrollListItem>().playerLabel.Text);
        Assert.True(menu.joinButton.IsEnabled);
        menu.OnJoinClick(menu.joinButton, null);
        RunUntil(() => GameStateManager.Current.Type == GameStateType.RoomLobby);

        Assert.Equal("hosted", network.CurrentRoom.idName);
        Assert.Equal(3, host.currentPhotonRoom.PlayersList.Count);
    }

    /// <summary>
    /// A call a player's own game makes, run here with the NetworkManager's client made that
    /// player's for the call.
    /// </summary>
    private void AsPlayer(PhotonGame player, Action call)
    {
        PhotonGame own = network.photonInstance;
        network.photonInstance = player;
        try
        {
            call();
        }
        finally
        {
            network.photonInstance = own;
        }
    }

    private static Assets._Network.Photon.Player Seen(LoadBalancingClient viewer, LoadBalancingClient player)
    {
        return viewer.currentPhotonRoom == null ? null : viewer.currentPhotonRoom.GetPlayer(player.LocalPlayer.ID);
    }

    // In the lobby of a match host's room, two players take a slot, a champion and its
    // skin through RoomLobbyLogic; the host applies each choice to the player, and each player
    // sees the other's. A seat or a champion a teammate has taken is refused.
    [Fact]
    public void PlayersInTheLobbySeeEachOthersSlotChampionAndSkin()
    {
        // The init data, and the player's champion with the armor (its skin) the profile binds.
        InitDataManager data = InitDataManager.instance;
        data.OutGameInventoryItems.Add(new EquipmentItem { DefId = "WarriorArmor", ItemType = EquipmentItemType.Armor, SkinName = "WarriorSkin2" });
        var warrior = new HeroUserData { DefId = "Warrior" };
        warrior.ItemSlots.Add(new ItemSlot { BindedItem = new Item { DefId = "WarriorArmor" } });
        for (int i = 0; i < 3; i++)
            warrior.SkillUpgrades.Add(new SkillUpgrade { Values = new[] { 1, 2, 3 } });
        data.OutGameHeroes.Single(hero => hero.HeroDefId == "Warrior").HeroDataBaseValues = warrior;

        // The match host opens the room and runs its lobby; the players join it on the west team.
        HeadlessMasterClient.IsRunning = true;
        network.CreateRoom("lobby", MapManager.instance.maps[0], RoomTag.PVP, false, DraftType.AllPick);
        RunUntil(() => network.lobby.IsInRoom);
        RoomLobbyLogic.Initialize();
        PhotonGame a = Connect<PhotonGame>("a"), b = Connect<PhotonGame>("b");
        a.LocalPlayer.Team = b.LocalPlayer.Team = Team.West;
        a.LocalPlayer.SlotNumber = 0;
        b.LocalPlayer.SlotNumber = 2;
        a.OpJoinRoom("lobby");
        b.OpJoinRoom("lobby");
        RunUntil(() => Seen(a, b) != null && Seen(b, a) != null && Seen(b, a).HeroID > 0 && Seen(a, b).HeroID > 0);
        // The first player's arrival starts the lobby's countdown.
        Assert.InRange(RoomLobbyLogic.instance.MilisecondsToStartGame, 20000, 30000);

        AsPlayer(a, () =>
        {
            RoomLobbyLogic.ChooseSlotAndTeam(1, Team.West);
            RoomLobbyLogic.ChooseCharacter("Warrior");
            RoomLobbyLogic.SetHeroParams("Warrior");
        });
        RunUntil(() => Seen(b, a).CharacterName == "Warrior" && Seen(b, a).SlotNumber == 1);
        Assert.Equal(Team.West, Seen(b, a).Team);
        Assert.Equal("WarriorSkin2", Seen(b, a).HeroParams.armor);
        Assert.Equal(3, Seen(b, a).HeroParams.skillCustomizations[0].third);

        // A seat and a champion a teammate has taken are refused; another champion goes through.
        AsPlayer(a, () => RoomLobbyLogic.ChooseSlotAndTeam(2, Team.West));
        AsPlayer(b, () => RoomLobbyLogic.ChooseCharacter("Warrior"));
        AsPlayer(b, () => RoomLobbyLogic.ChooseCharacter("Sorceress"));
        RunUntil(() => Seen(a, b).CharacterName == "Sorceress");
        Assert.Equal(2, Seen(a, b).SlotNumber);
        Assert.Equal(1, Seen(b, a).SlotNumber);
        Assert.Equal("Warrior", Seen(a, a).CharacterName);
    }

    private Remote Join(string name, string roomName, Team team)
    {
        Remote player = Connect<Remote>(name);
        player.LocalPlayer.Team = team;
        player.OpJoinRoom(roomName);
        RunUntil(() => player.State == ClientState.Joined);
        return player;
    }

    private static List<Hashtable> Chats(Remote player)
    {
        return player.Events.Where(e => e.Code == (byte)GameEvent.ChatMessage).Select(e => (Hashtable)e[Assets._Network.Photon.LoadbalancingApi.ParameterCode.Data]).ToList();
    }

    // A line typed with the console's msg goes to everyone in the match with the sender's
    // name; a line for the allies reaches only the sender's team.
    [Fact]
    public void ChatReachesTheRoomOrOnlyTheTeam()
    {
        Remote host = Host("match");
        Remote ally = Join("ally", "match", Team.West), enemy = Join("enemy", "match", Team.East);
        network.PlayerName = "me";
        network.PlayerTeam = Team.West;
        network.JoinRoom("match");
        RunUntil(() => network.lobby.IsInRoom && ally.currentPhotonRoom.PlayersList.Count == 4);

        DebugConsole.Execute("msg good luck");
        network.SendChat("push top", true);
        RunUntil(() => Chats(ally).Count == 2);

        Assert.Equal(new[] { "good luck", "push top" }, Chats(ally).Select(chat => chat[(byte)EventProperty.ChatMessage]));
        Assert.All(Chats(ally), chat => Assert.Equal("me", chat[(byte)EventProperty.ChatSender]));
        Assert.Equal(new[] { "good luck" }, Chats(enemy).Select(chat => chat[(byte)EventProperty.ChatMessage]));
        Assert.Equal(new[] { "good luck" }, Chats(host).Select(chat => chat[(byte)EventProperty.ChatMessage]));
    }

    /// <summary>
    /// A match its host runs: the room, listed as playing with its match id, and the roster the
    /// host sent at the start, which the server keeps for those who join later.
    /// </summary>
    private Remote RunningMatch(params IPlayer[] roster)
    {
        Remote host = Host("match", new Hashtable { { "Map", "3x3_arena" }, { "RoomState", RoomState.Playing }, { "MatchID", 42L } });
        host.loadBalancingPeer.OpRaiseEvent((byte)GameEvent.BotPlayerData, new Hashtable { { (byte)0, roster } }, true, 0, EventCaching.ReplaceCache, ReceiverGroup.Others);
        return host;
    }

    // The main menu's reconnect offer, accepted, takes the player back into the match it
    // left, on the game server the prefs keep, where it takes back its hero and goes on to load
    // the match.
    [Fact]
    public void ReconnectOfferTakesThePlayerBackToItsHeroInTheMatch()
    {
        var me = new PlayerInfo { Name = "me", CharacterName = "Warrior", HeroID = 12, Team = Team.East, HeroParams = new Assets._Skins.HeroParams() };
        var bot = new PlayerInfo { Name = "bot", CharacterName = "Sorceress", HeroID = 13, Team = Team.West, IsBot = true, HeroParams = new Assets._Skins.HeroParams() };
        Remote host = RunningMatch(me, bot);
        PlayerPrefs.SetString(PrefsKeys.RoomName, "match");
        PlayerPrefs.SetString(PrefsKeys.GameServer, master);
        PlayerPrefs.SetInt(PrefsKeys.LastMatchHeroID, 12);

        MainMenuState.instance.RequestReconnect();
        Assert.True(dfInputManager.ClickControl("ButtonRight"));
        RunUntil(() => GameStateManager.Current.Type == GameStateType.LoadingGame);

        Assert.Equal("match", network.CurrentRoom.idName);
        Assert.Equal(12, network.LocalPlayer.HeroID);
        Assert.Equal(Team.East, network.LocalPlayer.Team);
        IPlayer[] roster = Assets._Manager.PlayerManager.instance.PlayersInRoomOnStart.ToArray();
        Assert.Equal(new[] { "me", "bot" }, roster.Select(player => player.Name));
        Assert.Equal(network.LocalPlayer.ID, roster[0].ID);
        Assert.Equal(2, host.currentPhotonRoom.PlayersList.Count);
    }

    // When the match is over and its room gone, the reconnect ends in "game ended" and
    // the reconnect data is dropped, so the offer does not come back.
    [Fact]
    public void ReconnectToAMatchThatIsOverSaysGameEndedAndForgetsIt()
    {
        Host("other");
        PlayerPrefs.SetString(PrefsKeys.RoomName, "match");
        PlayerPrefs.SetString(PrefsKeys.GameServer, master);

        MainMenuState.instance.OnReconnectToGame();
        RunUntil(() => UIPopup.instance.CurrentPopupType == UIPopup.PopupType.GAME_ENDED);

        Assert.False(PrefsKeys.HasReconnectData);
        Assert.False(network.lobby.IsInRoom);
    }

    // The console's spectate finds the running match by its id in the lobby and joins it
    // as a spectator, who watches from the west side and goes on to load the match.
    [Fact]
    public void SpectateJoinsTheRunningMatchOfTheIdAsASpectator()
    {
        var bot = new PlayerInfo { Name = "bot", CharacterName = "Sorceress", HeroID = 13, Team = Team.East, IsBot = true, HeroParams = new Assets._Skins.HeroParams() };
        Remote host = RunningMatch(bot);

        DebugConsole.Execute("spectate 42");
        RunUntil(() => GameStateManager.Current.Type == GameStateType.LoadingGame);

        Assert.Equal("match", network.CurrentRoom.idName);
        Assert.True(network.Spectator);
        Assert.Equal(Team.West, network.LocalPlayer.Team);
        Assert.Equal("bot", Assets._Manager.PlayerManager.instance.PlayersInRoomOnStart.Single().Name);
        RunUntil(() => host.currentPhotonRoom.PlayersList.Last().IsSpectator);
    }

    // A cheat, the player's side: one typed into the console of a player in a match goes to
    // the room's master client over Photon, with the typed words and the player's hero (none yet
    // here: -1).
    [Fact]
    public void CheatTypedByAPlayerGoesToTheMasterClient()
    {
        Remote host = Host("match");
        Remote ally = Join("ally", "match", Team.West);
        network.JoinRoom("match");
        RunUntil(() => network.lobby.IsInRoom);

        Assert.Equal("sent", DebugConsole.Execute("SetMoney 500"));
        RunUntil(() => host.Events.Any(e => e.Code == (byte)GameEvent.DebugCommands));

        Hashtable cheat = (Hashtable)host.Events.Single(e => e.Code == (byte)GameEvent.DebugCommands)[Assets._Network.Photon.LoadbalancingApi.ParameterCode.Data];
        Assert.Equal(-1, cheat[(byte)DebugProperty.ID]);
        Assert.Equal((byte)DebugAction.Cheat, cheat[(byte)DebugProperty.Action]);
        Assert.Equal(new[] { "SetMoney", "500" }, cheat[(byte)DebugProperty.Arguments]);
        Assert.DoesNotContain(ally.Events, e => e.Code == (byte)GameEvent.DebugCommands);
    }

    // A cheat, the master's side: the match host runs a player's cheat against that player's
    // hero, which it spawned, and answers the other clients with the console's reply.
    [Fact]
    public void MasterRunsAPlayersCheatOnItsHeroAndAnswers()
    {
        HeadlessMasterClient.IsRunning = true;
        network.CreateRoom("match", MapManager.instance.maps[0], RoomTag.PVP, false, DraftType.AllPick);
        RunUntil(() => network.lobby.IsInRoom);
        Remote player = Join("player", "match", Team.West);
        Hero hero = SpawnHero(new PlayerInfo { ID = player.LocalPlayer.ID, Name = "player", CharacterName = "Warrior", Team = Team.West, HeroID = 80, SlotNumber = 0, HeroParams = new Assets._Skins.HeroParams() });

        // What the player's DebugManager.RemoteCommand sends for "SetMoney 500" (see above).
        var cheat = new Hashtable { { (byte)DebugProperty.ID, 80 }, { (byte)DebugProperty.Action, DebugAction.Cheat }, { (byte)DebugProperty.Arguments, new[] { "SetMoney", "500" } } };
        player.loadBalancingPeer.OpRaiseEvent((byte)GameEvent.DebugCommands, cheat, true, NetworkManager.Channel.Debug, EventCaching.DoNotCache, ReceiverGroup.MasterClient);
        RunUntil(() => player.Events.Any(e => e.Code == (byte)GameEvent.DebugCommands));

        Assert.Equal(500, hero.Wallet.Cash);
        Hashtable answer = (Hashtable)player.Events.Single(e => e.Code == (byte)GameEvent.DebugCommands)[Assets._Network.Photon.LoadbalancingApi.ParameterCode.Data];
        Assert.Equal((byte)DebugAction.ConsoleLog, answer[(byte)DebugProperty.Action]);
        Assert.Equal("moneySet", answer[(byte)DebugProperty.Message]);
    }

    /// <summary>
    /// The hero the match host spawns for a player, on the map's minimap.
    /// </summary>
    private static Hero SpawnHero(PlayerInfo player)
    {
        Assets._Debug.DebugManager.options[Assets._Debug.DebugOption.minimap] = false;
        InitDataManager.instance.InGameSettings.First(s => s.gameMode == GameMode.Classic).Setup();
        GuiScene.Minimap();
        GuiScene.HeroPrefab();
        PlayerLoop.RunFrame();
        GuiScene.HeroSpawn(player.Team, Vector3.zero);
        return Assets._Manager.PlayerManager.instance.SpawnHeroForPlayer(player);
    }

    // The console's server commands. The LAN master is a fixed address on another machine:
    // the room server stand-in never contacts it, so joining the lobby there fails as an
    // unreachable server does. SetServers keeps only a named set of servers, for the next start.
    [Fact]
    public void ServerCommandsSelectTheLanOrANamedSetOfServers()
    {
        var errors = new List<Errors>();
        network.DisconnectCallback += errors.Add;

        Assert.Equal("not available in PRODUCTION", DebugConsole.Execute("server").ToString());
        Assert.Equal("No servers with name nowhere", DebugConsole.Execute("SetServers nowhere"));
        Assert.False(PlayerPrefs.HasKey(PrefsKeys.Servers));
        DebugConsole.Execute("SetServers production");
        Assert.Equal("production", PlayerPrefs.GetString(PrefsKeys.Servers));

        DebugConsole.Execute("lan");
        Assert.Equal("192.168.1.55:5055", network.photonInstance.MasterServerAddress);
        network.JoinLobby();
        RunUntil(() => errors.Count > 0);
        Assert.Equal(Errors.NetworkError, errors[0]);
        Assert.False(network.lobby.IsInLobby());
    }

    // The console's mm sets the players a dev room starts with on the selected matchmaking server.
    [Fact]
    public void MmSendsTheDevRoomSizeToTheMatchmakingServer()
    {
        using (var server = new Matchmaking.MatchmakingServer(new Matchmaking.MatchmakingSettings { Port = 0, PhotonAddress = master }))
        {
            server.Start();
            QuickGameClient.serverAddress = server.Address;
            var returns = new List<QuickgameStatus>();
            Action<QuickgameOperationCodes, QuickgameStatus, string, string> onReturn = (operation, status, token, address) =>
            {
                if (operation == QuickgameOperationCodes.SetDevParams)
                    returns.Add(status);
            };
            QuickGameClient.Instance.OnRequestReturn += onReturn;
            try
            {
                Assert.Equal("sent", DebugConsole.Execute("mm 1"));
                RunUntil(() => returns.Count > 0);
            }
            finally
            {
                QuickGameClient.Instance.OnRequestReturn -= onReturn;
            }
            Assert.Equal(QuickgameStatus.Ok, returns.Single());
        }
    }

    // The console's testbots opens the bot-match screen with the match setups kept in
    // the prefs, and keeps them there again when it closes, whatever the player's decimal mark.
    // Its buttons are drawn with the engine's immediate GUI, which no input reaches here, so the
    // matches are not started.
    [Theory]
    [InlineData("en-US")]
    [InlineData("de-DE")]
    public void TestBotsScreenOpensWithTheSavedSetupsAndKeepsThem(string culture)
    {
        const string setups = "3x3_arena,Warrior,0.50,Sorceress,1.00,Warrior,0.25,Sorceress,0.75,Warrior,0.10,Sorceress,0.90,\r\n"
            + "3x3_arena,Sorceress,0.00,Warrior,0.00,Sorceress,0.00,Warrior,1.00,Sorceress,1.00,Warrior,1.00,";
        PlayerPrefs.SetString("TestBotsData", setups);
        Assets._Debug.DebugManager.options[Assets._Debug.DebugOption.testroom] = true;
        CultureInfo before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try
        {
            Assert.Equal("OK", DebugConsole.Execute("testbots"));
            PlayerLoop.RunFrame();
            Assert.NotNull(TestBotsScreen.instance);
            Assert.False(Assets._Debug.DebugManager.options[Assets._Debug.DebugOption.testroom]);

            UnityEngine.Object.Destroy(TestBotsScreen.instance.gameObject);
            PlayerPrefs.DeleteKey("TestBotsData");
            PlayerLoop.RunFrame();
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
        Assert.Equal(setups, PlayerPrefs.GetString("TestBotsData"));
    }
}
