/*
 * Spawns a hero for each player listed at match start, tracks which hero the local client
 * controls, and caches end-of-match results and per-side kill totals for later screens. Initialize
 * resets the scores and calls InitializeNetworkPlayers. That method walks PlayersInRoomOnStart,
 * hands bots to BotManager and sends humans through SpawnHeroForPlayer. SpawnHeroForPlayer picks a
 * spawn point by team and slot, clones the prefab, binds a master or slave controller and, for the
 * local player, stores the input dispatcher that Update then drives every frame.
 * PlayersInRoomOnStart must be assigned before Initialize or CachePlayersData runs, because both
 * iterate it, and the static Cached* properties keep match results after this instance is gone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets._Controller.Dispatcher;
using Assets._Debug;
using Assets._Inventory.New;
using Assets._OutGame;
using Assets._Shop;
using Assets._Manager;
using Assets._Client;
using _GUI._Daikon.Item;

namespace Assets._Manager
{
    /// <summary>
    /// Reached as PlayerManager.instance through the Singleton base, both by its own static members
    /// and by other code.
    /// </summary>
    public class PlayerManager : Singleton<PlayerManager>
    {

		/// <summary>
		/// Static, so every scene shares one parent for hero objects until OnDestroy nulls it and
		/// HeroContainer builds a new one.
		/// </summary>
		public static Transform _heroContainer;

		/// <summary>
		/// Template cloned by SpawnHeroForPlayer for every human player's hero.
		/// </summary>
		public Hero prefab;
	#region QuickGame NEW
		/// <summary>
		/// Raised only through CallOnLocalHeroSet, and only once a local hero exists.
		/// </summary>
		public event Action onLocalHeroSet;
		/// <summary>
		/// Raised by SpawnHeroForPlayer after both the hero and its controller are initialized,
		/// before the headless early return, so it fires for every human hero spawned.
		/// </summary>
		public event Action<Hero> onPlayerSpawn;
		/// <summary>
		/// Raised by DestroyPlayer before the delayed removal coroutine starts, while the hero is
		/// still in the entity list.
		/// </summary>
		public event Action<Hero> onPlayerDestroy;
		/// <summary>
		/// Raised at the end of a reconnect, but only when the game is no longer in the LoadingGame
		/// state.
		/// </summary>
		public event Action onLocalHeroReconnect;
		/// <summary>
		/// Raised at the end of Initialize, after every player in PlayersInRoomOnStart has been
		/// spawned.
		/// </summary>
		public event Action onPlayersInitialized;
		
		public static Transform HeroContainer
		{
			get
			{
				// Unity's overloaded equality treats a destroyed Transform as null, so a new
				// "_Heroes" object is also created after the old one was destroyed.
				if (PlayerManager._heroContainer == null)
				{
					PlayerManager._heroContainer = new GameObject("_Heroes").transform;
				}
				return PlayerManager._heroContainer;
			}
		}

		public string PlayerName
		{
			get
			{
				return playerName;
			}
			// Also writes the name to the network's local player and to the Photon wrapper, so
			// NetworkManager must exist whenever this is assigned.
			set
			{
				playerName = value;
				Singleton<NetworkManager>.instance.LocalPlayer.Name = playerName;
				Singleton<NetworkManager>.instance.photonInstance.PlayerName = playerName;
			}
		}

		/// <summary>
		/// Starts empty, so PlayerName reads as an empty string until it is first set.
		/// </summary>
		string playerName = string.Empty;
		
		public void CallOnLocalHeroSet()
		{
			// The LocalHero check lets listeners assume the local hero exists when they run.
			if (onLocalHeroSet != null && LocalHero != null)
			{
				onLocalHeroSet();
			}
		}

		/// <summary>
		/// Snapshot of players and bots taken when the room started; InitializeNetworkPlayers and
		/// CachePlayersData both iterate it, so it must be set first.
		/// </summary>
		public ICollection<Assets._Client.IPlayer> PlayersInRoomOnStart { get; set; }

		/// <summary>
		/// Multicast delegate that grows and shrinks through AddEnteredShopDelegate and
		/// RemoveEnteredShopDelegate.
		/// </summary>
		private EnteredShop EnteredShopDelegate;

		/// <summary>
		/// Kill totals per side, zeroed by Initialize and rebuilt from scratch by each UpdateScore
		/// call.
		/// </summary>
		private int score_east;

		private int score_west;

		/// <summary>
		/// Reset to false by Initialize and read through IsGodModeOn.
		/// </summary>
		private bool isGodModeOn;

        public delegate void EnteredShop();
		
		/// <summary>
		/// Several commands are aliases for one handler: "kill" and "suicide", "r" and "respawn",
		/// "t" and "teleport", "tb" and "teleporttobase", "h" and "heal", "cd" and "cooldown".
		/// Remote handlers receive a HeroMasterController, while the last three are plain commands
		/// that only read local state.
		/// </summary>
		public void Start()
		{
			DebugConsole.RegisterRemoteCommand("suicide", new DebugConsole.DebugRemoteCommand(Suicide), new string[0]);
			DebugConsole.RegisterRemoteCommand("kill", new DebugConsole.DebugRemoteCommand(Suicide), new string[0]);
			DebugConsole.RegisterRemoteCommand("nextLevel", new DebugConsole.DebugRemoteCommand(NextLevel), new string[0]);
			DebugConsole.RegisterRemoteCommand("godmode", new DebugConsole.DebugRemoteCommand(GodMode), new string[0]);
			DebugConsole.RegisterRemoteCommand("ownermode", new DebugConsole.DebugRemoteCommand(OwnerMode), new string[0]);
			DebugConsole.RegisterRemoteCommand("powerBoost", new DebugConsole.DebugRemoteCommand(PowerBoost), new string[0]);
			DebugConsole.RegisterRemoteCommand("speedBoost", new DebugConsole.DebugRemoteCommand(SpeedBoost), new string[0]);
			DebugConsole.RegisterRemoteCommand("stunBoost", new DebugConsole.DebugRemoteCommand(StunBoost), new string[0]);
			DebugConsole.RegisterRemoteCommand("speedDebuff", new DebugConsole.DebugRemoteCommand(SpeedDebuff), new string[0]);
			DebugConsole.RegisterRemoteCommand("respawn", new DebugConsole.DebugRemoteCommand(Respawn), new string[0]);
			DebugConsole.RegisterRemoteCommand("r", new DebugConsole.DebugRemoteCommand(Respawn), new string[0]);
			DebugConsole.RegisterRemoteCommand("teleport", new DebugConsole.DebugRemoteCommand(Teleport), new string[0]);
			DebugConsole.RegisterRemoteCommand("t", new DebugConsole.DebugRemoteCommand(Teleport), new string[0]);
			DebugConsole.RegisterRemoteCommand("teleporttobase", new DebugConsole.DebugRemoteCommand(TeleportToBase), new string[0]);
			DebugConsole.RegisterRemoteCommand("tb", new DebugConsole.DebugRemoteCommand(TeleportToBase), new string[0]);
			DebugConsole.RegisterRemoteCommand("heal", new DebugConsole.DebugRemoteCommand(Heal), new string[0]);
			DebugConsole.RegisterRemoteCommand("setlife", new DebugConsole.DebugRemoteCommand(SetLocalLife), new string[0]);
			DebugConsole.RegisterRemoteCommand("h", new DebugConsole.DebugRemoteCommand(Heal), new string[0]);
			DebugConsole.RegisterRemoteCommand("cooldown", new DebugConsole.DebugRemoteCommand(ResetCooldown), new string[0]);
			DebugConsole.RegisterRemoteCommand("cdowner", new DebugConsole.DebugRemoteCommand(CooldownOwner), new string[0]);
			DebugConsole.RegisterRemoteCommand("cd", new DebugConsole.DebugRemoteCommand(ResetCooldown), new string[0]);
			DebugConsole.RegisterRemoteCommand("redirectdmg", new DebugConsole.DebugRemoteCommand(RedirectDmg), new string[0]);
			DebugConsole.RegisterRemoteCommand("randomitems", new DebugConsole.DebugRemoteCommand(AddRandomItems), new string[0]);
			DebugConsole.RegisterRemoteCommand("clearinventory", new DebugConsole.DebugRemoteCommand(ClearInventory), new string[0]);
			DebugConsole.RegisterCommand("showinventory", new DebugConsole.DebugCommand(ShowInventory), new string[0]);
			DebugConsole.RegisterCommand("showconsumable", new DebugConsole.DebugCommand(ShowConsumableInventory), new string[0]);
			DebugConsole.RegisterCommand("showplayer", new DebugConsole.DebugCommand(ShowPlayer), new string[0]);
		}

		private static object ShowPlayer(string[] args)
		{
			// The console output is whatever the local network player's ToString produces.
			return Singleton<NetworkManager>.instance.LocalPlayer.ToString();
		}
		
		/// <summary>
		/// Reads through InputDispatcher, so it needs the local hero to be spawned. Each slot adds
		/// its item id (if any) and then " : ", so slots holding 5, nothing and 7 give "5 :  : 7 :
		/// " after the capacity line.
		/// </summary>
		private static object ShowConsumableInventory(string[] args)
		{
			// Cast to the concrete ConsumableInventory to reach Capacity and Slots.
			var consumableInventory = (ConsumableInventory)PlayerManager.InputDispatcher.Hero.ConsumableInventory;
			string ret = "Consumables capacity: " + consumableInventory.Capacity + "\n";
			foreach (var slot in consumableInventory.Slots)
			{
				if (slot.Item != null)
				{
					ret += slot.ItemId.ToString();
				}
				ret += " : ";
			}
			return ret;
		}

		/// <summary>
		/// Same text format as ShowConsumableInventory, but for the hero's main inventory.
		/// </summary>
		private static object ShowInventory(string[] args)
		{
			var inventory = (Inventory)PlayerManager.InputDispatcher.Hero.Inventory;
			string ret = string.Empty;
			ret += "inventory capacity: " + inventory.Capacity + "\n";
			foreach (var slot in inventory.Slots)
			{
				if (slot.Item != null)
				{
					ret += slot.ItemId.ToString();
				}
				ret += " : ";
			}
			return ret;
		}

		private static object ClearInventory(string[] args, HeroMasterController controller)
		{
			// Without a controller the command is not run here; its arguments are passed to
			// DebugManager.RemoteCommand and that result is returned.
			if (controller == null)
					return DebugManager.RemoteCommand(args);

			((IHeroControllable)controller.Entity).Inventory.Clear();
			return "Cleared inventory";
		}

		private static object AddRandomItems(string[] args, HeroMasterController controller)
		{
			return string.Empty;
		}
			
			/// <summary>
			/// Adds to the multicast delegate, so registering the same handler twice makes it run
			/// twice.
			/// </summary>
			public void AddEnteredShopDelegate(EnteredShop enterShop)
			{
				EnteredShopDelegate += enterShop;
			}
			public void RemoveEnteredShopDelegate(EnteredShop enterShop)
			{
				// Removal is skipped while no handler is registered.
				if (this.EnteredShopDelegate != null)
				{
					this.EnteredShopDelegate -= enterShop;
				}
			}
		private static object ResetCooldown(string[] args, HeroMasterController controller)
		{
			return "cooldown reset";
		}

		private static object RedirectDmg(string[] args, HeroMasterController controller)
		{
			return string.Empty;
		}

		private static object Heal(string[] args, HeroMasterController controller)
		{
			return "success";
		}

		private static object SetLocalLife(string[] args, HeroMasterController controller)
		{
			return "success";
		}

		private static object Suicide(string[] args, HeroMasterController controller)
		{
			return "success";
		}

		public static object GodMode(string[] args, HeroMasterController controller)
		{
			return "active";
		}

		private static object NextLevel(string[] args, HeroMasterController controller)
		{
			return "next level activated";
		}

		private static object OwnerMode(string[] args, HeroMasterController controller)
		{
			return "active";
		}

		private static object CooldownOwner(string[] args, HeroMasterController controller)
		{
			return "active";
		}

		private static object PowerBoost(string[] args, HeroMasterController controller)
		{
			return "active";
		}

		private static object SpeedBoost(string[] args, HeroMasterController controller)
		{
			return "active";
		}

		private static object StunBoost(string[] args, HeroMasterController controller)
		{
            // Same fallback as ClearInventory: with no controller, the arguments go to
            // DebugManager.RemoteCommand.
            if (controller == null)
                return DebugManager.RemoteCommand(args);

			var entity = controller.Entity as IHeroControllable;

			// A Stunned boost on the controller's own hero, with that hero also passed as the
			// attacker source.
			var param = new Assets._Controllable._EntityPreferences.EntityBoost(1f, true, Assets._Controllable._EntityPreferences.BoostType.Stunned, 1f, (Assets._Controllable.BasicEntity.IAttackerControllable)entity, null, string.Empty, -1, 1);

			controller.HandleEntityBoost(param);

			return "active";
		}

		private static object SpeedDebuff(string[] args, HeroMasterController controller)
		{
            if (controller == null)
                return DebugManager.RemoteCommand(args);

			var entity = controller.Entity as IHeroControllable;

			// Two boosts with value -0.5, one on movement speed and one on attack speed, both
			// sourced from the hero itself and both passed to HandleEntityBoost.
			var param = new Assets._Controllable._EntityPreferences.EntityBoost(-0.5f, true, Assets._Controllable._EntityPreferences.BoostType.MSpeed, 1000f, (Assets._Controllable.BasicEntity.IAttackerControllable)entity, null, string.Empty, -1, 1);
			var param1 = new Assets._Controllable._EntityPreferences.EntityBoost(-0.5f, true, Assets._Controllable._EntityPreferences.BoostType.ASpeed, 1000f, (Assets._Controllable.BasicEntity.IAttackerControllable)entity, null, string.Empty, -1, 1);

			controller.HandleEntityBoost(param);
			controller.HandleEntityBoost(param1);

			return "active";
		}

		public static object Respawn(string[] args, HeroMasterController controller)
		{
			return "active";
		}

		public static object Teleport(string[] args, HeroMasterController controller)
		{
			return "active";
		}

		public static object TeleportToBase(string[] args, HeroMasterController controller)
		{
			return "active";
		}

        public bool IsGameMaster
        {
            get { return NetworkManager.IsGameMaster; }
        }

        /// <summary>
        /// Assigned only in SpawnHeroForPlayer for the local player on a non-headless client; stays
        /// null until then.
        /// </summary>
        private IHeroInputDispatcher inputDispatcher;

		/// <summary>
		/// Gets the input dispatcher for local player
		/// </summary>
		public static IHeroInputDispatcher InputDispatcher { get { return PlayerManager.instance.inputDispatcher; } }

		/// <summary>
		/// Gets the local hero
		/// </summary>
		public IHeroControllable LocalHero
		{		
            get 
            {
                // Null until the local hero has been spawned and its dispatcher stored.
                if (inputDispatcher == null) return null;
                return inputDispatcher.Hero;
            }
		}

		/// <summary>
		/// Gets the local hero team
		/// </summary>
		public Team LocalHeroTeam
		{			
            get 
            { 
                if (LocalHero != null)
                    return LocalHero.EntityTeam;

                // Before the local hero exists, the team comes from the network player record
                // instead.
                return Singleton<NetworkManager>.instance.LocalPlayer.Team;
            }
		}

        /// <summary>
        /// Gets the input player info
        /// </summary>
        public IPlayer InputPlayer { get { return Singleton<NetworkManager>.instance.LocalPlayer; } }

        public static QuickgameData.PlayerData GetPlayerData()
        {
            var player = PlayerManager.instance.InputPlayer;
            // Built from InputPlayer's ID, Name and UserDBID fields.
            return new QuickgameData.PlayerData { Id = player.ID, Name = player.Name, UserID = player.UserDBID };
        }

        /// <summary>
        /// Order matters: scores are cleared and heroes are spawned before onPlayersInitialized
        /// fires, so listeners can see the spawned heroes.
        /// </summary>
        public void Initialize()
        {
            score_east = 0;
            score_west = 0;
            isGodModeOn = false;

            InitializeNetworkPlayers();

            if (onPlayersInitialized != null)
                onPlayersInitialized();
        }

        public void InitializeNetworkPlayers()
        {
            if (HeadlessMasterClient.IsRunning)
            {
                // Players currently in the room, taken once and compared against the
                // start-of-match list below.
                var playersInLobby = Singleton<NetworkManager>.instance.GetPlayersInRoom(false);

                foreach (var player in PlayersInRoomOnStart)
                {
                    if (player.IsBot)
                    {
                        BotManager.instance.SpawnBotHero(player as PlayerInfo);
                    }
                    else
                    {
                        PlayerInfo pp = player as PlayerInfo;
                        var spawnedHero = SpawnHeroForPlayer(pp);
                        // All is true when no current room player has this player's ID, and also
                        // true for an empty list. For example, if the start list holds IDs 1, 2
                        // and 3 and the room now has 1 and 3, only the hero for 2 starts running
                        // AI.
                        var canCurrentPlayerRunAi = playersInLobby.All(playerInfo => playerInfo.ID != pp.ID);

                        if (canCurrentPlayerRunAi)
                            (spawnedHero.Controller as HeroMasterController).RunAI();
                    }
                }
            }
            else
            {
                // Non-headless clients spawn the same bots and humans, but never start AI.
                foreach (var player in PlayersInRoomOnStart)
                {
                    if (player.IsBot)
                    {
                        BotManager.instance.SpawnBotHero(player as PlayerInfo);
                    }
                    else
                    {
                        SpawnHeroForPlayer(player as PlayerInfo);
                    }
                }
            }
        }

        public Hero SpawnHeroForPlayer(PlayerInfo player)
        {
            // Every call writes a log line with the player name and character name.
            DebugManager.Log("SpawnHeroForPlayer(" + player.Name + "-" + player.CharacterName + ")", this);

            List<Vector3> spawnPoints = null;

            try
            {
                // Looks up spawn points by team, then by the Hero entity type; a missing key
                // throws, and the exception is logged and the hero is skipped with a null return.
                spawnPoints = EntityManager.instance.spawn[player.Team][Assets._Controllable.BasicEntity.EType.Hero];
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                return null;
            }

            // The slot number must be a valid index. With three spawn points, slot 3 logs a
            // warning and returns null.
            if (spawnPoints == null || spawnPoints.Count <= player.SlotNumber)
            {
                Debug.LogWarning("Bad count of spawns for team " + player.Team);
                return null;
            }

            var spawnPoint = spawnPoints[player.SlotNumber];

            // Rotated 180 degrees around this manager's up axis.
            var newHero = (Hero)Instantiate(prefab, spawnPoint, Quaternion.AngleAxis(180f, this.transform.up));

            Assets._Controller.IEntityController controller;

            string playerNamePostfix;

            // Chooses the master or slave controller, plus a name suffix, depending on whether
            // this client is the game master.
            GetController(newHero, player, out controller, out playerNamePostfix);

            // Deep copy, so setting SkinParams below does not change the shared init data for this
            // character.
            HeroInitValues hFromDB = (HeroInitValues)ObjectCopier.DeepCopy(PersistentSingleton<InitDataManager>.instance.GetHeroInitValuesByName(player.CharacterName));

			//set 'fashion'
			hFromDB.SkinParams = player.HeroParams;
            // Only other players' heroes get an adjusted armor; the local player's own hero keeps
            // the chosen armor.
            if (InputPlayer != null && player.ID != InputPlayer.ID)
            {
                hFromDB.SkinParams.armor = FindDifferentArmorThanLocal(InputPlayer, player);
            }

            // The hero is initialized with the controller before controller.Initialize runs, so
            // the controller can read the hero's state.
            newHero.Initialize(controller, hFromDB, player.Team, player.HeroID);
            newHero.EntityName = player.Name;
            newHero.gameObject.name = newHero.EntityName + playerNamePostfix;
            newHero.SpawnPoint = spawnPoint;

            controller.Initialize();

            if (onPlayerSpawn != null)
                onPlayerSpawn(newHero);

            // The headless master stops here and never stores an input dispatcher or moves the
            // camera.
            if (HeadlessMasterClient.IsRunning)
                return newHero;

            // Only the hero belonging to this client's player ID becomes the local hero.
            if (player.ID == Singleton<NetworkManager>.instance.PlayerId)
            {
                if (Singleton<NetworkManager>.instance.isMultiplayer) 
                {
                    // Multiplayer uses the network dispatcher and single player the local one; the
                    // chosen one is initialized before Update starts driving it.
                    inputDispatcher = newHero.GetComponentInChildren<HeroInputNetworkDispatcher>();
                } 
                else 
                {
                    inputDispatcher = newHero.GetComponentInChildren<HeroInputLocalDispatcher>();
                }

                inputDispatcher.Initialize();

                CameraController.instance.LookAtPoint(spawnPoint);
                CameraController.instance.SetCenteringOnEntity(newHero, 0f);	// at the beginning we lerp so much time, so it's moment beyond zero to start lerping
            }

            return newHero;
        }

        /// <summary>
        /// Returns the armor to show on another player's hero. When both players use the same
        /// character and the same armor, it looks for an alternate skin so the two heroes look
        /// different.
        /// </summary>
        public string FindDifferentArmorThanLocal(IPlayer localPlayer, IPlayer player)
        {
            // Different characters cannot be confused, so the other player's armor is kept.
            if (localPlayer.CharacterName != player.CharacterName)
            {
                return player.HeroParams.armor;
            }

            string localArmor = localPlayer.HeroParams.armor;
            string otherArmor = player.HeroParams.armor;

            if (localArmor != otherArmor)
            {
                return otherArmor;
            }

            string characterName = player.CharacterName;

            // Only items for this character are checked, and the first match returns. With an
            // empty local armor, the first item whose swap is "Default" supplies its skin.
            // Otherwise, the item whose skin is the local armor supplies its swap skin. For
            // example, local armor "A" and an item with skin "A" and swap "B" give "B".
            foreach (var item in PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems)
            {
                if (item.HeroDefId != characterName)
                {
                    continue;
                }

                if (localArmor == string.Empty)
                {
                    if (item.SwapSkinName == "Default")
                    {
                        return item.SkinName;
                    }
                }
                else
                {
                    if (item.SkinName == localArmor)
                    {
                        if (item.SwapSkinName == "Default")
                        {
                            // A "Default" swap maps back to an empty armor string.
                            return string.Empty;
                        }

                        return item.SwapSkinName;
                    }
                }
            }

            // If no item matches, both heroes keep the same armor.
            return otherArmor;
        }

        /// <summary>
        /// The suffix is added to the GameObject name; a player "P1" playing character "X" on the
        /// master gets "P1_Master&gt;&gt;X".
        /// </summary>
        private static void GetController(Hero hero, PlayerInfo player, out _Controller.IEntityController controller, out string namePostfix)
        {
            if (NetworkManager.IsGameMaster)
            {
                controller = hero.GetComponentInChildren<HeroMasterController>();
                namePostfix = "_Master>>" + player.CharacterName;
            }
            else
            {
                controller = hero.GetComponentInChildren<HeroSlaveController>();
                namePostfix = "_Local>>" + player.CharacterName;
            }
        }

        /// <summary>
        /// A null hero is ignored.
        /// </summary>
        public void DestroyPlayer(Hero hero)
        {
            if (hero != null)
            {
                Debug.Log("Destroying hero");

                // On the master, the respawn interval is set to 150 before the hero is hit.
                if (NetworkManager.IsGameMaster)
                    (hero.Controller as HeroMasterController).RespawnTime.SetInterval(150f);

                // Applies a support amount of -100000 to the hero, with the hero as its own
                // source, before listeners are told.
                hero.Controller.HandleSupport(-100000f, hero, null);

                if (onPlayerDestroy != null)
                    onPlayerDestroy(hero);

                StartCoroutine(WaitForDestroy(hero));
            }
        }

        /// <summary>
        /// Runs on this manager, so it stops if the manager is destroyed or disabled. The hero
        /// leaves the entity list after 10 seconds, and its GameObject is destroyed 60 seconds
        /// after that, 70 seconds in all.
        /// </summary>
        private IEnumerator WaitForDestroy(Hero hero)
        {
            yield return new WaitForSeconds(10.0f);

            EntityManager.instance.RemoveEntityFromList(hero);

            yield return new WaitForSeconds(60.0f);

            Destroy(hero.gameObject);
        }

        /// <summary>
        /// Queried fresh from EntityManager on every read, using LocalHeroTeam, so it follows the
        /// team fallback described there.
        /// </summary>
        public IEnumerable<IHeroControllable> LocalPlayerTeam { get { return Singleton<EntityManager>.instance.GetEntitiesOfType(LocalHeroTeam, Assets._Controllable.BasicEntity.EType.Hero).Cast<IHeroControllable>(); } }
		
		/// <summary>
		/// Static, so the last match summary outlives this manager; filled by CachePlayersData and
		/// emptied by ClearPlayersData.
		/// </summary>
		public static List<HeroSummaryContainer> CachedLocalPlayerTeam { get; set; }

		public IEnumerable<IHeroControllable> LocalPlayerEnemyTeam { get { return Singleton<EntityManager>.instance.GetEnemyEntitiesOfType(LocalHeroTeam, Assets._Controllable.BasicEntity.EType.Hero).Cast<IHeroControllable>(); } }

		public static GameMode CachedMode { get; set; }
		public static bool CachedIsMultiplayer { get; set; }

		public static List<HeroSummaryContainer> CachedLocalPlayerEnemyTeam { get; set; }

		public static Team CachedWinnerTeam { get; set; }
		public static int CachedWestTeamPoints { get; set; }
		public static int CachedEastTeamPoints { get; set; }

		public static float CachedGameTime { get; set; }

		#endregion

		private void Update()
		{
			// Only the local player's dispatcher is driven here; it is updated once per frame.
			if(inputDispatcher != null)
				inputDispatcher.UpdateDispatcher();
		}

        /// <summary>
        /// Stores the match result in the static Cached* properties and rebuilds both team summary
        /// lists from scratch.
        /// </summary>
        public void CachePlayersData(GameMode mode, Team winner, float gameTime, int teamWestPoints, int teamEastPoints, bool isMultiplayer)
        {
            CachedMode = mode;
            CachedLocalPlayerEnemyTeam = new List<HeroSummaryContainer>();
            CachedLocalPlayerTeam = new List<HeroSummaryContainer>();
            CachedWinnerTeam = winner;
            CachedGameTime = gameTime;
            CachedEastTeamPoints = teamEastPoints;
            CachedWestTeamPoints = teamWestPoints;
            CachedIsMultiplayer = isMultiplayer;

            foreach (var playerOrBot in PlayersInRoomOnStart)
            {
                // Heroes are found by HeroID; a player whose entity is missing or is not a hero
                // gets no summary and is left out of both lists.
                IHeroControllable hero = Singleton<EntityManager>.instance.GetEntity(playerOrBot.HeroID) as IHeroControllable;
                HeroSummaryContainer heroSummaryContainer = new HeroSummaryContainer();
                heroSummaryContainer.slot = playerOrBot.SlotNumber;

                if (hero != null)
                {
                    // Heroes are split by comparison with the local team, not by a fixed West/East
                    // side.
                    if (hero.EntityTeam == LocalHeroTeam)
                    {
                        // The container is added before its fields are filled; this works because
                        // the list holds the same object.
                        CachedLocalPlayerTeam.Add(heroSummaryContainer);
                    }
                    else
                    {
                        CachedLocalPlayerEnemyTeam.Add(heroSummaryContainer);
                    }

                    heroSummaryContainer.EntityName = hero.CharacterName;
                    heroSummaryContainer.PlayerName = playerOrBot.Name;
                    heroSummaryContainer.EntityTeam = hero.EntityTeam;
                    heroSummaryContainer.Kills = hero.Score.Kills;
                    heroSummaryContainer.Assists = hero.Score.Assists;
                    heroSummaryContainer.Deaths = hero.Score.Deaths;
					// Each icon is the highest-tier item the hero holds in that shop category:
					// weapon for damage, garment for defense, talisman for power.
					heroSummaryContainer.damageSlotIcon = HUDSummaryPlayerItem.GetMaxTierItemIcon(hero.Inventory.GetSlotsByCategory(ShopCategory.Weapon));
					heroSummaryContainer.defenseSlotIcon = HUDSummaryPlayerItem.GetMaxTierItemIcon(hero.Inventory.GetSlotsByCategory(ShopCategory.Garment));
					heroSummaryContainer.powerSlotIcon = HUDSummaryPlayerItem.GetMaxTierItemIcon(hero.Inventory.GetSlotsByCategory(ShopCategory.Talisman));

                    if (hero.Icon != null)
                    {
                        heroSummaryContainer.Icon = hero.Icon.name;
                    }
                    else
                    {
                        // Empty string rather than null when the hero has no icon.
                        heroSummaryContainer.Icon = string.Empty;
                    }

                    heroSummaryContainer.Lvl = hero.Lvl;
                }
            }

        }

        /// <summary>
        /// Replaced with empty lists rather than null, so readers can iterate without checks.
        /// </summary>
        public void ClearPlayersData()
        {
            CachedLocalPlayerEnemyTeam = new List<HeroSummaryContainer>();
            CachedLocalPlayerTeam = new List<HeroSummaryContainer>();
        }

        /// <summary>
        /// Each side's total is the sum of the kills of heroes on that side, across both team
        /// queries. Heroes on any other team are ignored. For example, West heroes with 3 and 2
        /// kills and an East hero with 4 give west 5 and east 4.
        /// </summary>
        public void UpdateScore()
        {
            if (LocalPlayerTeam == null || LocalPlayerEnemyTeam == null)
            {
                return;
            }

            score_east = 0;
            score_west = 0;

            foreach (var hero in LocalPlayerEnemyTeam)
            {
                if (hero.EntityTeam == Team.West)
                {
                    score_west += hero.Score.Kills;
                }
                else if (hero.EntityTeam == Team.East)
                {
                    score_east += hero.Score.Kills;
                }
            }

            foreach (var hero in LocalPlayerTeam)
            {
                if (hero.EntityTeam == Team.West)
                {
                    score_west += hero.Score.Kills;
                }
                else if (hero.EntityTeam == Team.East)
                {
                    score_east += hero.Score.Kills;
                }
            }
        }

        public int ScoreWest
        {
            get
            {
                return score_west;
            }
        }

        public int ScoreEast
        {
            get
            {
                return score_east;
            }
        }

        /// <summary>
        /// Kills by the opposing side. An East local hero gets score_west (5 in the UpdateScore
        /// example); any other team gets score_east.
        /// </summary>
        public int AllyDeaths
        {
            get
            {
                if (LocalHero == null)
                    return 0;

                return LocalHero.EntityTeam == Team.East ? score_west : score_east;
            }
        }

        /// <summary>
        /// The local side's own kill total: score_east for an East local hero, otherwise
        /// score_west; 0 before the local hero exists.
        /// </summary>
        public int EnemyDeaths
        {
            get
            {
                if (LocalHero == null)
                    return 0;

                return LocalHero.EntityTeam == Team.East ? score_east : score_west;
            }
        }

        public bool IsGodModeOn
        {
            get
            {
                return isGodModeOn;
            }
        }

        public static QuickgameData.RoomTag CachedRoomTag { get; set; }

        /// <summary>
        /// The reconnecting flag is cleared right away, while the coroutine is still waiting its
        /// first four seconds.
        /// </summary>
        public void OnLocalHeroReconnectSuccesfull()
        {
            Debug.Log("Reconnect success");

            StartCoroutine(WaitForNetworkPlayersQueues());

            Singleton<NetworkManager>.instance.reconnecting = false;
        }

        /// <summary>
        /// Waits four seconds and, if the local hero exists, refocuses the camera and refreshes the
        /// skill buttons, then waits one more second. It then starts the game if still loading;
        /// otherwise it marks loading as complete, lets the game accept data and raises
        /// onLocalHeroReconnect.
        /// </summary>
        private IEnumerator WaitForNetworkPlayersQueues()
        {
            yield return new WaitForSeconds(4.0f);

            if (LocalHero != null)
            {
                // Zero time centers the camera at once.
                Singleton<CameraController>.instance.SetCenteringOnEntity(LocalHero, 0.0f);
                
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDSkills.UpdateSkillPlusButtons();

                yield return new WaitForSeconds(1.0f);
            }

            if (GameStateManager.Current.Type == GameStateType.LoadingGame)
            {
                Singleton<Assets.game.GameManager>.instance.StartGame();
            }
            else
            {
                Singleton<NetworkManager>.instance.LoadingProgress = 1.0f;
            
                Singleton<Assets.game.GameManager>.instance.IsGameReadyToReceiveData = true;

                if (onLocalHeroReconnect != null)
                    onLocalHeroReconnect();
            }
        }

        public static bool IsEntityLocalHero(Assets._Controllable.BasicEntity.IEntityControllable entity)
        {
            // Compares entity ids, so it returns false when there is no manager or no local hero
            // yet.
            if (PlayerManager.instance != null && PlayerManager.instance.LocalHero != null)
                return PlayerManager.instance.LocalHero.Id == entity.Id;

            return false;
        }

		protected override void OnDestroy()
		{
			// Clears the shared static so the next HeroContainer read builds a new object instead
			// of pointing at a destroyed one.
			PlayerManager._heroContainer = null;
			base.OnDestroy();
		}

        static bool wasGodModeEverUsed;

        /// <summary>
        /// true, if activation of god mode was detected at least once during the match
        /// </summary>
        public static bool WasGodModeEverUsed
        {
            get
            {
                return wasGodModeEverUsed;
            }
        }

    }
}
