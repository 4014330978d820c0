/*
 * Runs the pre-match room lobby: seating players on west/east slots, picking characters, counting
 * down to the load, simulating bot seating and locking, and starting the match. In multiplayer the
 * game master builds the instance with the slot arrays and hero ID pool and subscribes to Photon
 * join, leave and property events. Other clients send room commands through the static Choose and
 * Send methods, and ProcessRoomCommands turns them into actor properties. Offline, the same
 * methods write LocalPlayer directly and raise onPlayerPropertiesChanged. Assigning LoadTimeStart
 * broadcasts the deadline and starts TryRunGame, which leads to StartLoadGame, then StartGame,
 * SendPlayerAndBotData and the LoadingGame state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets._Client;
using Assets._Debug;
using Assets._Manager;
using Assets._Network;
using Assets._Network.Codes;
using Assets._Network.Photon;
using Assets._OutGame;
using Assets._Others;
using Assets._Skins;
using Assets.game;
using Assets.maps;
using ExitGames.Client.Photon;
using Galmetec.ServerEngine.Client.Model;
using QuickgameData;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RoomLobbyLogic
{
	/// <summary>
	/// Countdown length in seconds. It also caps MilisecondsToStartGame and is the base for the bot
	/// sit and lock times.
	/// </summary>
	private const int WaitingTime = 30;

	/// <summary>
	/// Set when loading begins in StartGame and ReceiveBotPlayerData, and read only by
	/// TimeSinceLoadStarted.
	/// </summary>
	private static DateTime timeLoadStarted;
	/// <summary>
	/// FirstTeam is read as the west team and SecondTeam as the east team. A -1 entry marks a seat
	/// with no user, which IsSlotOccupiedByBot treats as a bot seat.
	/// </summary>
	public static QuickgameData.RoomData RoomData;

	/// <summary>
	/// In multiplayer this is the room name hash folded into 0..9999. Offline it is -1, which makes
	/// GetBotNameForTeamAndSlot return an unseeded random name.
	/// </summary>
	public static int RandomSeedForBotNames = 0 ;

	public static RoomLobbyLogic instance;

	public event Action onPlayerPropertiesChanged;

	/// <summary>
	/// The six bot seats are indexed as ((byte)team - 1) * 3 + slot, so only team bytes 1 and 2
	/// with slots 0..2 fit these arrays.
	/// </summary>
	private int[] sitTimes = new int[6];
	private int[] lockTimes = new int[6];
	private bool[] hasBotSelectedHero = new bool[6]; 

	/// <summary>
	/// Used-in-game heroes shuffled with the room seed, so clients with the same seed see the same
	/// bot character order.
	/// </summary>
	private HeroInitValues[] randomizeCharacters;
	private bool hasReceivedStartTime;
	private bool isGameStarted;
	private List<int> availableHeroID;
	/// <summary>
	/// Refreshed from NetworkManager on property changes, joins and completed leaves. A spectator
	/// starts with an empty collection and offline play starts with only the local player.
	/// </summary>
	private ICollection<PlayerInfo> playersInRoom;

	/// <summary>
	/// The result is clamped to 0..30000 ms. Example: LoadTimeStart 50000 and server time 20000
	/// give 30000, while server time 10000 gives 40000, which is capped to 30000. An unset deadline
	/// (0) or a past deadline gives 0.
	/// </summary>
	public int MilisecondsToStartGame
	{
		get
		{
			int remainingTime = LoadTimeStart - Singleton<NetworkManager>.instance.ServerTimeInMilliSeconds;
			if (remainingTime < 0 || LoadTimeStart == 0)
			{
				return 0;
			}
			if(remainingTime > 1000 * WaitingTime)
			{
				return 1000 * WaitingTime;
			}
			return remainingTime;
		}
	}

	private int _loadTimeStart;
	private bool corutineIsActive;
    /// <summary>
    /// Each array holds the actor ID seated in each slot, with -1 for a free slot. Only the game
    /// master fills them with -1; on other clients they stay zero.
    /// </summary>
    private int[] westTeam = new int[(int)Slots.MaxCount];
    private int[] eastTeam = new int[(int)Slots.MaxCount];

	

	/// <summary>
	/// The setter stores the value and, in multiplayer, sends it to the room as a command.
	/// Assigning the current value again therefore re-broadcasts it.
	/// </summary>
	private int LoadTimeStart
	{
		get 
		{
			return _loadTimeStart;
		}
		set 
		{
			_loadTimeStart = value;
			if (NetworkManager.IsMultiplayer)
			{
				Hashtable data = new Hashtable
					             {
						             { (byte) GameplayRpc.LoadTimeStart, _loadTimeStart  },
					             };

				Singleton<NetworkManager>.instance.SendRoomCommands(data);

				// TryRunGame sets the flag as soon as it runs, and the flag is not cleared here,
				// so only the first assignment starts the polling coroutine.
				if (!corutineIsActive)
				{
					Singleton<NetworkManager>.instance.StartCoroutine(TryRunGame());
				}
			}
		}
	}

	/// <summary>
	/// Checks once per frame and waits while more than one second remains, the room is empty, or
	/// the room is tagged CookOff. After that it starts the load unless the game has already
	/// started.
	/// </summary>
	private IEnumerator TryRunGame()
	{
		corutineIsActive = true;
		while (MilisecondsToStartGame > 1000 || playersInRoom.Count == 0 || Singleton<NetworkManager>.instance.CurrentRoom.tag == RoomTag.CookOff)
		{
			yield return 0;
		}
		Debug.Log("Starting " + MilisecondsToStartGame);
		if (!isGameStarted)
		{
			StartLoadGame();
		}
	}

	public static float TimeSinceLoadStarted
	{
		// Measured with local wall-clock time, not server time.
		get { return (float) new TimeSpan(DateTime.Now.Ticks - timeLoadStarted.Ticks).TotalSeconds; }
	}

	private Hashtable availableHeroesForPlayers = new Hashtable();

 	public bool IsGameStarted
	{
		get { return isGameStarted; }
	}

    /// <summary>
    /// Private; new instances come through Initialize. The constructor registers itself as the
    /// static instance before anything else.
    /// </summary>
    private RoomLobbyLogic()
	{
		instance = this;
		if (NetworkManager.IsMultiplayerGameMaster)
		{
			for (int i = 0; i < (int)Slots.MaxCount; i++)
			{
				westTeam[i] = eastTeam[i] = -1;
			}

			availableHeroID = new List<int>();
			// Indices 1..19 yield 19 hero IDs. AssignHeroID takes from the front and
			// OnPlayerLeftEvent appends freed IDs at the back.
			for (int i = 1; i < 20; i++)
			{
				availableHeroID.Add(EntityIDRange.GetHeroID(i));
			}

			var photonInstance = Singleton<NetworkManager>.instance.photonInstance;
			photonInstance.PlayerLeftEvent += OnPlayerLeftEvent;
			photonInstance.PlayerJoinEvent += OnPlayerJoinEvent;
			photonInstance.PlayerLeftEventAfterLeft += OnPlayerLeftEventAfterLeft;
			photonInstance.currentPhotonRoom.PlayerPropertiesChanged += OnPlayerPropertiesChanged;
			playersInRoom = Singleton<NetworkManager>.instance.GetPlayersInRoom();

		}
		else if (Singleton<NetworkManager>.instance.Spectator)
		{
			playersInRoom = new Collection<PlayerInfo>
			{
			};
		}
		else
		{
			playersInRoom = new Collection<PlayerInfo>
			{
				Singleton<NetworkManager>.instance.LocalPlayer as PlayerInfo
			};
		}
		// In bot test mode the game starts at once through a zero-second coroutine.
		if (HeadlessMasterClient.TestBots)
		{
			Singleton<NetworkManager>.instance.StartCoroutine(StartGameAfterTime(0));
		}

		if (Singleton<NetworkManager>.instance.isMultiplayer)
		{
			// The seed comes from the room name, so clients that compute the same hash get the
			// same bot names, seat timings and character order.
			var roomIdStringHash = Singleton<NetworkManager>.instance.CurrentRoom.idName.GetHashCode();
			RandomSeedForBotNames = Mathf.Abs(roomIdStringHash) %10000;

			System.Random r = new System.Random(roomIdStringHash);
			for (int i = 0; i < 6; ++ i)
			{
				// A sit time falls between 23000 and 27999 ms of remaining countdown. The lock
				// time comes 500..2999 ms later in the countdown; for example, sit 25000 gives a
				// lock between 22001 and 24500.
				sitTimes[i] = r.Next (1000 * WaitingTime - 7000, 1000 * WaitingTime - 2000);
				lockTimes[i] = sitTimes[i] - r.Next (500, 3000);
                hasBotSelectedHero[i] = false;
			}

			try
			{
			    randomizeCharacters = PersistentSingleton<InitDataManager>.instance.GetAviableHeroes().Where(x => x.isUsedInGame).ToArray();
				Utilities.Shuffle(randomizeCharacters, roomIdStringHash);
			} // try 
			catch (Exception ex)
			{
				// On failure the error is logged and randomizeCharacters stays unset.
				Debug.LogError(ex);
			}
		} // is multiplayer 
		else
		{
			// Offline play uses a fixed local hero ID of 10, unseeded bot names and a character
			// shuffle with seed 0.
			Singleton<NetworkManager>.instance.LocalPlayer.HeroID = 10;
			RandomSeedForBotNames = -1;
			randomizeCharacters = PersistentSingleton<InitDataManager>.instance.GetAviableHeroes().Where(x => x.isUsedInGame).ToArray();
			Utilities.Shuffle(randomizeCharacters, 0);
		}
	}

	/// <summary>
	/// In multiplayer this only sends a request, and it skips seats reserved for bots. The master
	/// decides in ProcessRoomCommands. Offline, the choice is applied directly unless the game has
	/// started.
	/// </summary>
	public static void ChooseSlotAndTeam(int slot, Team team)
	{
		if (Singleton<NetworkManager>.instance.isMultiplayer)
		{
		    if (IsSlotOccupiedByBot(team, slot))
		    {
		        return;
		    }

			Hashtable data = new Hashtable
				             {
					             	{ (byte) Ids.SlotNumber, slot},
					             	{ (byte) Ids.Team, team }
				             };
			Singleton<NetworkManager>.instance.SendRoomCommands(data, true);
		}
		else
		{
			if (instance.isGameStarted)
			{
				return;
			}
			Singleton<NetworkManager>.instance.LocalPlayer.Team = team;
			Singleton<NetworkManager>.instance.LocalPlayer.SlotNumber = slot;
			if (instance.onPlayerPropertiesChanged != null)
			{
				instance.onPlayerPropertiesChanged();
			}
		}
	}

	/// <summary>
	/// In AllRandom drafts, choices made before the start are ignored. After the start they are let
	/// through so the randomizer can assign one. Offline, after the start, only a player with no
	/// character yet can be changed.
	/// </summary>
	public static void ChooseCharacter(string id)
	{
		if (instance.DraftType == DraftType.AllRandom && !instance.isGameStarted)
		{
			return;
		}
		if (Singleton<NetworkManager>.instance.isMultiplayer)
		{
			Hashtable data = new Hashtable
				             {
					             	{ (byte) Ids.CharacterName, id }
				             };
			Singleton<NetworkManager>.instance.SendRoomCommands(data, true);
		}
		else
		{
			if (instance.isGameStarted && !string.IsNullOrEmpty(Singleton<NetworkManager>.instance.LocalPlayer.CharacterName))
			{
				return;
			}
			Singleton<NetworkManager>.instance.LocalPlayer.CharacterName = id;
			if (instance.onPlayerPropertiesChanged != null)
			{
				instance.onPlayerPropertiesChanged();
			}
			SetHeroParams(id);
		}
	}

	/// <summary>
	/// Builds LocalPlayer.HeroParams from the out-game hero whose HeroDefId matches. With no match,
	/// the params are left untouched.
	/// </summary>
	public static void SetHeroParams(string id)
	{ 
		var hero = PersistentSingleton<InitDataManager>.instance.OutGameHeroes.FirstOrDefault(hero1 => hero1.HeroDefId == id);
		if (hero!= null)
		{
			var armor = hero.EquippedItems.FirstOrDefault(aItem => aItem.ItemType == EquipmentItemType.Armor);
			var weapon = hero.EquippedItems.FirstOrDefault(wItem => wItem.ItemType == EquipmentItemType.Weapon);
			// Belt, gloves and boots count only if their proficiency tier does not exceed the
			// hero's locked tier. Otherwise a StatItem is built from null.
			var belt = hero.EquippedItems.FirstOrDefault(wItem => wItem.ItemType == EquipmentItemType.Belt  && wItem.ProficiencyTier <= hero.LockedEquipmentProficiencyTier);
			var gloves = hero.EquippedItems.FirstOrDefault(wItem => wItem.ItemType == EquipmentItemType.Gloves && wItem.ProficiencyTier <= hero.LockedEquipmentProficiencyTier);
			var boots = hero.EquippedItems.FirstOrDefault(wItem => wItem.ItemType == EquipmentItemType.Boots && wItem.ProficiencyTier <= hero.LockedEquipmentProficiencyTier);
			var bomb = hero.EquippedItems.FirstOrDefault(wItem => wItem.ItemType == EquipmentItemType.Bomb);
			var potion = hero.EquippedItems.FirstOrDefault(wItem => wItem.ItemType == EquipmentItemType.Potion);
			var p = Singleton<NetworkManager>.instance.LocalPlayer.HeroParams;
			p.armor = armor != null ? armor.HeroParam : string.Empty;
			p.weapon = weapon != null ? weapon.HeroParam : string.Empty;
			p.potion = potion != null ? potion.HeroParam : string.Empty;
			p.bomb = bomb != null ? bomb.HeroParam : string.Empty;
			p.belt = new HeroParams.StatItem(belt);
			p.gloves = new HeroParams.StatItem(gloves);
			p.boots = new HeroParams.StatItem(boots);
			// Copies the first three skill upgrades, three values each, truncated to bytes. A hero
			// with no upgrades gets 2 for every value.
			for (int i = 0; i < 3; ++i)
			{
				if (hero.SkillUpgrades != null)
				{
					p.skillCustomizations[i].first = (byte) hero.SkillUpgrades[i].Values[0];
					p.skillCustomizations[i].second = (byte) hero.SkillUpgrades[i].Values[1];
					p.skillCustomizations[i].third = (byte) hero.SkillUpgrades[i].Values[2];
				}
				else
				{
					p.skillCustomizations[i].first = 2;
					p.skillCustomizations[i].second = 2;
					p.skillCustomizations[i].third = 2;
				}
			}
			// Writing the edited copy back stores the changes whether HeroParams is a reference
			// type or a value type.
			Singleton<NetworkManager>.instance.LocalPlayer.HeroParams = p;
		}
	}

	/// <summary>
	/// Offline, the list is stored under the local player ID, where SetRandomHeroForPlayer reads it
	/// as that player's allowed heroes.
	/// </summary>
	public static void SendAvailableCharacters(string[] ids)
	{
		if (Singleton<NetworkManager>.instance.isMultiplayer)
		{
			Hashtable data = new Hashtable
				             {
					             { (byte) Ids.PlayersHeros, ids }
				             };
			Singleton<NetworkManager>.instance.SendRoomCommands(data, true);
		}
		else
		{
			instance.availableHeroesForPlayers.Add(Singleton<NetworkManager>.instance.LocalPlayer.ID, ids);
		}
	}

	/// <summary>
	/// Only the first value in data is processed, because of the break at the end of the loop. It
	/// is cast to the IPlayer roster that SendPlayerAndBotData packed under key 0.
	/// </summary>
	public static void ReceiveBotPlayerData(Hashtable data)
	{
		List<PlayerInfo> bots = new List<PlayerInfo>();
		IPlayer[] players = null;
		foreach (object dict in data.Values)
		{
			players = (IPlayer[]) dict;
			foreach (var player in players)
			{
				if (player.IsBot)
				{
					bots.Add(player as PlayerInfo);
				}
			}
			// On reconnect, a spectator is put on West. A player takes over the roster entry whose
			// HeroID matches the stored LastHeroID, copying its team and writing the local ID into
			// it.
			if (Singleton<NetworkManager>.instance.reconnecting)
			{

				if (Singleton<NetworkManager>.instance.Spectator)
				{
					Singleton<NetworkManager>.instance.LocalPlayer.Team = Team.West;
				}
				else
				{
					int id = PlayerPrefs.GetInt("LastHeroID");
					foreach (var player in players)
					{
						if (player.HeroID == id)
						{
							Singleton<NetworkManager>.instance.LocalPlayer.HeroID = id;
							Singleton<NetworkManager>.instance.LocalPlayer.Team = player.Team;
							(player as PlayerInfo).ID = Singleton<NetworkManager>.instance.LocalPlayer.ID;
							break;
						}
					}
				}
			}

			// During or after a match, the new roster is compared with the previous one by HeroID:
			// entries that appeared get a hero spawned and entries that vanished have their hero
			// destroyed.
			if (GameStateManager.Current.Type == GameStateType.PlayingGame || GameStateManager.Current.Type == GameStateType.AfterGame)
			{
				foreach (var p in FindAddedPlayers(PlayerManager.instance.PlayersInRoomOnStart, players))
				{
					Debug.Log("Spawning hero for player " + p.Name);
					PlayerManager.instance.SpawnHeroForPlayer(p as PlayerInfo);
				}
				foreach (var p in FindRemovedPlayers(PlayerManager.instance.PlayersInRoomOnStart, players))
				{
					PlayerManager.instance.DestroyPlayer(EntityManager.instance.GetEntity(p.HeroID) as Hero);	
				}
			}
			PlayerManager.instance.PlayersInRoomOnStart = players;

			break;
		}
		BotManager.instance.ReceiveBotData(bots);
		GameManager.instance.SaveDataForReconnect();
		// A lobby client moves on to loading only if the roster contains its own hero ID.
		if (GameStateManager.Current.Type == GameStateType.RoomLobby)
		{
			if (players.Any(p => p.HeroID == Singleton<NetworkManager>.instance.LocalPlayer.HeroID))
			{
				GameStateManager.GoToState(GameStateType.LoadingGame, false);
			}
		}

		timeLoadStarted = DateTime.Now;
	}

	/// <summary>
	/// Run by the game master for each room command. Every key is handled on its own, and slot and
	/// character requests from actors already marked ready are ignored.
	/// </summary>
	public void ProcessRoomCommands(Hashtable data, Assets._Network.Photon.Player actor)
	{
		if (data.Contains((byte) Ids.CharacterName) && !actor.IsReady && !isGameStarted)
		{
			SelectCharacterForHero((string)data[(byte)Ids.CharacterName] , actor.ID);
		}
		if (data.Contains((byte) Ids.SlotNumber) && !actor.IsReady)
		{
			var slot = (int) data[(byte) Ids.SlotNumber];
			var team = (Team) ((byte) data[(byte) Ids.Team]);

		    var room = Singleton<NetworkManager>.instance.CurrentRoom;
            // BattleArena, BossMode and co-op rooms accept only West. This return also skips any
            // other keys in the same command.
            if ((room.mode == GameMode.BattleArena || room.mode == GameMode.BossMode || room.IsCoop) && team != Team.West)
            {
                return;
            }
            if (IsSlotFree(team, slot))
			{
				SelectSlot(team, slot, actor);

				// After a move, a character that a teammate on the new team already holds is
				// cleared.
				if (!string.IsNullOrEmpty(actor.CharacterName))
				{
					var countOfCharacters =
						playersInRoom.Count(p => p.Team == team && p.ID != actor.ID && p.CharacterName == actor.CharacterName);
					if (countOfCharacters > 0)
					{
						Debug.Log("deselected hero " + actor.CharacterName + " for player " + actor.Name + " because somone else selected it");
						SelectCharacterForHero(string.Empty, actor.ID);
					}
				}
			}
		}

		if (data.Contains((byte)Ids.PlayersHeros))
		{
			var characters = (string[]) data[(byte)Ids.PlayersHeros];
			Debug.Log("Received characters for player: " + actor.Name + " " + string.Join(" | ", characters));
            // The entry is removed again in OnPlayerLeftEvent.
            availableHeroesForPlayers.Add(actor.ID, characters);
		}

		if (data.Contains((byte) GameplayRpc.LoadTimeStart) && Singleton<NetworkManager>.instance.CurrentRoom.tag != RoomTag.CookOff)
		{
			hasReceivedStartTime = true;
			// Writing the backing field instead of the property stores the deadline without
			// re-broadcasting it or starting TryRunGame.
			_loadTimeStart = (int) data[(byte) GameplayRpc.LoadTimeStart];
		}

		// Test bots are handed to BotManager. The room is hidden and closed when time runs faster
		// than 1.1x, and the load starts once every player has left.
		if (data.ContainsKey((byte)GameplayRpc.PlayersForTest))
		{
			var botsForTest  = (IPlayer[])data[(byte) GameplayRpc.PlayersForTest];
			BotManager.instance.ReceiveBotData(botsForTest.Cast<PlayerInfo>().ToList());
			HeadlessMasterClient.TestBots = true;

			if (Time.timeScale > 1.1f)
			{
				Singleton<NetworkManager>.instance.photonInstance.currentPhotonRoom.IsOpen = false;
				Singleton<NetworkManager>.instance.photonInstance.currentPhotonRoom.IsVisible = false;
			}
				Singleton<NetworkManager>.instance.StartCoroutine(WaitForPlayeExitToStartGame());
		}
	}

	/// <summary>
	/// An empty ID always goes through and clears the selection. Once the game has started, the
	/// property update also marks the actor ready. Offline, the request is routed back to
	/// ChooseCharacter.
	/// </summary>
	private void SelectCharacterForHero(string characterID, int playerID)
	{
		if (!string.IsNullOrEmpty(characterID) && Singleton<NetworkManager>.instance.isMultiplayer && IsCharacterSelectedByTeamMate(characterID, playerID))
		{
			return;
		}

		if (Singleton<NetworkManager>.instance.isMultiplayer)
		{
			Hashtable playerProperty = new Hashtable {{(byte) Ids.HeroName, characterID}};
			if (isGameStarted)
			{
				playerProperty[(byte)Ids.IsReady] = true;
			}
			Singleton<NetworkManager>.instance.photonInstance.OpSetPropertiesOfActor(playerID, playerProperty);
		}
		else
		{
			ChooseCharacter(characterID);
		}
	}

	/// <summary>
	/// Returns false for an ID not in playersInRoom; otherwise it reports whether another player on
	/// the same team already holds the character.
	/// </summary>
	private bool IsCharacterSelectedByTeamMate(string characterID, int playerID)
	{
		var playersWithCharacter = playersInRoom.Where(p => p.CharacterName == characterID);
		var player = playersInRoom.FirstOrDefault(p => p.ID == playerID);
		if (player == null)
		{
			return false;
		}
		foreach (PlayerInfo p in playersWithCharacter)
		{
			if (p.Team == player.Team && p.ID != player.ID)
			{
				Debug.Log("Sorry " + player.Name + " Hero " + characterID + " already selected by " + p.Name);
				return true;
			}
		}
		return false;
	}
	
	private bool IsCharacterSelectedByTeamMate(Assets._Network.Photon.Player player)
	{
		var playersWithCharacter = playersInRoom.Where(p => p.CharacterName == player.CharacterName);
		foreach (PlayerInfo p in playersWithCharacter)
		{
			if (p.Team == player.Team && p.ID != player.ID)
			{
				Debug.Log("Sorry " + player.Name + " Hero " + player.CharacterName + " already selected by " + p.Name);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Records the seat in the local array only for West or East, but always sends slot and team to
	/// the actor's properties.
	/// </summary>
	private void SetSlotAndTeamForPlayer(int slot, Team team, Assets._Network.Photon.Player player)
	{
		if (team == Team.West)
		{
			westTeam[slot] = player.ID;
		}
		else if (team == Team.East)
		{
			eastTeam[slot] = player.ID;
		}
		Singleton<NetworkManager>.instance.photonInstance.OpSetPropertiesOfActor(player.ID,
                    new Hashtable { { (byte)Ids.SlotNumber, slot }, { (byte)Ids.Team, team } });
	}

	private void SetReadyForPlayer(bool isReady, int playerID)
	{
		Singleton<NetworkManager>.instance.photonInstance.OpSetPropertiesOfActor(playerID,
			new Hashtable { { (byte)Ids.IsReady, isReady } });
	}

	/// <summary>
	/// Clears the received-start flag before unsubscribing, so bot seating checks on the old
	/// instance report false.
	/// </summary>
	public static void DeactiveOld()
	{
		if (instance != null)
		{
			instance.hasReceivedStartTime = false;
			instance.DeactiveOldRoomLogic();
		}
	}

	/// <summary>
	/// Any previous instance is unsubscribed first; the constructor then becomes the new static
	/// instance.
	/// </summary>
	public static void Initialize()
	{
		if (instance != null)
		{
			instance.DeactiveOldRoomLogic();
		}
		new RoomLobbyLogic();
	}

    private void OnPlayerPropertiesChanged()
    {
		playersInRoom = Singleton<NetworkManager>.instance.GetPlayersInRoom();
        if (!isGameStarted)
        {
            // The load starts only when the room is non-empty, every player is ready, the room is
            // not already running a game, and bot testing is off.
            if (playersInRoom.All(player => player.IsReady) && playersInRoom.Count > 0 
					&& !Singleton<NetworkManager>.instance.CurrentRoom.IsGameRunning && !HeadlessMasterClient.TestBots)
            {
                StartLoadGame();
            }
        }
    }

    /// <summary>
    /// Spectators are ignored. A player keeps the requested slot if it is free and otherwise gets a
    /// random one. Each player receives a hero ID from the pool and loses a character that clashes
    /// with a teammate.
    /// </summary>
    private void OnPlayerJoinEvent(object _sender, PlayerLeftJoinEventArgs _e)
	{
		if (_e.player.IsSpectator)
		{
			return;
		}

		if (_e.player.SlotNumber >= 0 && IsSlotFree(_e.player.Team, _e.player.SlotNumber))
		{
			SelectSlot(_e.player.Team, _e.player.SlotNumber, _e.player);
		}
		else
		{
			FindRandomFreeSlot(_e.player);
		}


		AssignHeroID(_e.player);
		if (!string.IsNullOrEmpty(_e.player.CharacterName))
		{
			if (IsCharacterSelectedByTeamMate(_e.player))
			{
				SelectCharacterForHero(string.Empty, _e.player.ID);
			}
		}
		// playersInRoom still holds the list from before this join. For the first player the
		// countdown is set to 30 s from now; for later players the current deadline is re-sent so
		// they receive it.
		if(playersInRoom.Count == 0)
		{
			LoadTimeStart = Singleton<NetworkManager>.instance.ServerTimeInMilliSeconds + WaitingTime * 1000;
		}
		else
		{
			LoadTimeStart = LoadTimeStart;
		}
		playersInRoom = Singleton<NetworkManager>.instance.GetPlayersInRoom();
    }

	private void OnPlayerLeftEvent(object _sender, PlayerLeftJoinEventArgs _e)
	{
		if (_e.player.IsSpectator)
		{
			return;
		}
		availableHeroesForPlayers.Remove(_e.player.ID);
		// Slots and hero IDs are returned to the pool only while still in the lobby; a slot number
		// out of range is ignored.
		if (GameStateManager.Current.Type == GameStateType.RoomLobby)
		{
			var leftSlot = _e.player.SlotNumber;
			if (_e.player.Team == Team.West && leftSlot >= 0 && leftSlot < westTeam.Length)
			{
				westTeam[leftSlot] = -1;
			}
			else if (_e.player.Team == Team.East && leftSlot >= 0 && leftSlot < eastTeam.Length)
			{
				eastTeam[leftSlot] = -1;
			}

			if (_e.player.HeroID != -1)
			{
				availableHeroID.Add(_e.player.HeroID);
			}
		}
	}

	private void OnPlayerLeftEventAfterLeft(object _sender, PlayerLeftJoinEventArgs _e)
    {
		playersInRoom = Singleton<NetworkManager>.instance.GetPlayersInRoom();
    }

    /// <summary>
    /// Returns false for a slot outside the arrays or a team other than West or East.
    /// </summary>
    private bool IsSlotFree(Team team, int slot)
	{
		if (slot < 0 || slot >= westTeam.Length || slot >= eastTeam.Length)
		{
			return false;
		}
		if (team == Team.West)
		{
			return westTeam[slot] == -1;
		}
		if (team == Team.East)
		{
			return eastTeam[slot] == -1;
		}
		return false;
	}

	/// <summary>
	/// Stops at the first seat holding this player, so each player is expected to occupy at most
	/// one seat.
	/// </summary>
	private void SelectSlot(Team team, int slot, Assets._Network.Photon.Player player)
	{
		//If player has already chosen a slot, we make it available again.
		for (var i = 0; i < (int) Slots.MaxCount; i++)
		{
			if (westTeam[i] == player.ID)
			{
				westTeam[i] = -1;
				break;
			}
			if (eastTeam[i] == player.ID)
			{
				eastTeam[i] = -1;
				break;
			}
		}

		SetSlotAndTeamForPlayer(slot, team, player);
	}

	private void FindRandomFreeSlot(Assets._Network.Photon.Player player)
	{
	    var room = Singleton<NetworkManager>.instance.CurrentRoom;
	    // Co-op style modes always start searching in West. Other modes flip a coin and then fall
	    // back to the other team.
	    var teamIfNotCoop = room.mode != GameMode.BattleArena && room.mode != GameMode.BossMode && !room.IsCoop;
		//Look randomly in east or west team
	    var firstTeam = teamIfNotCoop && UnityEngine.Random.value < 0.5 ? Team.East : Team.West;
		if (!TryFindSlotInTeam(firstTeam, player))
		{
			if (!TryFindSlotInTeam(firstTeam == Team.West ? Team.East : Team.West, player))
			{
				DebugManager.LogError("nie znaleziono slotu", this);
			}
		}
	}

	/// <summary>
	/// Only slots 0..2 are checked, in shuffled order, and the first free one is taken.
	/// </summary>
	private bool TryFindSlotInTeam(Team team, Assets._Network.Photon.Player player)
	{
		var randomSlot = new[] { 0, 1, 2 };
	    Utilities.Shuffle(randomSlot);
        int[] teamArray = team == Team.West? westTeam : eastTeam;
        for (var i = 0; i < 3; i++)
        {
            if (teamArray[randomSlot[i]] != -1)
            {
                continue;
            }
            SetSlotAndTeamForPlayer(randomSlot[i], team, player);
            return true;
        }
		return false;
	}

    private void AssignHeroID(Assets._Network.Photon.Player player)
	{
		// Takes the front of the pool, so the first joiner gets the ID made from index 1.
		int heroID = availableHeroID[0];
        availableHeroID.RemoveAt(0);
		Singleton<NetworkManager>.instance.photonInstance.OpSetPropertiesOfActor(player.ID, new Hashtable { { (byte)Ids.HeroID, heroID } });
	}

	private IEnumerator StartGameAfterTime(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		StartGame();
	}

	/// <summary>
	/// Marks the game started and saves out-game data before StartGame runs. A second call is
	/// logged and ignored.
	/// </summary>
	public void StartLoadGame()
	{
		if (!NetworkManager.IsGameMaster)
		{
			Debug.LogError("Only GameMaster should call this");
		}
		if (isGameStarted)
		{
			Debug.LogError("Game has already started");
			return;
		}
		var randomized = SetRandomHeroes();
		isGameStarted = true;
		PersistentSingleton<ServiceManager>.instance.SaveOutGameDataToLocalFile();

            StartGame();
	}

	/// <summary>
	/// In multiplayer the room is marked InGame and the bot level follows the room tag. Bot
	/// preinitialization sizes by map type: 6 for 3x3, 10 for 5x5 and 3 for 3xEnv, with AI off for
	/// BattleArena maps and 3xEnv.
	/// </summary>
	private void StartGame()
	{
		isGameStarted = true;
		if (Singleton<NetworkManager>.instance.isMultiplayer)
		{
			GUIManager.instance.SelectedMapType = Singleton<NetworkManager>.instance.CurrentRoom.maptype;
			Singleton<NetworkManager>.instance.SetRoomProperty(QuickgameData.RoomState.InGame, "RoomState");
			BotManager.instance.SetBotsLevelFromRoomTag(Singleton<NetworkManager>.instance.CurrentRoom.tag);
		}

		bool randomized = SetRandomHeroes();
		Map map = MapManager.instance.GetMap(MapName);
		bool isAI = map.gameMode != GameMode.BattleArena;
		if (MapType == MapType.Map3x3)
		{
			BotManager.instance.Preinitialize(6, isAI, BotsEnabled);
		}
		else if (MapType == MapType.Map5x5)
		{
			BotManager.instance.Preinitialize(10, isAI, BotsEnabled);
		}
		else if (MapType == MapType.Map3xEnv)
		{
			BotManager.instance.Preinitialize(3, false, BotsEnabled);
		}
		// The roster must be sent before the state change so that PlayersInRoomOnStart is filled
		// for loading.
		SendPlayerAndBotData();	
		GameStateManager.GoToState(GameStateType.LoadingGame, false);
		timeLoadStarted = DateTime.Now;
	}

	/// <summary>
	/// Gives each player, then each bot, its own consecutive team starting at DM1.
	/// </summary>
	private void InitDeathMatchMode()
	{
		var nextTeamIndex = (int)Team.DM1;
		var players = Singleton<NetworkManager>.instance.GetPlayersInRoom();
		foreach (PlayerInfo player in players)
		{
		    player.Team = (Team)nextTeamIndex;
		    nextTeamIndex++;
		}
        var bots = BotManager.instance.GetBotsInRoom();
		foreach (PlayerInfo bot in bots)
		{
		    bot.Team = (Team)nextTeamIndex;
		    nextTeamIndex++;
		}
	}
    /// <summary>
    /// Returns the first team from DM1 up to index 12 that nobody in the starting roster uses, or
    /// West when all are taken.
    /// </summary>
    private Team GetFreeTeamDeathMatchMode()
    {
        bool[] teamOccupations = new bool[TeamExtensions.TeamCount];
        foreach (IPlayer player in PlayerManager.instance.PlayersInRoomOnStart)
        {
            teamOccupations[(int)player.Team] = true;
        }
        for (int i = (int)Team.DM1; i <= 12; ++i)
        {
            if (!teamOccupations[i])
            {
                return (Team)i;
            }
        }
        Debug.Log("cant' find free team");
        return Team.West;
    }

	public void SendPlayerAndBotData()
	{
		// Each bot is logged in before the roster is built, and the roster lists bots ahead of
		// players.
		foreach (var bi in BotManager.instance.GetBotsInRoom())
		{
			PersistentSingleton<ServiceManager>.instance.LoginBot(bi);
		}
		var players = playersInRoom.Cast<IPlayer>().ToList();
		var full = new List<IPlayer>();

		full.AddRange(BotManager.instance.GetBotsInRoom().Cast<IPlayer>());
		full.AddRange(players);
		PlayerManager.instance.PlayersInRoomOnStart = full;
		// The others take the roster from ReceiveBotPlayerData; the match host records the replay.
		Singleton<NetworkManager>.instance.SendPlayerAndBotData(new Hashtable { { (byte)0, full.ToArray() } });
		if (NetworkManager.IsMultiplayerGameMaster)
			Singleton<NetworkManager>.instance.InitReplaySerializer(full.ToArray());
	}

	/// <summary>
	/// Clears an armor or weapon param that matches no inventory item of the player's own
	/// character.
	/// </summary>
	private void VerifySkinsAndWeapons(IEnumerable<PlayerInfo> players)
	{
		foreach (var player in players)
		{
			var armorIsNotEmpty = !string.IsNullOrEmpty(player.HeroParams.armor);
			var weaponIsNotEmpty = !string.IsNullOrEmpty(player.HeroParams.weapon);
			if (armorIsNotEmpty || weaponIsNotEmpty)
			{
				var inventory = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.Where(i => i.HeroDefId == player.CharacterName);
				if (armorIsNotEmpty)
				{
					if (inventory.FirstOrDefault(i => i.ItemType == EquipmentItemType.Armor && i.HeroParam == player.HeroParams.armor) == null)
					{
						player.HeroParams.armor = string.Empty;
						Debug.LogWarning("fixed weapon because it was from other character");
					}
				}
				if (weaponIsNotEmpty)
				{
					if (inventory.FirstOrDefault(i => i.ItemType == EquipmentItemType.Weapon && i.HeroParam == player.HeroParams.weapon) == null)
					{
						player.HeroParams.weapon = string.Empty;
						Debug.LogWarning("fixed weapon because it was from other character");
					}
				}
			}
		}
	}

	/// <summary>
	/// Multiplayer reads the room setting; offline play reads the debug option. The DraftType,
	/// MapType, MapName and gameMode properties below switch between room and local data the same
	/// way.
	/// </summary>
	private bool BotsEnabled
	{
		get
		{
			if (Singleton<NetworkManager>.instance.isMultiplayer)
			{
				return Singleton<NetworkManager>.instance.CurrentRoom.addBots;
			}
			return DebugManager.options[DebugOption.bots];
		}
	}

	private DraftType DraftType
	{
		get
		{
			return Singleton<NetworkManager>.instance.isMultiplayer ? Singleton<NetworkManager>.instance.CurrentRoom.draft : GUIManager.instance.SelectedDraftType;
		}
	}

	private MapType MapType
	{
		get
		{
			return Singleton<NetworkManager>.instance.isMultiplayer ? Singleton<NetworkManager>.instance.CurrentRoom.maptype : GUIManager.instance.SelectedMapType;
		}
	}
	private string MapName
	{
		get
		{
			return Singleton<NetworkManager>.instance.isMultiplayer ? Singleton<NetworkManager>.instance.CurrentRoom.mapName : GUIManager.instance.SelectedMap;
		}
	}

	private GameMode gameMode
	{
		get
		{
			return Singleton<NetworkManager>.instance.isMultiplayer ? Singleton<NetworkManager>.instance.CurrentRoom.mode : MapManager.instance.GetMap(MapName).gameMode;
		}
	}

	/// <summary>
	/// Builds separate west and east pools of used-in-game hero names and removes every name
	/// already picked on that team. For example, West [A,B,C] with B picked leaves [A,C]. Both
	/// pools are then shuffled and each player without a character draws from their team's pool.
	/// Returns true if anyone was assigned.
	/// </summary>
	private bool SetRandomHeroes()
	{
		var randomized = false;
		var heroesOrdered = PersistentSingleton<InitDataManager>.instance.Heroes.Where(e => e.isUsedInGame).Select(p => p.entityName).ToList();
		heroesOrdered.AddRange(heroesOrdered);
		var westHeroes = PersistentSingleton<InitDataManager>.instance.Heroes.Where(e => e.isUsedInGame).Select(p => p.entityName).ToList();
		var eastHeroes = PersistentSingleton<InitDataManager>.instance.Heroes.Where(e => e.isUsedInGame).Select(p => p.entityName).ToList();
		foreach (PlayerInfo player in playersInRoom)
		{
			if (!string.IsNullOrEmpty(player.CharacterName))
			{
				heroesOrdered = player.Team == Team.West ? westHeroes : eastHeroes;
				var s = player.CharacterName;
				var index = heroesOrdered.IndexOf(s);
				if (index >= 0)
				{
					heroesOrdered.RemoveAt(index);
				}
			 else
				{
					Debug.LogError("cant find hero");
				}
			}
		}
		Utilities.Shuffle(westHeroes);
		Utilities.Shuffle(eastHeroes);
		foreach (PlayerInfo player in playersInRoom)
		{
			heroesOrdered = player.Team == Team.West ? westHeroes : eastHeroes;
			randomized |= SetRandomHeroForPlayer(player, heroesOrdered);
		}
		return randomized;
	}

	/// <summary>
	/// Unlike SetRandomHeroes, this uses one pool for both teams, removing every character already
	/// picked in the room.
	/// </summary>
	private void SetRandomHeroForPlayer(PlayerInfo player)
	{
		var heroesOrdered = PersistentSingleton<InitDataManager>.instance.Heroes.Where(e => e.isUsedInGame).Select(p => p.entityName).ToList();
		foreach (PlayerInfo p in playersInRoom)
		{
			if (!string.IsNullOrEmpty(p.CharacterName))
			{
				var s = p.CharacterName;
				var index = heroesOrdered.IndexOf(s);
				if (index >= 0)
				{
					heroesOrdered.RemoveAt(index);
				}
			 else
				{
					Debug.LogError("cant find hero");
				}
			}

		}
		SetRandomHeroForPlayer(player, heroesOrdered);
	}

	private bool SetRandomHeroForPlayer(PlayerInfo playerInfo, List<string> heroList)
	{
		// Players who already have a character are left alone and the method returns false.
		if (string.IsNullOrEmpty(playerInfo.CharacterName))
		{
		    // The Hashtable indexer yields null for a player who never sent a list, and then every
		    // used-in-game hero is allowed.
		    string[] aviableHeroesForPlayer = availableHeroesForPlayers[playerInfo.ID] as string[];
            if (aviableHeroesForPlayer == null)
            {
                aviableHeroesForPlayer = PersistentSingleton<InitDataManager>.instance.Heroes.Where(e => e.isUsedInGame).Select(h => h.entityName).ToArray();
            }

            var characterID = string.Empty;
		    var avaliableHeroesForTeam = new List<string>();
		    foreach (var hero in heroList)
		    {
		        if (aviableHeroesForPlayer.Contains(hero))
		        {
                    avaliableHeroesForTeam.Add(hero);
		        }
		    }
		    // When the player's allowed heroes and the team pool share nothing, the team pool
		    // itself is used, and it gets shuffled in place.
		    if (avaliableHeroesForTeam.Count == 0)
		    {
		        Debug.Log("Too few heroes are UsedInGame");
                avaliableHeroesForTeam = heroList;
		    }

            Utilities.Shuffle(avaliableHeroesForTeam);
		    // Takes the first candidate no bot on the team holds; if every candidate is taken by
		    // bots, the last one examined is kept.
		    for (int i = 0; i < avaliableHeroesForTeam.Count; ++i)
		    {
		        characterID = avaliableHeroesForTeam[i];
		        if (!HasBotInTeamSelecetedThisHero(playerInfo.Team, characterID))
		        {
		            break;
		        }
		    }
            Debug.Log("Randomized " + characterID + " for " + playerInfo.Name);
			SelectCharacterForHero(characterID, playerInfo.ID);
			heroList.RemoveAt(heroList.IndexOf(characterID));

			return true;
		}
		return false;
	}

	/// <summary>
	/// Players on the local player's team take the first hero matching the first list; other
	/// players use the second list. The match is removed from heroList, and an empty string means
	/// no match.
	/// </summary>
	public static string FindAndRemoveTutorialHeroForPlayer(PlayerInfo playerInfo, List<string> heroList)
	{
		var result = string.Empty;
		if (playerInfo.Team == Singleton<NetworkManager>.instance.LocalPlayer.Team)
		{
			result = RemoveFirstFoundString(new List<string> { "Iorveth", "lippa" }, heroList);
		}
		else 
		{
			result = RemoveFirstFoundString(new List<string> {"Zoltan", "Eithne", "Operator"}, heroList);
		}
		return result;
	}

	/// <summary>
	/// Matches by substring, removes the first list entry that contains str and returns it, or an
	/// empty string.
	/// </summary>
	private static string RemoveStringFromList(List<string> list, string str)
	{
		for (var i = 0; i < list.Count; ++i)
		{
			if (list[i].Contains(str))
			{
				var r = list[i];
				list.RemoveAt(i);
				return r;
			}
		}
		return string.Empty;
	}

	private static string RemoveFirstFoundString(List<string> stringsToRemove, List<string> list)
	{
		foreach (var r in stringsToRemove)
		{
			var removed = RemoveStringFromList(list, r);
			if (!string.IsNullOrEmpty(removed))
			{
				return removed;
			}
		}
		return string.Empty;
	}

	private void DeactiveOldRoomLogic()
	{
		// The static instance is cleared even when there is no network object to unsubscribe from.
		instance = null;
		if (Singleton<NetworkManager>.instance == null)
		{
			return;
		}

		var ins = Singleton<NetworkManager>.instance.photonInstance;

		if (ins == null) 
		{
			return;
		}
		ins.PlayerLeftEvent -= OnPlayerLeftEvent;
		ins.PlayerJoinEvent -= OnPlayerJoinEvent;
		ins.PlayerLeftEventAfterLeft -= OnPlayerLeftEventAfterLeft;
		if (ins.currentPhotonRoom == null) return;
		ins.currentPhotonRoom.PlayerPropertiesChanged -= OnPlayerPropertiesChanged;
	}

	/// <summary>
	/// Returns players in current whose HeroID appears nowhere in old. Swapping the arguments gives
	/// the removed players.
	/// </summary>
	private static IEnumerable<IPlayer> FindAddedPlayers(IEnumerable<IPlayer> old, IEnumerable<IPlayer> current)
	{
		return current.Where(p => old.All(k => k.HeroID != p.HeroID));
	}

	private static IEnumerable<IPlayer> FindRemovedPlayers(IEnumerable<IPlayer> old, IEnumerable<IPlayer> current)
	{
		return FindAddedPlayers(current, old);	
	}

	private static IEnumerator LeaveRoom()
	{
		// Waits one second before quitting the game.
		yield return new WaitForSeconds(1.0f);
		Singleton<GameManager>.instance.QuitGame();
	}

	private static IEnumerator WaitForPlayeExitToStartGame()
	{
		// Checks once per frame until the room has no players left, then starts the load.
		while (Singleton<NetworkManager>.instance.GetPlayersInRoom().Count > 0)
		{
			yield return 0;
		}
		instance.StartLoadGame();
	}	
	/// <summary>
	/// The game master receives this under PlayersForTest in ProcessRoomCommands.
	/// </summary>
	public static void SendBotsForTest(List<PlayerInfo> botsToTest)
	{
		Hashtable data = new Hashtable { { (byte)GameplayRpc.PlayersForTest, botsToTest.Cast<IPlayer>().ToArray() } };
		Singleton<NetworkManager>.instance.SendRoomCommands(data);
	}

	public static int GetDefaultSlot(bool online)
	{
        // The stored SetSlot value packs team and slot: value % 3 is the slot and values above 2
        // mean East. For example, 4 gives slot 1 on East.
        if (PlayerPrefs.HasKey("SetSlot"))
        {
            int teamAndSlot = PlayerPrefs.GetInt("SetSlot");
            return teamAndSlot % 3;
        }
		// Online, the default is the user's index in either RoomData team, or -1 if absent.
		// Offline, it is a random slot from 0..2.
		if (online)
		{
			if (RoomData != null)
			{

				for (var i = 0; i < RoomData.FirstTeam.Length; ++i)
				{
					if (RoomData.FirstTeam[i] == ServiceManager.User.UserId)
					{
						return i;
					}
				}
				for (var i = 0; i < RoomData.SecondTeam.Length; ++i)
				{
					if (RoomData.SecondTeam[i] == ServiceManager.User.UserId)
					{
						return i;
					}
				}
			}
			return -1;
		}
		var _slots = new[] { 0, 1, 2 };
		Utilities.Shuffle(_slots);
		return _slots[1];
	}

	public static Team GetDefaultTeam(bool online)
	{
        if (PlayerPrefs.HasKey("SetSlot"))
        {
            int teamAndSlot = PlayerPrefs.GetInt("SetSlot");
            return teamAndSlot > 2 ? Team.East : Team.West;
        }
		// Online, the default is the team whose RoomData array lists the user, or Team.None.
		// Offline, it is a coin flip.
		if (online)
		{
			if (RoomData != null)
			{
				for (var i = 0; i < RoomData.FirstTeam.Length; ++i)
				{
					if (RoomData.FirstTeam[i] == ServiceManager.User.UserId)
					{
						return Team.West;
					}
				}
				for (var i = 0; i < RoomData.SecondTeam.Length; ++i)
				{
					if (RoomData.SecondTeam[i] == ServiceManager.User.UserId)
					{
						return Team.East;
					}
				}
			}
			return Team.None;
		}
		return UnityEngine.Random.value < 0.5 ? Team.East : Team.West;
	}

	public static float GetDefaultLevel(bool online)
	{
		// Picks the skill rating matching the room tag, or 1200 by default, and maps it to 0..0.5.
		// For example, a rating of half MaxSkillRating gives 0.25. Without a profile or RoomData
		// the result is 0.5.
		if (ServiceManager.OutGameUserProfile != null && RoomData != null)
		{
			float level;
			switch ((RoomTag)RoomData.Tag)
			{
				case RoomTag.RankedTDM:
					level = ServiceManager.OutGameUserProfile.SkillRating_RankedSolo;
					break;
				case RoomTag.NonRankedTDM:
					level = ServiceManager.OutGameUserProfile.SkillRating_NonRankedSolo;
					break;
				case RoomTag.RankedCTF:
					level = ServiceManager.OutGameUserProfile.SkillRating_RankedTeam;
					break;
				case RoomTag.MOBA:
					level = ServiceManager.OutGameUserProfile.SkillRating_NonRankedTeam;
					break;
				default:
					level = 1200;
					break;
			}
			return 0.5f * Mathf.Clamp01(level / NetworkManager.MaxSkillRating);
		}
		return 0.5f;
	}

	/// <summary>
	/// With RoomData present and no CookOff tag, a seat counts as a bot seat unless the team's
	/// array has a non -1 entry there. Seats beyond the array and teams other than West or East
	/// also count as bot seats.
	/// </summary>
	public static bool IsSlotOccupiedByBot(Team team, int slot)
	{
		if (RoomData != null)
		{
		    if (Singleton<NetworkManager>.instance.CurrentRoom.tag == RoomTag.CookOff)
		    {
		        return false;
		    }
			if (team == Team.West && RoomData.FirstTeam.Length > slot && RoomData.FirstTeam[slot] != -1)
			{
				return false;
			}
			if (team == Team.East && RoomData.SecondTeam.Length > slot && RoomData.SecondTeam[slot] != -1)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	public static string GetBotNameForTeamAndSlot(Team team, int slot)
	{
	    if (RandomSeedForBotNames < 0)
	    {
            return Names.botNames.RandomName;
	    }
        // Adding team * MaxCount + slot to the room seed gives each seat its own name seed.
        return Names.playerNames.GetRandomName(RandomSeedForBotNames + (byte)team * (int)Slots.MaxCount + slot);
	}

	public static HeroInitValues GetCharacterBotForTeamAndSlot(Team team, int slot)
	{
		// Wraps with modulo, so fewer shuffled heroes than seats reuse entries.
		return instance.randomizeCharacters[(((byte)team - 1) * 3 + slot) % instance.randomizeCharacters.Length];
	}

	/// <summary>
	/// If the character sits at another index of the team's three, it is swapped into this slot's
	/// index. Errors such as an unset array are logged.
	/// </summary>
	public static void UpdateCharactersForTeam(Team team, int slot, string character)
	{
		try {
			if (slot != 0 && instance.randomizeCharacters[((byte) team - 1) * 3].entityName == character)
				Utilities.Swap(instance.randomizeCharacters, ((byte) team - 1) * 3, ((byte) team - 1) * 3 + slot);
			if (slot != 1 && instance.randomizeCharacters[((byte) team - 1) * 3 + 1].entityName == character)
				Utilities.Swap(instance.randomizeCharacters, ((byte) team - 1) * 3 + 1, ((byte) team - 1) * 3 + slot);
			if (slot != 2 && instance.randomizeCharacters[((byte) team - 1) * 3 + 2].entityName == character)
				Utilities.Swap(instance.randomizeCharacters, ((byte) team - 1) * 3 + 2, ((byte) team - 1) * 3 + slot);
		} // try 
		catch (Exception ex) {
			Debug.LogError (ex);
		}
	}

	/// <summary>
	/// False until a start time arrives from the room. Afterwards a bot sits once the remaining
	/// countdown drops below its sit time.
	/// </summary>
	public static bool HasBotSit(Team team, int slot)
	{
		if (!instance.hasReceivedStartTime)
		{
			return false;
		}
		return instance.sitTimes[((byte)team - 1) * 3 + slot] > instance.MilisecondsToStartGame;
	}

	/// <summary>
	/// True when bots are off or the room is CookOff. Otherwise it is false while any bot seat's
	/// remaining time has not yet fallen below its lock time.
	/// </summary>
	public static bool AllBotsAreReady()
	{
        if (!instance.BotsEnabled || Singleton<NetworkManager>.instance.CurrentRoom.tag == RoomTag.CookOff)
        {
            return true;
        }
        foreach (var team in new[] { Team.East, Team.West })
        {
            for (var i = 0; i < 3; i++)
            {
                if (IsSlotOccupiedByBot(team, i) && instance.lockTimes[((byte)team - 1) * 3 + i] <= instance.MilisecondsToStartGame)
                {
                    return false;
                }
            }
        }
		return true;
	}

	public static bool HasBoLocked(Team team, int slot)
	{
		return instance.lockTimes[((byte)team - 1) * 3 + slot] > instance.MilisecondsToStartGame;
	}

	/// <summary>
	/// The flag is set by SetFailedSelectedHeroForBot and reset only by the constructor.
	/// </summary>
	public static bool HasFailedSelectedHero(Team team, int slot)
	{
		return instance.hasBotSelectedHero[((byte)team - 1) * 3 + slot];
	}

	public static void SetFailedSelectedHeroForBot(Team team, int slot)
	{
		instance.hasBotSelectedHero[((byte)team - 1) * 3 + slot] = true;
	}

	/// <summary>
	/// Compares against the character each bot seat on the team would get from
	/// GetCharacterBotForTeamAndSlot.
	/// </summary>
	public static bool HasBotInTeamSelecetedThisHero(Team team, string hero)
	{
		for (int i = 0; i < 3; ++i)
		{
			if (IsSlotOccupiedByBot(team, i) && hero == GetCharacterBotForTeamAndSlot(team, i).entityName)
			{
				return true;
			}
		}
		return false;
	}
}
