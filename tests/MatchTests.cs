using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets._Manager;
using Assets._Network.Codes;
using Assets._Skins;
using Assets._Controllable._Initializer;
using Assets._GUI.HUD.Shop;
using Assets._GUI._Daikon.HUD;
using Assets._Inventory.New;
using Assets._Shop;
using Assets.game;
using Assets.maps;
using Assets.terrain;
using Backend;
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.Model;
using _GUI._Daikon.HUD;
using _GUI._Daikon.HUD.Item;
using _GUI._Daikon.Item;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Common;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using Assets.DFGUI.Scripts.Controls.Galmetec;
using _GUI._Daikon.Menu.Play;
using _GUI._Daikon.Menu.RoomLobby;
using _GUI._Daikon.Screen;
using UnityEngine;
using Xunit;
using static GuiScene;
using static Host.Scenes;

/// <summary>
/// Offline matches against bots. The start program's main scene, and the map's scene as its bundle
/// would load it (ground, camera, input, shop, chest, spawn points and what a test adds). Offline
/// play goes from the play menu through the lobby into loading, which loads the map and spawns the
/// room; in a started match the player's taps, skill, shop, consumable, teleport and ping buttons
/// reach the local hero's master controller through the game's own input path, the modes' quests
/// decide the winner, and the match ends and leaves for the main scene.
/// </summary>
public class MatchTests : IDisposable
{
    private const string MapScene = "hi/arena/3x3_arena_pvp.unity3d";
    private readonly bool[] options = (bool[])DebugManager.DebugOptions.options.Clone();
    private readonly Stage stage = Galmetec.ServerEngine.Client.Communication.ServiceSettings.Stage;
    private BackendServer backend;
    private CaptureTheFlagQuest flags;

    /// <summary>
    /// What the map scene holds besides its ground, camera and minimap.
    /// </summary>
    private Action mapObjects = () => { };

    public MatchTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0.05f;
        Resources.Register("ExplosionRange", Blank(PlayerLoop.CreatePrefab("ExplosionRange")));

        // The updater scene's managers, the updater's lists done, then the start program's main scene.
        GuiScene.MainScene().AllCachedBundles.Add(MapScene);
        // The options DebugManager.Start sets on; no minimap pawns, which are art.
        foreach (DebugOption option in new[] { DebugOption.attack, DebugOption.path, DebugOption.search, DebugOption.qtree, DebugOption.bots })
            DebugManager.options[option] = true;
        DebugManager.options[DebugOption.minimap] = false;
        NetworkManager.instance.IsSoloMode = true;
        // No tutorials: their popups are the layouts' art.
        UnityEngine.Object.DestroyImmediate(TutorialManager.instance);
        // The loading state, as it leaves the match to start.
        GameStateManager.Current = GameStates.instance.GetGameStateItem(GameStateType.LoadingGame);
        MapManager.instance.maps = new[] { new Map { mapName = "3x3_arena_pvp", mapSceneName = "3x3_arena_pvp", mapType = MapType.Map3x3, gameMode = GameMode.ConquestPoint } };
        // The GUI's camera looks at the GUI, far from the map.
        GUIManager.instance.guiCamera.transform.position = new Vector3(0, -1000, 0);
        // The start's common layout, with its loading screen and popup, and the bug report screen.
        LayoutManager.instance.currentCommonLayout = CommonLayout(settings, "iPad3_LayoutCommon");
        LayoutManager.instance.currentCommonLayout.transform.parent = GUIManager.instance.guiContainer;
        var report = new GameObject("ReportBug");
        report.AddComponent<dfPanel>().IsVisible = false;
        report.AddComponent<UIReportBugScreen>();
        // The heroes' prefab, the local input dispatcher on a child as the player's hero takes it.
        Hero hero = GuiScene.HeroPrefab();
        var click = new GameObject("Click");
        click.transform.parent = hero.transform;
        click.AddComponent<BoxCollider>();
        hero.clickableObject = click.AddComponent<ClickableObject>();
        var dispatcher = new GameObject("Input");
        dispatcher.transform.parent = hero.transform;
        dispatcher.AddComponent<HeroInputLocalDispatcher>();

        PlayerLoop.RegisterScene(MapScene, () =>
        {
            GameObject map = GuiScene.Minimap();
            var pawns = map.GetComponent<PawnDrawer>();
            pawns.localHeroIconPrefab = Blank(PlayerLoop.CreatePrefab("HeroIcon")).renderer;
            pawns.conquestIconPrefab = Blank(PlayerLoop.CreatePrefab("ConquestIcon")).renderer;
            map.GetComponent<MinimapScreener>().effectDrawer = map.AddComponent<MinimapEffectDrawer>();
            var ground = new GameObject("Ground");
            var box = ground.AddComponent<BoxCollider>();
            box.size = new Vector3(100, 1, 100);
            box.center = new Vector3(0, -0.5f, 0);
            ground.AddComponent<TerrainMap>();
            var pointer = Blank(new GameObject("MovePointer")).AddComponent<MovePointer>();
            pointer.circle = Blank(new GameObject("Circle")).transform;
            pointer.circle.gameObject.AddComponent<ParticleSystem>();
            pointer.cross = Blank(new GameObject("Cross")).transform;
            var camera = new GameObject("CameraContainer");
            var main = new GameObject("Main Camera") { tag = "MainCamera" };
            main.transform.parent = camera.transform;
            main.transform.localPosition = new Vector3(0, 5, 0);
            main.transform.localRotation = Quaternion.Euler(50, 0, 0);
            main.AddComponent<Camera>();
            main.AddComponent<AudioListener>();
            // South of the point it looks at.
            main.AddComponent<CameraController>().lookAtOffset = new Vector2(0, -8);
            var touch = new GameObject("Touch").AddComponent<TouchController>();
            var joystick = new GameObject("Joystick");
            joystick.transform.parent = touch.transform;
            touch.joystick = joystick.AddComponent<PointerJoystick>();
            new GameObject("Input").AddComponent<InputManager>().touchController = touch;
            // The West team's shop beside its fountain; the map's entities get their ids and
            // controllers from the pre-initializer.
            var vendor = new GameObject("Vendor");
            vendor.transform.position = new Vector3(-10, 0, -2);
            vendor.AddComponent<VendorEntity>().awakeTeam = Team.West;
            vendor.AddComponent<VendorMasterController>();
            // The chest that hands out consumables.
            var chest = new GameObject("Chest");
            chest.transform.position = new Vector3(-40, 0, -40);
            chest.AddComponent<ChestVendor>();
            chest.AddComponent<ChestVendorMasterController>();
            new GameObject("PreInitializer").AddComponent<PreInitializer>();
            foreach (Team team in new[] { Team.West, Team.East })
            {
                var spawn = new GameObject(team + "Spawn").AddComponent<SpawnPoint>();
                spawn.team = team;
                spawn.type = EType.Hero;
                spawn.useWorldSpace = true;
                float x = team == Team.West ? -10 : 10;
                spawn.points = new[] { new Vector3(x, 0, 0), new Vector3(x, 0, -3), new Vector3(x, 0, 3), new Vector3(x, 0, 6) };
            }
            mapObjects();
        });
        PlayerLoop.RunFrame();
    }

    public void Dispose()
    {
        TutorialManager.IsTutorialModeOn = false;
        options.CopyTo(DebugManager.DebugOptions.options, 0);
        Galmetec.ServerEngine.Client.Communication.ServiceSettings.Stage = stage;
        PlayerLoop.Reset();
        if (backend != null)
        {
            backend.Dispose();
            ServiceSettings.InjectedUrl = null;
            CommunicationManager.SessionToken = null;
            ServiceManager.User = null;
            ServiceManager.OutGameUserProfile = null;
        }
    }

    /// <summary>
    /// The backend stand-in on loopback, and the player logged in on her device as the connecting
    /// state logs her in, the achievements loaded.
    /// </summary>
    private void LogIn()
    {
        backend = new BackendServer(BackendStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")), 0);
        backend.Start();
        ServiceSettings.InjectedUrl = backend.Url;
        ServiceManager.instance.LoginByDeviceUUID("device-alice");
        GuiScene.RunUntil(() => ServiceManager.OutGameUserProfile != null && AchievementManager.instance.AchievementDefs.Count > 0);
    }

    /// <summary>
    /// The map loads from its bundle; then the heroes of the room spawn as the loading state has
    /// the PlayerManager spawn them, the local player's with the local input dispatcher its prefab
    /// holds, and the match starts.
    /// </summary>
    private Hero StartMatch(GameMode mode, params PlayerInfo[] players)
    {
        MapManager.instance.maps[0].gameMode = mode;
        MapManager.instance.LoadMap("3x3_arena_pvp");
        RunFrames(3);
        Assert.True(MapManager.instance.IsMapLoaded);
        LayoutManager.instance.currentGameLayout = GameLayout();
        PlayerLoop.RunFrame();

        NetworkManager.instance.LocalPlayer.CharacterName = "Warrior";
        NetworkManager.instance.LocalPlayer.Team = Team.West;
        NetworkManager.instance.LocalPlayer.HeroID = 10;
        NetworkManager.instance.LocalPlayer.SlotNumber = 0;
        PlayerManager.instance.PlayersInRoomOnStart = new List<IPlayer> { NetworkManager.instance.LocalPlayer }.Concat(players).ToList();
        PlayerManager.instance.Initialize();
        GameManager.instance.StartGame();
        RunFrames(120);
        // The hero's strike comes with its data package, which the content server would send.
        foreach (Hero each in EntityManager.instance.GetEntitiesOfType(EType.Hero))
            each.SimpleAttackBullet = PlayerLoop.CreatePrefab("Strike").AddComponent<BulletEffect>();
        return (Hero)PlayerManager.instance.LocalHero;
    }

    /// <summary>
    /// The menu layout as the play menu leaves it: its offline page, on the play menu with the
    /// map chosen, and the room lobby with what its lists are built from.
    /// </summary>
    private static UIOfflinePlay PlayMenu()
    {
        MenuLayout();
        // The play menu and its pages stay as the layout left them (their own start long over).
        var play = new GameObject("PlayMenu");
        play.SetActive(false);
        play.AddComponent<dfPanel>();
        play.AddComponent<UIPlayMenu>().selectedMap = MapManager.instance.maps[0];
        var page = new GameObject("OfflinePlay");
        page.transform.parent = play.transform;
        page.AddComponent<dfPanel>();
        var offline = page.AddComponent<UIOfflinePlay>();
        offline.MapsContainer = new GameObject("Maps").AddComponent<UIMapManager>();
        offline.MapsContainer.transform.parent = page.transform;
        offline.MapsContainer.mapRoller = offline.MapsContainer.gameObject.AddComponent<dfMapsMenuRoller>();
        return offline;
    }

    /// <summary>
    /// The game layout's root as its scene holds it, with the HUD the jobs reach.
    /// </summary>
    private static UIGameLayout GameLayout()
    {
        var layout = new GameObject("iPad3_LayoutGame");
        var sounds = layout.AddComponent<AudioEvents>();
        sounds.eventsGUI = new AudioEvents.GUIEvent[0];
        sounds.eventsAnnouncer = new AudioEvents.AnnouncerEvent[0];
        layout.AddComponent<dfGUIManager>();
        layout.AddComponent<dfInputManager>();
        var game = layout.AddComponent<UIGameLayout>();
        game.HudTarget = Control<HUDTarget>(game);
        game.HUDShop = Control<HUDShop>(game);
        var tabs = new GameObject("Tabs").AddComponent<dfTabContainer>();
        tabs.transform.parent = game.HUDShop.transform;
        var weapons = new GameObject("Weapons").AddComponent<HUDShopTab>();
        weapons.transform.parent = tabs.transform;
        weapons.ShopCategory = ShopCategory.Weapon;
        var sword = Control<HUDShopSlot>(weapons);
        sword.ShopCategory = ShopCategory.Weapon;
        sword.ItemTier = ItemTier.Basic;
        game.HUDQuickMessage = Control<HUDQuickMessage>(game);
        game.HudScore = Control<HUDScore>(game);
        game.HudQuit = Control<HUDQuitGame>(game);
        game.HUDGameMessage = Control<HUDGameMessage>(game);
        game.HUDGameMessage.gameObject.AddComponent<dfPanelFlowLayout>();
        game.HUDGameMessage.messagePrefab = PlayerLoop.CreatePrefab("Message");
        game.HUDGameMessage.messagePrefab.AddComponent<dfPanel>();
        var text = new GameObject("Text");
        text.transform.parent = game.HUDGameMessage.messagePrefab.transform;
        game.HUDGameMessage.messagePrefab.AddComponent<HUDGameMessageItem>().messageLabel = text.AddComponent<dfLabel>();
        game.ChannelingHUDItem = Control<ChannelingHUDItem>(game);
        game.HudConsumables = Control<HUDConsumables>(game, bar => bar.consumablesList = new[] { Control<HUDPlayerEquipmentItem>(bar), Control<HUDPlayerEquipmentItem>(bar) });
        game.HUDSkills = Control<HUDSkills>(game);
        game.HUDSkills.skillItems = Enumerable.Range(0, 4).Select(i => SkillButton(game.HUDSkills)).ToArray();
        game.HUDSkills.teleportButton = SkillButton(game.HUDSkills);
        game.HUDSkills.pingButton = SkillButton(game.HUDSkills);
        return game;
    }

    /// <summary>
    /// A skill's button on the HUD, its plus wired as the layout wires it.
    /// </summary>
    private static SkillHUDItem SkillButton(HUDSkills skills)
    {
        var item = Control<SkillHUDItem>(skills);
        item.icon.Material = new Material((Shader)null);
        item.plusParticles = new GameObject("PlusParticles");
        item.plusParticles.transform.parent = item.transform;
        item.plus.Click += skills.OnPlusButtonClick;
        return item;
    }

    /// <summary>
    /// A skill's data package with its bullet, which the content server would send.
    /// </summary>
    private static void SkillPackage(string skill)
    {
        var package = PlayerLoop.CreatePrefab(skill).AddComponent<SkillDataPackage>();
        package.bullets = new[] { PlayerLoop.CreatePrefab(skill + "Bullet").AddComponent<BulletEffect>() };
        package.morphs = package.effects = new Transform[0];
        package.stacks = new StackEffect[0];
        DataPackageManager.instance.SkillDict[skill] = package;
    }

    /// <summary>
    /// A finger touches the screen where the camera shows the point and lifts.
    /// </summary>
    private static void Tap(Vector3 point)
    {
        Vector2 screen = Camera.main.WorldToScreenPoint(point);
        Input.touches = new[] { new Touch { fingerId = 0, position = screen, phase = TouchPhase.Began } };
        PlayerLoop.RunFrame();
        Input.touches = new[] { new Touch { fingerId = 0, position = screen, phase = TouchPhase.Ended } };
        PlayerLoop.RunFrame();
        Input.touches = new Touch[0];
    }

    private static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.RunFrame();
    }

    [Fact]
    public void TapOnTheGroundWalksTheLocalHeroThere()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint);
        var target = new Vector3(-10, 0, 6);

        Tap(target);
        RunFrames(60);

        Assert.InRange((hero.Position - target).magnitude, 0, 0.5f);
    }

    [Fact]
    public void TapOnAnEnemySelectsAndAttacksIt()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        var enemy = (Hero)EntityManager.instance.GetEntity(80);
        enemy.FixedPosition = new Vector3(-10, 0, 6);

        Tap(enemy.Position);
        RunFrames(40);

        Assert.Same(enemy, SelectionManager.instance.SelectedEntity);
        Assert.Same(enemy, hero.AttackTarget);
        Assert.True(enemy.Life < enemy.MaxLife);
    }

    [Fact]
    public void SkillButtonsLevelUpAndCastTheSkillOnTheSelectedEnemy()
    {
        SkillPackage("SwordStrike");
        Hero hero = StartMatch(GameMode.ConquestPoint, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        var enemy = (Hero)EntityManager.instance.GetEntity(80);
        enemy.FixedPosition = new Vector3(-10, 0, 5);
        // The HUD shows the local hero's skills, as its player panel has it do.
        HUDSkills.instance.SelectEntity(hero);
        Tap(enemy.Position);
        Skill strike = hero.GetSkill(0);
        float mana = hero.Mana;
        // The life the skill's hits take: the target's life as a hit reaches it, less its life once
        // the hit is handled.
        float life = 0, lost = 0;
        enemy.onRecieveHit += (target, hit, attacker, skill) => life = enemy.Life;
        enemy.Controller.onHandleHit += (dmg, attacker, skill) => lost += skill == strike ? life - enemy.Life : 0;

        Assert.True(dfInputManager.ClickControl(HUDSkills.instance.skillItems[0].plus));
        RunFrames(3);
        InputManager.Controller.ActivateSkill(0);
        RunFrames(40);

        Assert.Equal(1, strike.Level);
        Assert.False(HUDSkills.instance.skillItems[0].plus.IsVisible);
        Assert.Same(strike, hero.LastCastedSkill);
        Assert.False(strike.IsActivable);
        Assert.InRange(hero.Mana, mana - 40, mana - 35);
        // The skill's effect at level 1, 60, less the target's magic resistance of 15%.
        Assert.Equal(51, lost, 3);
    }

    // A line skill aimed with a finger is cancelled while the finger is down; once the finger
    // lifts, the skill aimed again is drawn with the next press.
    [Fact]
    public void LineSkillCancelledWhileAimedIsAimedAgainWithTheNextPress()
    {
        Resources.Register("DrawingArrow", Blank(PlayerLoop.CreatePrefab("DrawingArrow")));
        mapObjects = () => new GameObject("DrawSkillCatcher").AddComponent<DrawSkillCatcher>();
        InitDataManager.instance.Skills.Single(skill => skill.skillName == "GroundSlam").type = SkillType.LineShot;
        Hero hero = StartMatch(GameMode.ConquestPoint);
        Skill slam = hero.GetSkill(3);
        int draws = 0;
        DrawSkillCatcher.instance.onDrawBegin += (skill, begin, end) => draws++;
        Vector2 screen = Camera.main.WorldToScreenPoint(hero.Position + new Vector3(0, 0, 3));
        Action<TouchPhase> finger = phase =>
        {
            Input.touches = new[] { new Touch { fingerId = 0, position = screen, phase = phase } };
            PlayerLoop.RunFrame();
        };

        InputManager.Controller.CurrentTargetSkill = slam;
        PlayerLoop.RunFrame();
        finger(TouchPhase.Began);
        InputManager.Controller.CurrentTargetSkill = null;
        finger(TouchPhase.Stationary);
        finger(TouchPhase.Ended);
        Input.touches = new Touch[0];
        InputManager.Controller.CurrentTargetSkill = slam;
        PlayerLoop.RunFrame();
        finger(TouchPhase.Began);
        Input.touches = new Touch[0];

        Assert.Equal(2, draws);
    }

    // Attacking the next enemy towards a point left of the hero takes the enemy on that side, not
    // the one on the other side whose direction is its opposite.
    [Fact]
    public void AttackTowardsAPointTakesTheEnemyOnThatSide()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint,
            new PlayerInfo { Name = "Right", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true },
            new PlayerInfo { Name = "Left", CharacterName = "Warrior", Team = Team.East, HeroID = 81, SlotNumber = 1, HeroParams = new HeroParams(), IsBot = true });
        var right = (Hero)EntityManager.instance.GetEntity(80);
        var left = (Hero)EntityManager.instance.GetEntity(81);
        right.FixedPosition = hero.Position + new Vector3(3, 0, -0.75f);
        left.FixedPosition = hero.Position + new Vector3(-4, 0, 0.7f);
        Vector3 point = hero.Position + new Vector3(-4, 0, 1);

        ((HeroInputDispatcher)PlayerManager.InputDispatcher).AttackNextTarget(EType.Hero, point.x, point.z);
        RunFrames(5);

        Assert.Same(left, hero.AttackTarget);
    }

    // The main scene's battle logger logs the match from its start, each line timed: a hero's hit
    // with the life it takes, a hero's death and its killer.
    [Fact]
    public void BattleLogRecordsTheHeroesHitsAndKills()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        var enemy = (Hero)EntityManager.instance.GetEntity(80);
        Assert.Equal("cleared", DebugConsole.Execute("clearBattleLog"));

        enemy.Controller.HandleHit(100, hero, null);
        string hit = string.Format(" (Warrior) hits Bot (Warrior) for {0:F0} damage ({1:F0} -> {2:F0}).", enemy.MaxLife - enemy.Life, enemy.MaxLife, enemy.Life);
        enemy.Controller.HandleHit(10000, hero, null);

        string[] log = BattleLogger.LogHistory.Select(line => Regex.Replace(line, @"\[/?color[^\]]*\]", "")).ToArray();
        Assert.All(log, line => Assert.Matches(@"^\[\d\d:\d\d\.\d{3}\] ", line));
        Assert.EndsWith(hit, log[0]);
        Assert.Contains(log, line => line.EndsWith(" Bot (Warrior) killed by  (Warrior)."));
        Assert.Contains(log, line => line.EndsWith(" Bot (Warrior) died."));
    }

    [Fact]
    public void ShopSellsTheSelectedItemOnlyWhenTheHeroCanPayForIt()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint);
        HUDShop shop = LayoutManager.instance.currentGameLayout.HUDShop;
        HUDShopSlot sword = shop.GetComponentInChildren<HUDShopSlot>();
        shop.Show();

        sword.Select();
        shop.BuySelectedItem();
        RunFrames(5);
        Assert.Null(hero.Inventory.GetSlotByItemId(sword.Item.Id));

        hero.Wallet.Cash += 200;
        sword.Select();
        shop.BuySelectedItem();
        RunFrames(5);

        Assert.NotNull(hero.Inventory.GetSlotByItemId(sword.Item.Id));
        Assert.Equal(120, hero.Wallet.Cash, 0);
        Assert.True(sword.ItemBought);
    }

    // A buy command naming a vendor that no entity is buys nothing, and the command is refused
    // with an error.
    [Fact]
    public void BuyCommandForAnUnknownVendorBuysNothing()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint);
        hero.Wallet.Cash += 200;
        float cash = hero.Wallet.Cash;
        var data = new ExitGames.Client.Photon.Hashtable { { CommandProperty.ID, hero.Id }, { CommandProperty.Time, 0 }, { CommandProperty.Action, (byte)CommandAction.BuyItem }, { CommandProperty.ItemId, "sword" }, { CommandProperty.VendorId, 999 } };

        Assets._Controller.Executor.HeroCommandExecutor.ExecuteCommands(data, NetworkManager.instance.LocalPlayer);

        Assert.Equal(cash, hero.Wallet.Cash);
    }

    [Fact]
    public void TeleportButtonBringsTheHeroBackToItsFountainUnlessAMoveCancelsIt()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint);
        Tap(new Vector3(-10, 0, 8));
        RunFrames(40);

        InputManager.Controller.CastTeleport();
        RunFrames(20);
        Assert.Equal(EntityState.Teleport, hero.State);
        Tap(new Vector3(-12, 0, 8));
        RunFrames(70);
        Assert.InRange(hero.Position.z, 7, 9);

        InputManager.Controller.CastTeleport();
        RunFrames(70);
        Assert.InRange((hero.Position - hero.SpawnPoint).magnitude, 0, 0.1f);
        Assert.Equal(EntityState.Stay, hero.State);
    }

    [Fact]
    public void PingButtonMarksTheTappedEnemyOnceAndCoolsDown()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        var enemy = (Hero)EntityManager.instance.GetEntity(80);
        enemy.FixedPosition = new Vector3(-10, 0, 9);
        Entity pinged = null;
        PingTargetManager.instance.onEntityPing += e => pinged = e;

        InputManager.Controller.ActivatePing();
        Assert.True(PingTargetManager.instance.IsCatchingTarget);
        Tap(enemy.Position);
        PlayerLoop.RunFrame();

        Assert.Same(enemy, pinged);
        Assert.False(PingTargetManager.instance.IsCatchingTarget);
        InputManager.Controller.ActivatePing();
        Assert.False(PingTargetManager.instance.IsCatchingTarget);
    }

    [Fact]
    public void HeroHoldingAConquestPointDrainsTheEnemyTicketsAndWins()
    {
        ConquestPoint point = null;
        mapObjects = () =>
        {
            var place = new GameObject("ConquestPoint");
            place.transform.position = new Vector3(-10, 0, 20);
            point = place.AddComponent<ConquestPoint>();
            point.maxCaptureTime = 2;
            point.captureLockTime = 1;
            point.startCaptureTime = 0;
            place.AddComponent<ConquestPointMasterController>();
            // Its model and effects, blank.
            var model = Blank(new GameObject("Model"));
            model.transform.parent = place.transform;
            model.AddComponent<MainRenderer>().mainRenderer = model.renderer;
            model.AddComponent<ConquestVFX>();
            var tickets = new GameObject("Tickets").AddComponent<TicketCaptureQuest>();
            tickets.startTicketsCount = 6;
            tickets.conquestTicketsInterval = 1;
            tickets.ticketCosts = new TicketCaptureQuest.TicketTeamCosts();
            tickets.conquestPoints = new[] { point };
        };
        StartMatch(GameMode.ConquestPoint);
        var tickets = QuestManager.instance.GetQuest<TicketCaptureQuest>();
        Assert.Equal(6, tickets.EastTicketsCount);

        Tap(new Vector3(-10, 0, 14));
        RunFrames(140);

        Assert.Equal(Team.West, point.LastCaptureTeam);
        Assert.Equal(Team.West, GameManager.instance.Winner);
        Assert.Equal(GameStateType.AfterGame, GameStateManager.Current.Type);
    }

    [Fact]
    public void DeathMatchKillsScoreForTheKillersTeamUpToTheFragLimit()
    {
        mapObjects = () => new GameObject("Frags").AddComponent<DeathMatchQuest>().fragLimit = 4;
        Hero hero = StartMatch(GameMode.DeathMatch, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        var enemy = (Hero)EntityManager.instance.GetEntity(80);
        var frags = QuestManager.instance.GetQuest<DeathMatchQuest>();

        enemy.Controller.HandleHit(10000, hero, null);
        RunFrames(2);
        // No towers stand on the map, so a kill is worth two.
        Assert.Equal(2, frags.WestTeamKillPointsCount);
        Assert.Equal(GameStateType.PlayingGame, GameStateManager.Current.Type);

        // The bot respawns, and falls again.
        RunFrames(120);
        enemy.Controller.HandleHit(10000, hero, null);
        RunFrames(2);
        Assert.Equal(Team.West, GameManager.instance.Winner);
        Assert.Equal(GameStateType.AfterGame, GameStateManager.Current.Type);
        Assert.Equal(4, PlayerManager.CachedWestTeamPoints);
    }

    [Fact]
    public void WonMatchFinishesAndLeavesForTheMainScene()
    {
        StartMatch(GameMode.Classic);

        GameManager.instance.ShowWinner(Team.West);
        Assert.Equal(GameStateType.AfterGame, GameStateManager.Current.Type);
        Assert.True(LayoutManager.instance.currentGameLayout.HudScore.IsVisible);
        // The result stays on screen for four seconds.
        RunFrames(70);
        Assert.Equal(GameStateType.AfterGame, GameStateManager.Current.Type);
        RunFrames(30);

        Assert.Equal(GameStateType.LoadingMenu, GameStateManager.Current.Type);
        Assert.Equal("goToMain", Application.loadedLevelName);
    }

    [Fact]
    public void OfflinePlayGoesFromThePlayMenuThroughTheLobbyIntoLoading()
    {
        GameStateManager.Current = GameStates.instance.GetGameStateItem(GameStateType.MainMenu);
        UIOfflinePlay offline = PlayMenu();
        PlayerLoop.RunFrame();

        offline.OnCreate(null, null);
        Assert.Equal(GameStateType.RoomLobby, GameStateManager.Current.Type);
        Assert.True(NetworkManager.instance.IsSoloMode);
        Assert.True(UIRoomLobby.instance.startButton.IsVisible);
        PlayerLoop.RunFrame();

        Assert.True(dfInputManager.ClickControl(UIRoomLobby.instance.startButton));
        RunFrames(3);

        Assert.Equal(GameStateType.LoadingGame, GameStateManager.Current.Type);
        Assert.Equal(6, PlayerManager.instance.PlayersInRoomOnStart.Count);
        Assert.Equal(5, PlayerManager.instance.PlayersInRoomOnStart.Count(p => p.IsBot));
    }

    [Fact]
    public void BeginnerButtonStartsTheTutorialMatchLoading()
    {
        // The start program's maps, and the first-run menu with its beginner button.
        new Host.Settings(Host.Settings.DefaultFile).Apply(MapManager.instance);
        UITutorial tutorial = Control<UITutorial>(new GameObject("TutorialManager").AddComponent<TutorialManager>());
        tutorial.beginnerButton.Click += tutorial.OnTutorialClick;
        // The menus' state, which the tutorial match leaves.
        GameStateManager.Current = GameStates.instance.GetGameStateItem(GameStateType.MainMenu);
        PlayerLoop.RunFrame();

        Assert.True(dfInputManager.ClickControl(tutorial.beginnerButton));
        RunFrames(3);

        Assert.Equal(GameStateType.LoadingGame, GameStateManager.Current.Type);
        Assert.Equal("Arena CP", GUIManager.instance.SelectedMap);
        Assert.Equal(InitDataManager.instance.Heroes[10].entityName, NetworkManager.instance.LocalPlayer.CharacterName);
        Assert.Equal(new[] { "Eithne", "Filippa", "Iorveth", "Operator", "Zoltan" }, BotManager.instance.GetBotsInRoom().Select(bot => bot.CharacterName).OrderBy(name => name));
    }

    [Fact]
    public void LoadingLoadsTheMapAndSpawnsTheRoomShownOnTheLoadingScreen()
    {
        // What the lobby hands on: the map chosen and the room's roster.
        GameStateManager.Current = null;
        GUIManager.instance.SelectedMap = "3x3_arena_pvp";
        NetworkManager.instance.LocalPlayer.CharacterName = "Warrior";
        NetworkManager.instance.LocalPlayer.Team = Team.West;
        NetworkManager.instance.LocalPlayer.HeroID = 10;
        NetworkManager.instance.LocalPlayer.SlotNumber = 0;
        PlayerManager.instance.PlayersInRoomOnStart = new List<IPlayer> { NetworkManager.instance.LocalPlayer, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true } };

        GameStateManager.GoToState(GameStateType.LoadingGame);
        RunFrames(10);

        Assert.True(MapManager.instance.IsMapLoaded);
        Assert.Equal("Bot", UILoadingScreen.instance.gameLoadingScreen169.eastTeamSlots[0].playerName.Text);
        Assert.Equal(Team.West, PlayerManager.instance.LocalHero.EntityTeam);
        Assert.Equal(new Vector3(10, 0, 0), EntityManager.instance.GetEntity(80).Position);
        // The game layout and the data packages of the map's entities and skills are held in the
        // engine's asset bundles only, so the loading waits for them.
        Assert.Equal(GameStateType.LoadingGame, GameStateManager.Current.Type);
    }

    [Fact]
    public void PotionFromTheChestIsUsedOnceAndCoolsDown()
    {
        SkillPackage("HealingPotion");
        Hero hero = StartMatch(GameMode.ConquestPoint);
        var potion = (Assets._Inventory.New.Item)hero.ConsumableInventory.GetSlotByItemId(new Assets._Common.Id("GreenHealingPotionNormal")).Item;
        int used = 0;
        hero.onItemUsed += (user, item) => used++;
        float healed = 0;
        hero.Controller.onHandleSupport += (heal, supporter, skill) => healed += skill == potion.ActiveSkill ? heal : 0;
        hero.LostLife = 300;

        InputManager.Controller.UseConsumable(0);
        RunFrames(5);
        InputManager.Controller.UseConsumable(0);
        RunFrames(5);

        Assert.Equal(1, used);
        Assert.Same(potion.ActiveSkill, hero.LastCastedSkill);
        Assert.False(potion.CanBeUsed(hero.ConsumableInventory));
        Assert.Equal(150, healed);
    }

    /// <summary>
    /// Capture the flag on the map: each team's flag north of the other's fountain, where the
    /// other team takes it from, and a capture wins.
    /// </summary>
    private void PlaceFlags()
    {
        mapObjects = () =>
        {
            Func<float, float, Transform> at = (x, z) => { var point = new GameObject("Point").transform; point.position = new Vector3(x, 0, z); return point; };
            flags = new GameObject("Flags").AddComponent<CaptureTheFlagQuest>();
            flags.pointsLimit = 1;
            flags.refreshInterval = 0.5f;
            flags.flagPickupTime = 1;
            flags.flagCaptureRadius = 3;
            flags.westTeamDropPoint = at(-10, 0);
            flags.eastTeamDropPoint = at(10, 0);
            flags.eastFlag = new CaptureTheFlagQuest.FlagData { flagPoint = at(-10, 12), flagToHold = at(-10, 12) };
            flags.westFlag = new CaptureTheFlagQuest.FlagData { flagPoint = at(10, 12), flagToHold = at(10, 12) };
            flags.neutralFlag = new CaptureTheFlagQuest.FlagData { flagPoint = at(0, 40), flagToHold = at(0, 40) };
        };
    }

    [Fact]
    public void FlagCarriedHomeScoresACaptureUpToThePointsLimit()
    {
        PlaceFlags();
        Hero hero = StartMatch(GameMode.CaptureTheFlag);

        Tap(new Vector3(-10, 0, 12));
        RunFrames(80);
        Assert.Equal(hero.Id, flags.EastFlagOwnerId);
        Assert.Equal(GameStateType.PlayingGame, GameStateManager.Current.Type);
        Tap(new Vector3(-10, 0, 6));
        RunFrames(50);
        Tap(new Vector3(-10, 0, 1));
        RunFrames(50);

        Assert.Equal(1, flags.WestFlagsCount);
        Assert.Equal(-1, flags.EastFlagOwnerId);
        Assert.Equal(Team.West, GameManager.instance.Winner);
        Assert.Equal(GameStateType.AfterGame, GameStateManager.Current.Type);
    }

    [Fact]
    public void QuittingARunningMatchLeavesForTheMainSceneWithNoWinner()
    {
        StartMatch(GameMode.Classic);

        // The quit dialog's yes.
        LayoutManager.instance.currentGameLayout.HudQuit.OnYesClick();
        RunFrames(2);

        Assert.Equal(GameStateType.LoadingMenu, GameStateManager.Current.Type);
        Assert.Equal(Team.None, GameManager.instance.Winner);
        Assert.Equal("goToMain", Application.loadedLevelName);
    }

    [Fact]
    public void BoughtItemsRaiseTheStatsTheyList()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint);
        var vendor = UnityEngine.Object.FindObjectOfType<VendorEntity>();
        var sword = LayoutManager.instance.currentGameLayout.HUDShop.GetComponentInChildren<HUDShopSlot>().Item;
        var greatSword = (IItem)PersistentSingleton<InitDataManager>.instance.GetItemById(sword.ChildrenIds[0]);
        hero.Wallet.Cash += 2000;
        float damage = hero.Damage;

        foreach (IItem item in new[] { sword, greatSword })
        {
            PlayerManager.InputDispatcher.BuyItem(item.Id, vendor);
            RunFrames(5);
            damage += item.Statistics.GetStatistic(Assets._Common.StatisticType.Damage).Value;
            Assert.Equal(damage, hero.Damage, 3);
        }
    }

    // Leather armour bought in the shop raises its hero's armour: a basic hit on him takes some of
    // its damage, less than without the armour.
    [Fact]
    public void LeatherArmourReducesTheHitsOnItsHero()
    {
        Hero hero = StartMatch(GameMode.ConquestPoint, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        var enemy = (Hero)EntityManager.instance.GetEntity(80);
        var armour = (IItem)PersistentSingleton<InitDataManager>.instance.GetItemById(new Assets._Common.Id("LeatherArmor"));
        hero.Wallet.Cash += armour.Price;
        float armorBefore = hero.Armor;
        PlayerManager.InputDispatcher.BuyItem(armour.Id, UnityEngine.Object.FindObjectOfType<VendorEntity>());
        RunFrames(5);
        Assert.True(hero.Armor > armorBefore);

        float lost = hero.LostLife;
        hero.Controller.HandleHit(100, enemy, null);
        Assert.InRange(hero.LostLife - lost, 1f, 100 * (1 - armorBefore) - 1);
    }

    [Fact]
    public void KilledFlagCarrierDropsTheFlag()
    {
        PlaceFlags();
        Hero hero = StartMatch(GameMode.CaptureTheFlag, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        var enemy = (Hero)EntityManager.instance.GetEntity(80);
        Tap(new Vector3(-10, 0, 12));
        RunFrames(80);
        Assert.Equal(hero.Id, flags.EastFlagOwnerId);
        // The carrier walks off with it, then falls.
        Tap(new Vector3(-10, 0, 8));
        RunFrames(30);

        hero.Controller.HandleHit(10000, enemy, null);
        RunFrames(2);

        Assert.Equal(-1, flags.EastFlagOwnerId);
    }

    [Fact]
    public void KilledCarrierOfTheMiddleFlagDropsIt()
    {
        PlaceFlags();
        Hero hero = StartMatch(GameMode.CaptureTheFlag, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        // Both teams race for the neutral flag, here north of the West fountain.
        flags.mode = CaptureTheFlagQuest.CaptureFlagMode.TakeFromMiddle;
        flags.neutralFlag.flagPoint.position = new Vector3(-10, 0, 12);
        Tap(new Vector3(-10, 0, 12));
        RunFrames(80);
        Assert.Same(hero, flags.neutralFlag.currentOwner);

        hero.Controller.HandleHit(10000, (Hero)EntityManager.instance.GetEntity(80), null);
        RunFrames(2);

        Assert.Equal(-1, flags.NeutralFlagOwnerId);
        Assert.Null(flags.neutralFlag.currentOwner);
    }

    [Fact]
    public void SelectingAnotherEntityTakesTheOutlineOffTheChest()
    {
        // The chest's model, outlined while it is selected.
        mapObjects = () =>
        {
            var model = Blank(new GameObject("Model"));
            model.transform.parent = UnityEngine.Object.FindObjectOfType<ChestVendor>().transform;
            model.AddComponent<MainRenderer>().mainRenderer = model.renderer;
        };
        Hero hero = StartMatch(GameMode.ConquestPoint);
        var chest = UnityEngine.Object.FindObjectOfType<ChestVendor>();

        SelectionManager.instance.Select(chest);
        Assert.Equal(2, chest.MainRenderer.materials.Length);
        SelectionManager.instance.Select(hero);

        Assert.Single(chest.MainRenderer.materials);
    }

    [Fact]
    public void LastKillOfTheMatchCountsInTheSummaryAndTheRecord()
    {
        LogIn();
        mapObjects = () => new GameObject("Frags").AddComponent<DeathMatchQuest>().fragLimit = 2;
        GUIManager.instance.SelectedMap = "3x3_arena_pvp";
        Hero hero = StartMatch(GameMode.DeathMatch, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        // The practice match the loading state starts on the backend.
        ServiceManager.instance.StartMatch();
        GuiScene.RunUntil(() => ServiceManager.instance.currentMatch != null);
        long match = ServiceManager.instance.currentMatch.MatchId;

        EntityManager.instance.GetEntity(80).Controller.HandleHit(10000, hero, null);

        Assert.Equal(GameStateType.AfterGame, GameStateManager.Current.Type);
        Assert.Equal(1, PlayerManager.CachedLocalPlayerTeam.Single().Kills);
        Assert.Equal(1, PlayerManager.CachedLocalPlayerEnemyTeam.Single().Deaths);
        GuiScene.RunUntil(() => Stored(store => store.Objects("Matches").FirstOrDefault(m => (long)m["MatchId"] == match && BackendStore.Text(m, "WinnerTeam") == "West")) != null);
        JsonNode recorded = Stored(store => store.Objects("Matches").Single(m => (long)m["MatchId"] == match)["UserStats"].DeepClone());
        Assert.Equal(1, (int)recorded[0]["Kills"]);
        Assert.Equal(1, (int)recorded[1]["Deaths"]);
    }

    /// <summary>
    /// What the backend holds, read while its server is not changing it.
    /// </summary>
    private T Stored<T>(Func<BackendStore, T> read)
    {
        lock (backend.Store)
            return read(backend.Store);
    }

    [Fact]
    public void RespawnedHerosKillThatEndsAConquestCountsInTheSummary()
    {
        TicketCaptureQuest tickets = null;
        mapObjects = () =>
        {
            tickets = new GameObject("Tickets").AddComponent<TicketCaptureQuest>();
            tickets.startTicketsCount = 4;
            tickets.conquestTicketsInterval = 100;
            tickets.ticketCosts = new TicketCaptureQuest.TicketTeamCosts();
            tickets.conquestPoints = new ConquestPoint[0];
        };
        Hero hero = StartMatch(GameMode.ConquestPoint, new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.East, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        var enemy = (Hero)EntityManager.instance.GetEntity(80);
        hero.Controller.HandleHit(10000, enemy, null);
        RunFrames(200);
        Assert.True(hero.IsAlive);
        // One kill more ends it.
        tickets.EastTicketsCount = 2;

        enemy.Controller.HandleHit(10000, hero, null);

        Assert.Equal(Team.West, GameManager.instance.Winner);
        Assert.Equal(1, PlayerManager.CachedLocalPlayerTeam.Single().Kills);
        Assert.Equal(1, PlayerManager.CachedLocalPlayerEnemyTeam.Single().Deaths);
    }

    [Fact]
    public void WonOnlineMatchAddsToTheAchievementsOnTheBackendAndTellsOfEachEarnedOnce()
    {
        LogIn();
        StartMatch(GameMode.Classic);
        var earned = new List<string>();
        Action<UserAchievement> onEarned = achievement => earned.Add(achievement.AchievementDefID);
        AchievementManager.achievementEarnedEvent += onEarned;
        // As in a room on the Photon server.
        NetworkManager.instance.isMultiplayer = true;

        GameManager.instance.ShowWinner(Team.West);
        // Earned already, so not again.
        AchievementManager.instance.AddProgressToAchievement("win_the_game_without_losing_a_life", 1);
        AchievementManager.achievementEarnedEvent -= onEarned;

        Func<string, int> progress = id => Stored(store => BackendStore.Number(BackendStore.Items(store.User(ServiceManager.User.UserId), "UserAchievements").Single(a => BackendStore.Text(a, "AchievementDefID") == id), "Progres"));
        Assert.Equal(1, progress("10_wins"));
        Assert.Equal(1, progress("win_the_game_without_losing_a_life"));
        Assert.Single(earned, "win_the_game_without_losing_a_life");
        Assert.DoesNotContain("10_wins", earned);
    }
}
