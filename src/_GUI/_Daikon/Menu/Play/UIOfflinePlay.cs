/*
 * Sets up a solo match from a menu panel. The user picks a map through the map roller, and the
 * play button then marks the session as solo, turns a "Random" or colon-separated map entry into
 * one concrete map name, stores the choice on GUIManager and moves to the room lobby state. The
 * selected map and its button live on the parent UIPlayMenu, so this panel only reads and writes
 * them through that parent. Debug console commands skip the picker by assigning a map and calling
 * OnCreate directly. The character-test command also hooks game start to boost, scatter and
 * auto-respawn heroes with bots disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;
using Assets.maps;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu.RoomLobby;
using Pathfinding;
using UnityEngine;

namespace _GUI._Daikon.Menu.Play
{
    public class UIOfflinePlay : UIMenu
    {
        /// <summary>
        /// Assigned in Awake and cleared in OnDestroy, so it refers to the most recently awakened
        /// panel.
        /// </summary>
        public static UIOfflinePlay instance;

        public dfControl ContainerForResizeEvent;
        public dfButton playGameButton;
        public dfControl DevButtonControl;
        public dfControl SpectateButtonControl;
        /// <summary>
        /// Passed to the map container on every Show; CheckRandomMap draws only from index 1
        /// upward, so the first entry is never the result of a random pick.
        /// </summary>
        public List<string> AvailableMaps;

        public UIMapManager MapsContainer;

        public dfControl optionsContainer;
        private UIPlayMenuOptionButton[] optionButtons;

        /// <summary>
        /// Both selection properties cast Parent to UIPlayMenu, so this panel only works when
        /// placed directly under that menu.
        /// </summary>
        private dfButton selectedMapButton
        {
            get { return ((UIPlayMenu) Parent).selectedMapButton; }
            set { ((UIPlayMenu) Parent).selectedMapButton = value; }
        }

        private Map selectedMap
        {
            get { return ((UIPlayMenu) Parent).selectedMap; }
            set { ((UIPlayMenu) Parent).selectedMap = value; }
        }

        public string mapName = "Arena CP";

        protected override void Awake()
        {
            base.Awake();
            instance = this;
            // Passing true includes inactive children, so Hide can still unfocus option buttons
            // that were hidden when Awake ran.
            optionButtons = optionsContainer.GetComponentsInChildren<UIPlayMenuOptionButton>(true);
        }

        protected override void Start()
        {
            base.Start();
            // Bot difficulty is reset to Easy whenever this component starts, whatever the
            // checkboxes show.
            SetEasyBotsDifficulty();
            OnAspectRatioChange();
            // Hiding here also detaches any MapChanged handler, so the panel starts closed with no
            // roller subscription.
            Hide();
            ContainerForResizeEvent.SizeChanged += OnSizeChange;
            // The play button is disabled on entering matchmaking and enabled on leaving it, so a
            // solo match cannot be started from the button while queued.
            UIPlayMenu.instance.onMatchmakingEnter += DisableStartGame;
            UIPlayMenu.instance.onMatchmakingExit += EnableStartGame;
        }

        public override void Show()
        {
            // The early return stops MapChanged from being subscribed twice, because only Hide
            // removes that handler.
            if (IsVisible)
                return;
            base.Show();
            
            DevButtonControl.IsVisible = false;
            DevButtonControl.Unfocus();
            SpectateButtonControl.IsVisible = false;

            // Subscribing before the refresh lets any MapChanged raised while the roller reloads
            // reach ChangeSelectedMap.
            MapsContainer.mapRoller.MapChanged += ChangeSelectedMap;
            SelectFirstMap();
        }

        private void EnableStartGame()
        {
            playGameButton.Enable();
        }

        private void DisableStartGame()
        {
            playGameButton.Disable();
        }

        public override void Hide()
        {
            base.Hide();
            foreach (UIPlayMenuOptionButton button in optionButtons)
            {
                button.Unfocus();
            }
            // Removing a handler that was never added is a no-op for a C# event, so only the null
            // references need guarding.
            if (MapsContainer != null && MapsContainer.mapRoller != null)
            {
                MapsContainer.mapRoller.MapChanged -= ChangeSelectedMap;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Each console command name is bound to a handler whose returned object is the reply
            // for that command.
            playGameButton.Click += OnCreate;
            DebugConsole.RegisterCommand("playbossmode", PlayBossMode);
            DebugConsole.RegisterCommand("playtutorial", PlayTutorial);
            DebugConsole.RegisterCommand("playdesert", PlayDesert);
            DebugConsole.RegisterCommand("playaztec", PlayAztec);
            DebugConsole.RegisterCommand("playtestmode", PlayTestMode);
            DebugConsole.RegisterCommand("playtestchar", TestCharacter);
            DebugConsole.RegisterCommand("playdmarena", PlayDeatchMatchArena);
            DebugConsole.RegisterCommand("playdmdesert", PlayDeatchMatchDesert);
            DebugConsole.RegisterCommand("playdmmines", PlayDeatchMatchMines);
            DebugConsole.RegisterCommand("playctfdesert", PlayCaptureTheFlagDesert);
            DebugConsole.RegisterCommand("playmines", PlayMines);
        }

        private void SelectFirstMap()
        {
            // Only reloads the container with AvailableMaps; which map ends up selected is decided
            // inside the map container.
            MapsContainer.RefreshMaps(AvailableMaps);
        }

        private void OnDestroy()
        {
            instance = null;
            // Commands are removed by name and the matchmaking handlers are detached, so the
            // static console and menu stop calling into a destroyed panel.
            DebugConsole.UnRegisterCommand("playdesert");
            DebugConsole.UnRegisterCommand("playtutorial");
            DebugConsole.UnRegisterCommand("playbossmode");
            DebugConsole.UnRegisterCommand("playtestmode");
            DebugConsole.UnRegisterCommand("playtestchar");
            DebugConsole.UnRegisterCommand("playdmarena");
            DebugConsole.UnRegisterCommand("playdmdesert");
            DebugConsole.UnRegisterCommand("playctfdesert");
            DebugConsole.UnRegisterCommand("playdmmines");
            DebugConsole.UnRegisterCommand("playmines");
            ContainerForResizeEvent.SizeChanged -= OnSizeChange;
            // The parent menu may already be gone during teardown, so its events are only detached
            // if it still exists.
            if (UIPlayMenu.instance != null)
            {
                UIPlayMenu.instance.onMatchmakingEnter -= DisableStartGame;
                UIPlayMenu.instance.onMatchmakingExit -= EnableStartGame;
            }
        }

        public void ChangeSelectedMap(UIPlayMenuMapButton mapButton)
        {
            // GetComponentInChildren also checks the map button's own object before its children.
            selectedMapButton = mapButton.GetComponentInChildren<dfButton>();
            selectedMap = mapButton.MapObject;
        }

        /// <summary>
        /// Neither parameter is read, which lets the console handlers call this with nulls.
        /// CheckRandomMap must run first so that "Random" is swapped for a real map before its name
        /// is read, and the roller is locked so the selection cannot move during the state change.
        /// </summary>
        public void OnCreate(dfControl control, dfMouseEventArgs args)
        {
            CheckRandomMap();
            LockScrollList();
            Singleton<NetworkManager>.instance.IsSoloMode = true;
            PersistentSingleton<ServiceManager>.instance.CheckSession();

            string mapName = selectedMap.mapName;
            Debug.Log("Creating Solo Match: " + selectedMap.mapName);
            // A combined entry such as "A:B:C" splits into three names, and Random.Range(0, 3)
            // returns 0, 1 or 2, so one name is chosen; the map type still comes from the combined
            // entry.
            if (mapName.Contains(":"))
            {
                string[] mapNames = mapName.Split(':');
                mapName = mapNames[UnityEngine.Random.Range(0, mapNames.Length)];
            }
            
            PersistentSingleton<GUIManager>.instance.SelectedMap = mapName;
            PersistentSingleton<GUIManager>.instance.SelectedMapType = selectedMap.mapType;
            // Solo matches always use the AllPick draft.
            PersistentSingleton<GUIManager>.instance.SelectedDraftType = DraftType.AllPick;
            GameStateManager.GoToState(GameStateType.RoomLobby, false);
        }

        private void LockScrollList()
        {
            MapsContainer.mapRoller.Lock();
        }

        private void CheckRandomMap()
        {
            if (selectedMap.mapName == "Random")
            {
                // The random map is written back through the parent's selectedMap, so the parent
                // keeps the concrete map after launch.
                selectedMap = Singleton<MapManager>.instance.GetMap(AvailableMaps[UnityEngine.Random.Range(1, AvailableMaps.Count)]);
            }
        }
        
        private object PlayBossMode(string[] args)
        {
            // The first BossMode map found wins; if there is none, selectedMap keeps its current
            // value and that map is launched instead.
            foreach (Map map in Singleton<MapManager>.instance.maps)
            {
                if (map.gameMode == GameMode.BossMode)
                {
                    selectedMap = map;
                    break;
                }
            }
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }

        private object PlayTutorial(string[] args)
        {
            // Replies without launching anything.
            return "is not supported anymore in player";
        }
        
        private object PlayDesert(string[] args)
        {
            // Each fixed-map command looks up one map by name, launches it, and echoes the name of
            // the map it resolved.
            selectedMap = Singleton<MapManager>.instance.GetMap("Arena Desert");
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }

        private object PlayMines(string[] args)
        {
            selectedMap = Singleton<MapManager>.instance.GetMap("Arena Mines");
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }

        private object PlayAztec(string[] args)
        {
            selectedMap = Singleton<MapManager>.instance.GetMap("Aztec Arena");
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }
        
        private object PlayDeatchMatchArena(string[] args)
        {
            selectedMap = Singleton<MapManager>.instance.GetMap("Arena DM");
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }
        
        private object PlayDeatchMatchDesert(string[] args)
        {
            selectedMap = Singleton<MapManager>.instance.GetMap("Arena Desert DM");
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }
        
        private object PlayDeatchMatchMines(string[] args)
        {
            selectedMap = Singleton<MapManager>.instance.GetMap("Arena Mines DM");
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }
        
        private object PlayCaptureTheFlagDesert(string[] args)
        {
            selectedMap = Singleton<MapManager>.instance.GetMap("Arena Desert CTF");
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }

        private object PlayTestMode(string[] args)
        {
            selectedMap = Singleton<MapManager>.instance.GetMap("Test Map");
            OnCreate(null, null);
            return "Run " + selectedMap.mapName;
        }

        private object TestCharacter(string[] args)
        {
            // The second argument is treated as a character name: it is enabled before the lobby
            // opens and selected once the lobby exists.
            if (args.Length > 1)
            {
                PersistentSingleton<InitDataManager>.instance.EnableCharacter(args[1]);
            }
            // Set before OnCreate so the lobby already sees unlocked characters when it is
            // entered.
            UIRoomLobby.UnlockCharacters = true;
            selectedMap = Singleton<MapManager>.instance.GetMap("Character Test Map");
            OnCreate(null, null);
            // The handler is static and removes itself on its first call, so each command run sets
            // up exactly one game start.
            Singleton<GameManager>.instance.onGameStartEvent += OnCharacterTestMapLoaded;
            if (args.Length > 1)
            {
                UIRoomLobby.instance.SelectChampionByName(args[1]);
            }
            return "Run " + selectedMap.mapName;
        }

        private static void OnCharacterTestMapLoaded()
        {
            // Unsubscribing first keeps later game starts from repeating this setup; the unlock
            // hook repeats DisableAI when players are released.
            Singleton<GameManager>.instance.onGameStartEvent -= OnCharacterTestMapLoaded;
            Singleton<GameManager>.instance.onPlayersUnlockedEvent += OnCharTestPlayerUnlockEvent;
            InGameSettings.currentInstance.playersStartLockTime = 0f;
            BotManager.DisableAI();

            PlayerManager.GodMode(null, (HeroMasterController) Singleton<PlayerManager>.instance.LocalHero.Controller);
            Singleton<PlayerManager>.instance.LocalHero.IsAutoTargetEnabled = false;
            Singleton<PlayerManager>.instance.LocalHero.IsInOwnerMode = true;
      
            var heroes = Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero);
            // The same boost objects are reused for every non-local hero, with val overwritten
            // before each hand-off. Each val is the gap to a fixed target: a hero with 1200 max
            // life gets 3800, and 1200 plus 3800 is 5000. The hypothermia value stays at 1.0 and
            // is never recomputed.
            EntityBoost armor = new EntityBoost(0.0f, true, BoostType.Armor, 100000.0f, Singleton<PlayerManager>.instance.LocalHero, null, string.Empty, 1, 1);
            EntityBoost magicResist = new EntityBoost(0.0f, true, BoostType.MagicResist, 100000.0f, Singleton<PlayerManager>.instance.LocalHero, null, string.Empty, 2, 1);
            EntityBoost hypothermia = new EntityBoost(1.0f, true, BoostType.Hypothermia, 100000, Singleton<PlayerManager>.instance.LocalHero, null, string.Empty, 3, 1);
            EntityBoost hp = new EntityBoost(0.0f, true, BoostType.Life, 100000.0f, Singleton<PlayerManager>.instance.LocalHero, null, string.Empty, 5, 1);
            EntityBoost mana = new EntityBoost(0.0f, true, BoostType.Mana, 100000.0f, Singleton<PlayerManager>.instance.LocalHero, null, string.Empty, 6, 1);
            
            foreach (var e in heroes)
            {
                var hero = (IHeroControllable)e;
                // The x and z values are random, up to 0.47 of the map size; for a 200-wide map, x
                // falls between 0 and 94. The point is snapped to the nearest pathfinding node and
                // then given terrain height.
                hero.Position = AstarPath.active.GetNearest(new Vector3(UnityEngine.Random.value * Singleton<MapManager>.instance.currentMapSize.x * 0.47f, 0, UnityEngine.Random.value * Singleton<MapManager>.instance.currentMapSize.y * 0.47f)).clampedPosition;
                hero.Position = HeightMap.CalcPositionWithHeight(hero.Position);
                // The move target and spawn point both take the new position, so the hero stands
                // still and respawns where it was placed.
                hero.MoveTargetPosition = hero.Position;
                hero.SpawnPoint = hero.Position;
                // Every hero gets this experience, the local one included; only the others get
                // boosts and auto-respawn.
                hero.Exp = 100000;
                if (hero.Id != Singleton<PlayerManager>.instance.LocalHero.Id)
                {
                    armor.val = 0.5f - hero.ArmorBase;
                    magicResist.val = 0.5f - hero.MagicResistanceBase;
                    hp.val = 5000f - hero.MaxLife;
                    hp.Owner = hero;
                    mana.val = 5000f - hero.MaxMana;
                    hero.Controller.HandleEntityBoost(armor);
                    hero.Controller.HandleEntityBoost(magicResist);
                    hero.Controller.HandleEntityBoost(hypothermia);
                    hero.Controller.HandleEntityBoost(hp);
                    hero.Controller.HandleEntityBoost(mana);
                    // Only heroes added in this loop subscribe, which is why RespawnTestChar can
                    // cast its argument to a hero.
                    hero.onDeath += RespawnTestChar;
                }
            }
            var skills = FindObjectsOfType<Skill>();
            foreach (var skill in skills)
            {
                // Applies only to Skill components in the scene at this moment.
                skill.skillData.behaviourAfterCast = BehaviourAfterCast.NoAction;
            }

            var ticketCapQuest = Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>();
            if (ticketCapQuest != null)
            {
                // Capturing costs no tickets, but only on maps where this quest exists.
                ticketCapQuest.ticketCosts.perConquestCaptured = 0;
            }

            Singleton<CameraController>.instance.LookAtPoint(Singleton<PlayerManager>.instance.LocalHero.Position);
        }

        private static void OnCharTestPlayerUnlockEvent()
        {
            // Disables AI again when players are released, in addition to the call at game start.
            BotManager.DisableAI();
        }

        private static void RespawnTestChar(IEntityControllable obj)
        {
            var hero = (IHeroControllable) obj;
            // Respawns at the spawn point set during test setup, not at the map's usual spawn.
            hero.Controller.Respawn(hero.SpawnPoint);
        }

        private void OnSizeChange(dfControl control, Vector2 value)
        {
            OnAspectRatioChange();
        }

        private void OnAspectRatioChange()
        {
            AdaptMenuForAspectRatio();
        }

        /// <summary>
        /// The body is empty, so size changes currently have no effect on the layout.
        /// </summary>
        private void AdaptMenuForAspectRatio()
        {
        }

        #region Mono test stuff

        /// <summary>
        /// The difficulty helpers below all forward to the BotManager singleton.
        /// </summary>
        public void SetBotsDifficulty(BotManager.BotsDifficulty botsDifficulty)
        {
            Singleton<BotManager>.instance.SetBotsDifficulty(botsDifficulty);
        }

        //ui callbacks
        public void OnEasyBotsCheckChanged(dfControl control, bool value)
        {
            // Acts only when the box becomes checked, so unchecking leaves the difficulty as it
            // was; the passed value is ignored and IsChecked is read instead.
            if ((control as dfCheckbox).IsChecked)
            {
                SetEasyBotsDifficulty();
            }
        }

        public void OnMediumBotsCheckChanged(dfControl control, bool value)
        {
            if ((control as dfCheckbox).IsChecked)
            {
                SetMediumBotsDifficulty();
            }
        }

        public void OnHardBotsCheckChanged(dfControl control, bool value)
        {
            if ((control as dfCheckbox).IsChecked)
            {
                SetHardBotsDifficulty();
            }
        }

        public void SetEasyBotsDifficulty()
        {
            SetBotsDifficulty(BotManager.BotsDifficulty.Easy);
        }

        public void SetMediumBotsDifficulty()
        {
            SetBotsDifficulty(BotManager.BotsDifficulty.Medium);
        }

        public void SetHardBotsDifficulty()
        {
            SetBotsDifficulty(BotManager.BotsDifficulty.Hard);
        }

        #endregion
    }
}
