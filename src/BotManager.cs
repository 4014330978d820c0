/*
 * Creates computer-controlled players, spawns their heroes and switches their AI on and off.
 * Preinitialize builds the bot list: ChoseBots queues heroes that no human has picked, then each
 * bot gets a team, a free slot, a hero, a name, a level and a random loadout. SpawnBotHero then
 * turns one PlayerInfo into a hero with a master or slave controller, and ReceiveBotData can
 * replace the list wholesale. The instance shares the bot list, the per-team slot lists, the hero
 * queue and _botsLevel, where -1 means each bot draws its own level. When GameManager reports that
 * players are unlocked, the game master starts the AI, and console commands and the nested
 * Commands class toggle it later.
 */
#define DEBUG_CONSOLE
using System.Collections.Generic;
using System;
using Assets;
using System.Linq;
using Assets.maps;
using System.Text;
using Assets._Client;
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Skins;
using Assets._OutGame;
using Assets.game;
using UnityEngine;
using Assets._Others;
using System.Runtime.CompilerServices;
using Assets._AI;

public class BotManager : Singleton<BotManager>
{
    #region Bot AI Block
    public CustomReactsInMode[] modesAI;
    public Reactable[] reactableLinks;
    public BotShopList[] botsShopLists;
    [Header("Difficulty settings")]
    [Range(0, 3)]
    public float easiestBotTickDuration;
    [Range(0, 3)]
    public float hardestBotTickDuratoin;

    /// <summary>
    /// Picks the first modesAI entry whose game mode matches the last loaded map; when none matches
    /// it returns an empty array rather than null.
    /// </summary>
    public CustomReact[] customAI
    {
        get
        {
            var customReactsInMode = modesAI.FirstOrDefault(c => c.gameMode == Singleton<MapManager>.instance.LastLoadedMap.gameMode);
            if (customReactsInMode != null) return customReactsInMode.customReacts;
            return new CustomReact[0];
        }
    }

    /// <summary>
    /// Uses the same lookup as customAI, but returns null when no mode entry matches the current
    /// map.
    /// </summary>
    public Reactable defaultAI
    {
        get
        {
            var customReactsInMode = modesAI.FirstOrDefault(c => c.gameMode == Singleton<MapManager>.instance.LastLoadedMap.gameMode);
            if (customReactsInMode != null) return customReactsInMode.defaultReact;
            return null;
        }
    }

    public List<PlayerInfo> GetBotsInRoom()
    {
        // Returns the live list rather than a copy, so Preinitialize and ReceiveBotData change
        // what later callers see.
        return bots;
    }

    [SerializeField]
    private Reactable[] _customSubAI;

    public Reactable[] CustomSubAI
    {
        // An unset serialized array is reported as empty, so callers can enumerate it without a
        // null check.
        get { return _customSubAI ?? new Reactable[0]; }
    }
    #endregion
    public Assets._AI.BotsCache Cache { get; private set; }
    public BotsDifficulty CurrentBotsDifficulty { get; private set; }

    /// <summary>
    /// Counter for bot hero IDs; PreinitializeBots adds 10 to it, so the first bot gets ID 80, the
    /// next 81, and so on.
    /// </summary>
    private int botId = 70;
    public const string BotPassword = "BOT_PASSWORD_PLACEHOLDER";
    public const string BotLoginPrefix = "[Bot]";

    /// <summary>
    /// Slot numbers already taken on each team, filled from the human players and then by
    /// GetAndOccupySlot.
    /// </summary>
    private List<int> westSlotsOccupied = new List<int>(5);
    private List<int> eastSlotsOccupied = new List<int>(5);
    private List<PlayerInfo> bots = new List<PlayerInfo>();
    private Queue<HeroInitValues> botsToSpawn = new Queue<HeroInitValues>(10);
    /// <summary>
    /// -1 means no fixed level has been set; any value of 0 or more is applied to every bot in
    /// PreinitializeBots.
    /// </summary>
    private float _botsLevel = -1;

    /// <summary>
    /// Created lazily on the first DisableAI call that has a team argument; it maps that argument
    /// to a selection code.
    /// </summary>
    private static Dictionary<string, int> disableTeamCommands;

    public static float MaxBotsLevel = 1;
    public static float MinBotsLevel = 0;

    public event Action<Hero> onBotSpawn;

    private void Start()
    {
        DebugConsole.RegisterCommand("testbots", TestBots);
        DebugConsole.RegisterCommand("disableAI", DisableAI);
        Singleton<GameManager>.instance.onPlayersUnlockedEvent += instance_onPlayersUnlockedEvent;
    }

    /// <summary>
    /// Runs only on the game master and never in tutorial mode. Offline, only bots from the start
    /// list get AI. In multiplayer it also starts AI for start-list entries whose HeroID is absent
    /// from the room's current players, so their heroes keep acting.
    /// </summary>
    private void instance_onPlayersUnlockedEvent()
    {
        if (Singleton<PlayerManager>.instance.IsGameMaster && !TutorialManager.IsTutorialModeOn)
        {
            IEnumerable<IPlayer> playersForAI;
            if (!Singleton<NetworkManager>.instance.isMultiplayer)
            {
                playersForAI = Singleton<PlayerManager>.instance.PlayersInRoomOnStart.Where(s => s.IsBot);
            }
            else
            {
                var onlineplayers = Singleton<NetworkManager>.instance.GetPlayersInRoom().Select(s => s.HeroID);
                playersForAI = Singleton<PlayerManager>.instance.PlayersInRoomOnStart.Where(s => s.IsBot || !onlineplayers.Contains(s.HeroID));
            }
            foreach (var player in playersForAI)
            {
                (Singleton<EntityManager>.instance.GetEntity(player.HeroID).Controller as HeroMasterController).RunAI();
            }
        }
    }

    /// <summary>
    /// Clamps into 0..1, so -0.3 is stored as 0 and 1.7 as 1; any value set here overrides the
    /// per-bot random level.
    /// </summary>
    public void SetBotsLevel(float level)
    {
        level = level < 0 ? 0 : level;
        level = level > 1 ? 1 : level;
        _botsLevel = level;
    }

    public void SetBotsLevelFromRoomTag(QuickgameData.RoomTag tag)
    {
        switch (tag)
        {
            case QuickgameData.RoomTag.automatch_easy:
                _botsLevel = 0;
                break;
            case QuickgameData.RoomTag.automatch_medium:
                _botsLevel = 0.5f;
                break;
            case QuickgameData.RoomTag.automatch_hard:
                _botsLevel = 1;
                break;
            // Tags other than the three automatch ones reset the level to -1, so each bot draws
            // its own level from GetBotDifficulty.
            default:
                _botsLevel = -1;
                break;
        }
    }

    public void SetBotsDifficulty(BotsDifficulty botsDifficulty)
    {
        Debug.Log("Bots difficulty: " + botsDifficulty);
        CurrentBotsDifficulty = botsDifficulty;
        // A value outside the three members is stored in CurrentBotsDifficulty but leaves the bot
        // level unchanged.
        switch ((BotsDifficulty)botsDifficulty)
        {
            case BotsDifficulty.Easy:
                SetBotsLevel(0f);
                break;
            case BotsDifficulty.Medium:
                SetBotsLevel(0.5f);
                break;
            case BotsDifficulty.Hard:
                SetBotsLevel(1f);
                break;
        }
    }

    public enum BotsDifficulty
    {
        /// <summary>
        /// Numbering starts at 1, so Medium is 2, Hard is 3, and 0 is not a member.
        /// </summary>
        Easy=1,
        Medium,
        Hard
    }

    internal void SpawnBotHero(PlayerInfo botInfo)
    {
        Assets._Debug.DebugManager.Log("SpawnHeroForBot(" + botInfo.Name + "-" + botInfo.CharacterName + ")", this);

        List<Vector3> spawns = null;
        // A spawn table that lacks this team or hero type throws here; the error is logged and no
        // hero is spawned.
        try
        {
            spawns = Singleton<EntityManager>.instance.spawn[botInfo.Team][EType.Hero];
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return;
        }
        // SlotNumber indexes the team's hero spawn points, so a team with three points cannot
        // place a bot in slot 3 or higher.
        if (spawns == null || spawns.Count <= botInfo.SlotNumber)
        {
            Debug.LogWarning("Bad count of spawns for team " + botInfo.Team);
            return;
        }

        Vector3 spawnPosition = spawns[botInfo.SlotNumber];
        // The prefab is rotated 180 degrees about this manager's up axis.
        var botHero = (Hero)Instantiate(Singleton<PlayerManager>.instance.prefab, spawnPosition, Quaternion.AngleAxis(180, transform.up));

        IEntityController controller;
        string namePostfix;
        GetAIorNetworkController(botHero, botInfo, out controller, out namePostfix);

        HeroInitValues botInitValues = PrepareInitValuesForBot(botInfo);
        // The armor is replaced by one chosen to differ from the local input player's, overriding
        // the armor RandomizeSkin may have picked.
        botInitValues.SkinParams.armor = Singleton<PlayerManager>.instance.FindDifferentArmorThanLocal(Singleton<PlayerManager>.instance.InputPlayer, botInfo);

        botHero.Initialize(controller, botInitValues, botInfo.Team, botInfo.HeroID);
        botHero.EntityName = botInfo.Name;
        botHero.name = botHero.EntityName + namePostfix;

        botHero.SpawnPoint = spawnPosition;

        // The controller is initialized only after the hero has its values, team and ID, and
        // listeners hear of the spawn last.
        controller.Initialize();
        if (onBotSpawn != null)
        {
            onBotSpawn(botHero);
        }
    }

    private static HeroInitValues PrepareInitValuesForBot(PlayerInfo botInfo)
    {
        var botInitValues = (HeroInitValues)ObjectCopier.DeepCopy(PersistentSingleton<InitDataManager>.instance.GetHeroInitValuesByName(botInfo.CharacterName));

        // The bot's own HeroParams (bomb, potion, armor, weapon) take the place of the hero
        // template's skin parameters.
        botInitValues.SkinParams = botInfo.HeroParams;
        return botInitValues;
    }

    private static void GetAIorNetworkController(Hero hero, PlayerInfo botInfo, out IEntityController controller, out string namePostfix)
    {
        // The game master drives bots through HeroMasterController; other clients attach
        // HeroSlaveController. The suffix records which one, for the GameObject name.
        if (Singleton<PlayerManager>.instance.IsGameMaster)
        {
            controller = hero.GetComponentInChildren<HeroMasterController>();
            namePostfix = "_Local>>" + botInfo.CharacterName;
        }
        else
        {
            controller = hero.GetComponentInChildren<HeroSlaveController>();
            namePostfix = "_Remote>>" + botInfo.CharacterName;
        }
    }

    internal void Preinitialize(int maxPlayers, bool doubleTeam = true, bool botsEnabled = false)
    {
        // The BotsCache component is added even when no bots are created.
        if (botsEnabled && !HeadlessMasterClient.TestBots)
        {
            PreinitializeBots(maxPlayers, doubleTeam);
        }
        Cache = gameObject.AddComponent<BotsCache>().Initialize();
    }

    private void PreinitializeBots(int maxPlayers, bool doubleTeam)
    {
        bots = new List<PlayerInfo>();

        int eastPlayers=0;
        int westPlayers=0;
        int botsToAdd;
        // Offline the only human is the local player. Either way botsToAdd is the number of free
        // places, for example 6 max players minus 2 humans gives 4 bots.
        ICollection<PlayerInfo> players= new List<PlayerInfo>();
        bool isCoop = false;
        if (Singleton<NetworkManager>.instance.isMultiplayer)
        {
            players = Singleton<NetworkManager>.instance.GetPlayersInRoom();
            botsToAdd = maxPlayers - players.Count;
            isCoop = Singleton<NetworkManager>.instance.CurrentRoom.IsCoop;
        }
        else
        {
            players.Add(Singleton<NetworkManager>.instance.LocalPlayer as PlayerInfo);
            botsToAdd = maxPlayers - players.Count;
        }

        // The queue is filled only when it is empty, so heroes queued by an earlier ChoseBots call
        // are kept.
        if (botsToSpawn.Count == 0)
        {
            ChoseBots(players, botsToAdd);
        }

        eastSlotsOccupied.Clear();
        westSlotsOccupied.Clear();
        // Human slots are recorded first, so GetAndOccupySlot never hands a bot a slot a human
        // already holds.
        foreach (var onlinePlayer in players)
        {
            if (onlinePlayer.Team == Team.East)
            {
                eastPlayers++;
                eastSlotsOccupied.Add(onlinePlayer.SlotNumber);
            }
            else
            {
                westPlayers++;
                westSlotsOccupied.Add(onlinePlayer.SlotNumber);
            }

            RoomLobbyLogic.UpdateCharactersForTeam(onlinePlayer.Team, onlinePlayer.SlotNumber, onlinePlayer.CharacterName);
        }

        var tutorialHelpers = PersistentSingleton<InitDataManager>.instance.Heroes.Where(e => e.isUsedInGame).Select(p => p.entityName).ToList();

        
        // The loop stops early once the queue is empty, so fewer bots than botsToAdd can be
        // created.
        for (int i = 0; i < botsToAdd; i++)
        {
            if (botsToSpawn.Count == 0) break;
            var add = new PlayerInfo()
            {
                HeroParams = new HeroParams(),
                IsBot = true,
                UserDBID = i
            };

            // Bots go East only while East has fewer members and doubleTeam is set. With one West
            // human the first bot goes East and the next two go West then East; without doubleTeam
            // every bot goes West.
            if (eastPlayers < westPlayers && doubleTeam)
            {
                eastPlayers++;
                add.Team = Team.East;
            }
            else
            {
                westPlayers++;
                add.Team = Team.West;
            }

            // When no fixed level is set, each bot gets its own random level.
            add.Level = _botsLevel>=0 ? _botsLevel : GetBotDifficulty();

            add.SlotNumber = GetAndOccupySlot(add.Team);

            if (TutorialManager.IsTutorialModeOn)
            {
                add.CharacterName = RoomLobbyLogic.FindAndRemoveTutorialHeroForPlayer(add, tutorialHelpers);
            }
            else
            {
                add.CharacterName = RoomLobbyLogic.GetCharacterBotForTeamAndSlot(add.Team, add.SlotNumber).entityName;
            }


            // In co-op, East bots get a random name and keep the level set above. Other bots take
            // the name for their team and slot, and co-op West bots also draw a fresh random
            // level.
            if (isCoop && add.Team == Team.East)
            {
                add.Name = Names.botNames.RandomName;
            }
            else
            {
                add.Name = RoomLobbyLogic.GetBotNameForTeamAndSlot(add.Team, add.SlotNumber);
                if (isCoop) add.Level = GetBotDifficulty();
            }
            add.HeroID = 10 + botId++;
            RadomizeHeroParams(add.HeroParams);
            RandomizeSkin(add);
            bots.Add(add);
        }
    }

    private float GetBotDifficulty()
    {
        // Ranked and tournament rooms draw levels from 0.7 to 1, other online rooms from 0.1 to 1,
        // and offline games from 0 to 1.
        if (Singleton<NetworkManager>.instance.isMultiplayer)
        {
            switch (Singleton<NetworkManager>.instance.CurrentRoom.tag)
            {
                case QuickgameData.RoomTag.ranked:
                case QuickgameData.RoomTag.tournament:
                    return UnityEngine.Random.Range(0.7f, 1f);
                default:
                    return UnityEngine.Random.Range(0.1f, 1f);
            }
        }
        else
        {
            return UnityEngine.Random.Range(0, 1f);
        }
    }

    public static void RadomizeHeroParams(HeroParams heroParams)
    {
        // Tutorial bots always carry the same bomb, while others get a random bomb item. The
        // potion is always the default one.
        if (TutorialManager.IsTutorialModeOn)
        {
            heroParams.bomb = "GrapeshotAreaTarget";
        }
        else
            RandomizeBomb(heroParams);

        heroParams.potion = PersistentSingleton<InitDataManager>.instance.DefaulHeroPotion;

    }
    private static void RandomizePotion(HeroParams heroParams)
    {
        var items = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.Where(item => item.ItemType == Galmetec.ServerEngine.Client.Model.EquipmentItemType.Potion);
        // An index is drawn within the count of potion items, and the chosen item's in-game ID is
        // used.
        var item = items.ElementAtOrDefault<EquipmentItem>(UnityEngine.Random.Range(0, items.Count()));
        heroParams.potion = item.InGameItemId;
    }
    private static void RandomizeBomb(HeroParams heroParams)
    {
        var items = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.Where(item => item.ItemType == Galmetec.ServerEngine.Client.Model.EquipmentItemType.Bomb);
        // Same selection as for potions, applied to bomb items.
        var item = items.ElementAtOrDefault<EquipmentItem>(UnityEngine.Random.Range(0, items.Count()));
        heroParams.bomb = item.InGameItemId;
    }

    public static void RandomizeSkin(PlayerInfo info)
    {
        // Skins are randomized for about one bot in four, or for every bot when the debug option
        // is on.
        if (UnityEngine.Random.value < 0.25f || Assets._Debug.DebugManager.options[Assets._Debug.DebugOption.botskins])
        {
            var itemsForHero = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.Where(item => item.HeroDefId == info.CharacterName);
            var armors = new List<EquipmentItem>();
            var weapons = new List<EquipmentItem>();
            foreach (var item in itemsForHero)
            {
                if (item.ItemType == Galmetec.ServerEngine.Client.Model.EquipmentItemType.Armor)
                {
                    armors.Add(item);
                }
                else if (item.ItemType == Galmetec.ServerEngine.Client.Model.EquipmentItemType.Weapon)
                {
                    weapons.Add(item);
                }
            }
            // Armor and weapon are drawn independently. When the hero has no item of a kind, its
            // current value stays.
            if (armors.Count > 0)
                info.HeroParams.armor = armors[UnityEngine.Random.Range(0, armors.Count)].HeroParam;
            if (weapons.Count > 0)
                info.HeroParams.weapon = weapons[UnityEngine.Random.Range(0, weapons.Count)].HeroParam;
        }
    }

    internal void ReceiveBotData(List<PlayerInfo> bots)
    {
        // Keeps the given list itself, so later changes the caller makes to it also show in
        // GetBotsInRoom.
        this.bots = bots;
    }

    /// <summary>
    /// Returns the lowest slot not yet taken and marks it taken; with {0, 2} taken it returns 1,
    /// and the next call returns 3.
    /// </summary>
    private int GetAndOccupySlot(Team team)
    {
        var slotsOccupied = team == Team.East ? eastSlotsOccupied : westSlotsOccupied;
        int slot = 0;
        while (slotsOccupied.Contains(slot)) slot++;
        slotsOccupied.Add(slot);
        return slot;
    }

    public void ChoseBots(ICollection<PlayerInfo> players, int count)
    {
        var heroInitValues = PersistentSingleton<InitDataManager>.instance.Heroes;
        // Heroes are keyed by entity name, so two in-game heroes with the same name would make Add
        // throw.
        var availableHeroes = new Dictionary<string, HeroInitValues>(heroInitValues.Length);
        for(int i=0; i<heroInitValues.Length; i++)
        {
            if (heroInitValues[i].isUsedInGame)
            {
                availableHeroes.Add(heroInitValues[i].entityName, heroInitValues[i]);
            }
        }
        // Heroes already picked by human players are left out of the pool.
        foreach (var player in players)
        {
            availableHeroes.Remove(player.CharacterName);
        }

        // nameByIndex and availableHeroes lose the same name on each draw, so their counts stay
        // equal.
        List<string> nameByIndex = new List<string>(availableHeroes.Keys);

        for (int i = 0; i < count; i++)
        {
            // This draws without replacement. Once the pool is empty, Range(0, 0) returns 0, which
            // triggers the branch below and reuses an earlier queued hero, if there is one, chosen
            // by i modulo the queue length.
            int rndIndex = UnityEngine.Random.Range(0, availableHeroes.Keys.Count);
            if (rndIndex >= nameByIndex.Count)
            {
                Debug.LogWarning("Not enough available heroes");
                if (botsToSpawn.Count == 0) break;
                botsToSpawn.Enqueue(botsToSpawn.ElementAt(i % botsToSpawn.Count));
                continue;
            }
            // Each drawn hero is removed from both collections, so it is queued only once while
            // the pool lasts.
            var name = nameByIndex[rndIndex];
            nameByIndex.RemoveAt(rndIndex);
            botsToSpawn.Enqueue(availableHeroes[name]);
            availableHeroes.Remove(name);
        }
    }

    private static object TestBots(string[] args)
    {
        // The screen object is kept across scene loads, and the console is closed so the screen
        // can be seen.
        var go = new GameObject("testbots");
        go.AddComponent<TestBotsScreen>();
        DontDestroyOnLoad(go);
        DebugConsole.IsOpen = false;
        return "OK";
    }

    /// <summary>
    /// With no args every hero is affected. Otherwise the second element chooses: an empty string
    /// or no second element means every hero, 'east' or 'west' means that team, and any other text
    /// returns an error message without changing anything.
    /// </summary>
    public static object DisableAI(string[] args = null)
    {
        StringBuilder result = new StringBuilder();
        IEnumerable<Entity> bots;
        if (args == null)
        {
            bots = Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero);
        }
        else
        {
            var arg = args.ElementAtOrDefault(1);
            if (arg != null)
            {
                if (disableTeamCommands == null) disableTeamCommands = new Dictionary<string, int>(3) { { "", 0 }, { "east", 1 }, { "west", 2 } };
                int action;
                if (!disableTeamCommands.TryGetValue(arg, out action))
                {
                    action = -1;
                }
                switch (action)
                {
                    case 0:
                        bots = Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero);
                        break;
                    case 1:
                        bots = Singleton<EntityManager>.instance.GetEntitiesOfType(Team.East, EType.Hero);
                        break;
                    case 2:
                        bots = Singleton<EntityManager>.instance.GetEntitiesOfType(Team.West, EType.Hero);
                        break;
                    default:
                        return "Wrong argument. Accepting empty, 'east', 'west'";
                }
            }
            else
            {
                bots = Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero);
            }
        }
        // A failure on one hero is logged and the loop moves on, so the other heroes are still
        // processed.
        foreach (var bot in bots)
        {
            try
            {
                var botController = bot.Controller;
                var heroController = botController as HeroMasterController;
                if (heroController != null)
                {
                    Reactor aiReactor = heroController.heroAI.AIReactor;
                    if (aiReactor.enabled)
                    {
                        aiReactor.enabled = false;
                        result.Append(bot.name).Append(" AI disabled.").AppendLine();
                    }
                    else
                    {
                        result.Append(bot.name).Append(" AI was not enabled.").AppendLine();
                    }
                }
                else
                {
                    // Heroes driven by other controllers, such as remote slave controllers, are
                    // reported as failures.
                    result.Append(bot.name).Append(" disabling AI failed.").AppendLine();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        // The returned StringBuilder holds one line per hero that was processed.
        return result;
    }

    public static class Commands
    {
        /// <summary>
        /// The query runs again on each access, so it reflects the heroes that exist at that
        /// moment.
        /// </summary>
        private static IEnumerable<HeroMasterController> botControllers
        {
            get
            {
                return Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero)
                        .Select(e => e.Controller)
                        .OfType<HeroMasterController>();
            }
        }

        public static void EnableBots()
        {
            try
            {
                foreach (var botController in botControllers.Where(c => !c.heroAI.AIReactor.enabled))
                {
                    // Only heroes whose entity Id belongs to a start-list bot restart, so humans'
                    // heroes are not given AI here.
                    if (Singleton<PlayerManager>.instance.PlayersInRoomOnStart.Any(player => player.HeroID == botController.Entity.Id && player.IsBot))
                    {
                        botController.heroAI.RunAI();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        public static void DisableBots()
        {
            try
            {
                foreach (var botController in botControllers
                    .Where(botController => botController.heroAI.AIReactor.enabled))
                {
                    botController.heroAI.StopAI();
                    var hero = botController.Entity as IHeroControllable;
                    if (hero != null)
                    {
                        // Once the AI is stopped, the move target is set to where the hero already
                        // stands.
                        hero.MoveTargetPosition = hero.Position;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    public static string GetDataBaseName(PlayerInfo botInfo)
    {
        // Level 1 times 9 gives "09" and level 0 gives "00", so a bot with level 1 is named
        // "[Bot]" + CharacterName + "09".
        return BotLoginPrefix + botInfo.CharacterName + (botInfo.Level * 9).ToString("00");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The null check covers a GameManager that no longer exists when this manager is
        // destroyed.
        if (Singleton<GameManager>.instance != null)
        {
            Singleton<GameManager>.instance.onPlayersUnlockedEvent -= instance_onPlayersUnlockedEvent;
        }
    }
}
