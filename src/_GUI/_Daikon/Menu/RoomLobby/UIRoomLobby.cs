/*
 * Runs a pre-match room lobby screen for choosing team slots and champions. Show builds one West
 * and one East slot list, sized by the selected map type, and a cyclic carousel of champion cards
 * ending in a random card, then subscribes to room player-property changes. Each change goes
 * through PlayerPropertiesChanged into RefreshPlayers, which clears every slot and refills it from
 * the room's players, or from the local player alone offline. It also flags the champion cards
 * picked on the local team and lays bot picks over slots 0 to 2. Slot and champion choices are
 * sent to RoomLobbyLogic rather than written into the lists, so they appear on the next refresh.
 * Disable undoes the subscription, the readiness and any running coroutines.
 */
#define DEBUG_CONSOLE

namespace _GUI._Daikon.Menu.RoomLobby
{
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._Client;
using Assets._Debug;
using Assets._Manager;
using Assets._Network;
using Assets.maps;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

public class UIRoomLobby : _GUI._Daikon.Core.UIMenu {

	//region PLAYERS LIST

	#region playersList

	public static UIRoomLobby instance;

	public dfScrollPanel playerList1;
	public dfScrollPanel playerList2;

	/// <summary>
	/// Show sets this to 3 or 5 from the selected map type, and any other map type keeps the
	/// previous value. It is the number of slot items built per team.
	/// </summary>
	public int playerNumTeam = 5;

	/// <summary>
	/// West slot items, with the list index equal to the slot number given to Init;
	/// playerListItems2 holds East in the same way.
	/// </summary>
	private List<PlayerLobbyListItemDaikon> playerListItems1 = new List<PlayerLobbyListItemDaikon>();
	private List<PlayerLobbyListItemDaikon> playerListItems2 = new List<PlayerLobbyListItemDaikon>();

	/// <summary>
	/// Slot item that holds the local player, set by SelectSlotItem. It stays null until the local
	/// player shows up in a slot, and pad navigation and the ready button read it.
	/// </summary>
	private PlayerLobbyListItemDaikon currentPlayerListItem = null;

	public dfButton readyButton;
	public dfButton startButton;

	#endregion playersList

	//region HEROES LIST

	#region heroesList

	public dfCyclicScrollPanel championsScrollList;
	public GameObject championItemListPrefab;
	public GameObject playerListItemWestPrefab;
	public GameObject playerListItemEastPrefab;


	public bool IsReady { get {return this.isReady;}}

	public bool IsCharacterSelected {
		get {
			// An empty character name means no hero or the random pick, which is what the random
			// card sends.
			return !string.IsNullOrEmpty(NetworkManager.instance.LocalPlayer.CharacterName);
		}
	}

	public dfCyclicScrollPanel ChampionCardsScrollList {
		get { return championsScrollList; }
	}

	public List<UIRoomLobbyChampionCard> ChampionCards {
		get {
			return ChampionCardsList;
		}
	}

	/// <summary>
	/// Deferred LINQ query built in UpdateAvailableHeroes, so each Contains call runs the filter
	/// again over the captured owned and rotation sequences.
	/// </summary>
	IEnumerable<string> UserAvailableHeroes = new List<string>();

	private List<UIRoomLobbyChampionCard> ChampionCardsList = new List<UIRoomLobbyChampionCard>();

	public Texture2D randomChampionPortrait;

	#endregion heroesList

	public dfLabel MapName;
	public dfLabel MapMode;

	public dfLabel timer;

	bool isReady;
	bool disabledRefresh;

	DraftType DraftType
	{
		get
		{
			// Multiplayer takes the draft from the current room; offline takes the draft chosen in
			// the GUI manager.
			return NetworkManager.instance.isMultiplayer ? NetworkManager.instance.CurrentRoom.draft : PersistentSingleton<GUIManager>.instance.SelectedDraftType;
		}
	}

	UIRoomLobbyChampionCard selectedChampionCard;

	HeroInitValues[] AllAvailableHeroes;
	string [] ownedByPlayer;

	/// <summary>
	/// When true, UpdateAvailableHeroes treats every in-game hero as owned.
	/// </summary>
	public static bool UnlockCharacters {get;set;}


	protected override void Awake()
	{
		base.Awake();

		instance = this;
		// Starting disabled keeps Update from running until Show enables the component.
		this.enabled = false;
	}

	protected override void Start()
	{
		base.Start();
		playerList1.DisableScrolling();
		playerList2.DisableScrolling();

		DebugConsole.RegisterCommand("setskin", SetSkinName);
	}

	private static object SetSkinName(string[] args)
	{
		// With more than one argument, args[1] becomes the local player's armor; the reply always
		// reports the armor value after the call.
		if(args.Length > 1)
		{
			NetworkManager.instance.LocalPlayer.HeroParams.armor = args[1];
		}

		return "skin set to: " +NetworkManager.instance.LocalPlayer.HeroParams.armor;
	}

	public override void Show()
	{
		// Order matters here. Hero data must be loaded by UpdateAvailableHeroes before
		// InitAvilableChampions reads it, and the slot lists must exist before
		// PlayerPropertiesChanged fills them.
		this.enabled = true;

		this.championsScrollList.gameObject.SetActive(true);
		this.championsScrollList.Hide();

		this.mouseDownPosition = null;

		this.playerList1.Clear();
		this.playerList2.Clear();
		this.playerListItems1.Clear();
		this.playerListItems2.Clear();
		this.currentPlayerListItem = null;

		this.isReady = false;

		this.ChampionCardsList.Clear();
		this.selectedChampionCard = null;
		this.ChampionCardsList.Clear();
		this.championsScrollList.Clear();

		UpdateAvailableHeroes();

		// Only the 3x3 and 5x5 map types change the team size.
		if (PersistentSingleton<GUIManager>.instance.SelectedMapType == MapType.Map3x3)
		    playerNumTeam = 3;
		else if (PersistentSingleton<GUIManager>.instance.SelectedMapType == MapType.Map5x5)
		    playerNumTeam = 5;

		// Offline the room is null, and each slot's Clear receives that null.
		Room lobby = NetworkManager.instance.lobby.IsInRoom ? NetworkManager.instance.CurrentRoom : null;

		// The loop index becomes the item's slot number, which SelectSlot later sends as
		// PlayerSlot.
		for(int i = 0; i < playerNumTeam; i++)
		{
			dfButton playerListItem = (dfButton)this.playerList1.AddPrefab(this.playerListItemWestPrefab);
			playerListItem.Click += this.OnPlayerItemClick;
			PlayerLobbyListItemDaikon playerCard = playerListItem.GetComponentInChildren<PlayerLobbyListItemDaikon>();
			this.playerListItems1.Add(playerCard);
			playerCard.Init(Team.West, i);

			playerListItem.PerformLayout();

			playerCard.Clear(lobby);
		}

		for(int i = 0; i < playerNumTeam; i++)
		{
			dfButton playerListItem = (dfButton)this.playerList2.AddPrefab(this.playerListItemEastPrefab);
			playerListItem.Click += this.OnPlayerItemClick;
			PlayerLobbyListItemDaikon playerCard = playerListItem.GetComponentInChildren<PlayerLobbyListItemDaikon>();
			this.playerListItems2.Add(playerCard);
			playerCard.Init(Team.East, i);

			playerListItem.PerformLayout();
			playerCard.Clear(lobby);
		}

		// The game master gets an enabled Start button. Everyone else gets a disabled Ready
		// button, which SelectSlotItem enables once the local player sits in a slot.
		if (PlayerManager.instance.IsGameMaster)
		{
			this.readyButton.IsVisible = false;
			this.startButton.IsVisible = true;
			this.startButton.Enable();
		}
		else
		{
			this.startButton.IsVisible = false;
			this.readyButton.IsVisible = true;
			this.readyButton.Disable();
		}

		InitAvilableChampions();
		InitMutagenPageList();

		if(NetworkManager.instance.lobby.IsInRoom)
		{
			NetworkManager.instance.photonInstance.currentPhotonRoom.PlayerPropertiesChanged += PlayerPropertiesChanged;
			// Under an AllRandom draft the carousel is made non-interactive, so no champion can be
			// picked.
			this.SetHeroSelectionControl(NetworkManager.instance.CurrentRoom.draft != DraftType.AllRandom);
		}
		else if(!NetworkManager.instance.isMultiplayer)
		{
			// Offline with no room, the local player is placed at the default slot and team, with
			// no character and the current avatar.
			NetworkManager.instance.LocalPlayer.SlotNumber = RoomLobbyLogic.GetDefaultSlot(false);
			NetworkManager.instance.LocalPlayer.Team = RoomLobbyLogic.GetDefaultTeam(false);
			NetworkManager.instance.LocalPlayer.CharacterName = string.Empty;
			NetworkManager.instance.LocalPlayer.Avatar = AvatarManager.instance.CurrentAvatar.AvatarId;
		}

		// Refreshes once by hand, so the slots show the current state even before any
		// property-change event arrives.
		PlayerPropertiesChanged();
		DisplayMapInfo();
		base.Show();
		championsScrollList.Invalidate();
	}

	private void DisplayMapInfo()
	{
		string currentMap = CurrentMapName;
		Map map = MapManager.instance.GetMap(currentMap);

		// Both the map's localization key and the name of its game-mode enum value are used as
		// lookup keys for LanguageManager.
		string nameKey  = map.localizationKey;
		string localizedMapName = LanguageManager.GetLocalizedString(nameKey);

		string mapMode = map.gameMode.ToString();
		string localizedMapMode = LanguageManager.GetLocalizedString(mapMode);

		this.MapName.Text = localizedMapName;
		this.MapMode.Text = localizedMapMode;
	}

	private static string CurrentMapName
	{
		get
		{
			string mapName;

			// The GUI selection is used only offline and only when a map is selected; otherwise
			// the name comes from CurrentRoom, so that case needs a current room.
			if(!NetworkManager.instance.isMultiplayer && !string.IsNullOrEmpty(PersistentSingleton<GUIManager>.instance.SelectedMap))
			{
				mapName = PersistentSingleton<GUIManager>.instance.SelectedMap;
			}
			else
			{
				mapName = NetworkManager.instance.CurrentRoom.mapName;
			}
			return mapName;
		}
	}

	public override void Hide()
	{
		// Hide clears the slots and the carousel but keeps the PlayerPropertiesChanged
		// subscription; Disable removes it.
		ResetSlots();
		PersistentSingleton<GUIManager>.instance.ClearLobbyPackages();

		this.championsScrollList.Clear();
		this.championsScrollList.Hide();
		this.championsScrollList.gameObject.SetActive(false);

		NetworkManager.instance.LocalPlayer.IsTeam = false;

		base.Hide();
	}

	public void UpdateAvailableHeroes()
	{
		// A hero qualifies if it is used in game and is either in the current rotation or unlocked
		// in the profile, and a missing profile or rotation counts as an empty list. Example: with
		// in-game heroes A, B and C, owned {A} and rotation {C}, the result is A and C. The result
		// is sent to RoomLobbyLogic.
		AllAvailableHeroes = PersistentSingleton<InitDataManager>.instance.GetAviableHeroes().Where(x=>x.isUsedInGame).ToArray();

		IEnumerable<string> charactersOwned = new List<string>();

		if(ServiceManager.OutGameUserProfile != null)
			charactersOwned = ServiceManager.OutGameUserProfile.Characters.Where(s => s.IsUnlocked).Select(s => s.DefId);

		IEnumerable<string> charactersRotation = new List<string>();

		if(ServiceManager.CurrentRotation != null)
			charactersRotation = ServiceManager.CurrentRotation.Characters;

		if(UnlockCharacters == true)
		{
			charactersOwned = AllAvailableHeroes.Select(s => s.entityName);
		}

		UserAvailableHeroes = AllAvailableHeroes.Select(e => e.entityName).Where(c => charactersRotation.Contains(c) || charactersOwned.Contains(c));

		RoomLobbyLogic.SendAvailableCharacters(UserAvailableHeroes.ToArray());
	}

	private void InitMutagenPageList()
	{
		if (MutagenManager.instance == null)
		{
			return;
		}
	}

	protected void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	private void InitAvilableChampions()
	{
		UIRoomLobbyChampionCard championCard = null;
		// Every in-game hero gets a card, including heroes the user cannot pick; those are set up
		// as not selectable, and inRotation can only be true for a selectable hero.
		for (int i = 0; i < AllAvailableHeroes.Length; i++)
		{
			HeroInitValues heroData = AllAvailableHeroes[i];

			dfButton champButton = (dfButton)this.championsScrollList.AddPrefab(this.championItemListPrefab);

			// Click is wired only for pad input. Mouse input goes through the MouseDown and
			// MouseUp pair instead, so it can tell a click from a drag.
			if (InputManager.InputType == InputType.Pad)
			    champButton.Click += this.OnChampionItemClick;

            champButton.MouseUp += this.OnChampionItemMouseUp;
            champButton.MouseDown += this.OnChampionItemMouseDown;

			championCard = champButton.GetComponent<UIRoomLobbyChampionCard>();
			ChampionCardsList.Add(championCard);

			bool isSelectable = UserAvailableHeroes.Contains(heroData.entityName);
			bool inRotation = isSelectable && ServiceManager.IsHeroInRotation(heroData.entityName);

			if (championCard != null)
			{
				championCard.Setup(heroData, isSelectable, inRotation);
			}
		}

		dfButton randomChampButton = (dfButton)this.championsScrollList.AddPrefab(this.championItemListPrefab);

		if (InputManager.InputType == InputType.Pad)
		    randomChampButton.Click += this.OnChampionItemClick;

        randomChampButton.MouseUp += this.OnChampionItemMouseUp;
        randomChampButton.MouseDown += this.OnChampionItemMouseDown;

		championCard = randomChampButton.GetComponent<UIRoomLobbyChampionCard>();
		ChampionCardsList.Add(championCard);

		if (championCard != null)
		{
			// The last card has no hero data and uses the random portrait; choosing it sends an
			// empty character name.
			championCard.Setup(null,true, false, randomChampionPortrait);
		}

		// Example: 10 heroes plus the random card give a Count of 11, so FirstPanel is 8, and the
		// random card, the last one, starts selected.
		this.championsScrollList.FirstPanel = ChampionCardsList.Count - 3;
		this.championsScrollList.Show();
		this.championsScrollList.selectedControl = randomChampButton;
	}

	private IEnumerator InitCoverflow()
	{
		yield return new WaitForSeconds(0.01f);
		this.championsScrollList.Show();
	}

	private void Update()
	{
		if(timer != null && RoomLobbyLogic.instance != null)
			timer.Text = (RoomLobbyLogic.instance.MilisecondsToStartGame / 1000).ToString();

		if(this.IsVisible && InputManager.InputType == InputType.Pad)
		{
			if(Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.LB))
			{
				// IndexOf gives -1 when the local slot is not West, so the East list is searched
				// next. If the player has no slot, both indexes are -1.
				int index1 = playerListItems1.IndexOf(currentPlayerListItem);

				if(index1 == -1)
				{
					int index2  = playerListItems2.IndexOf(currentPlayerListItem);
					SelectPreviousTeamSlot(index2, playerListItems2, playerListItems1);
				}
				else
				{
					SelectPreviousTeamSlot(index1, playerListItems1, playerListItems2);
				}
			}
			else if(Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RB))
			{
				int index1 = playerListItems1.IndexOf(currentPlayerListItem);

				if(index1 == -1)
				{
					int index2  = playerListItems2.IndexOf(currentPlayerListItem);
					SelectNextTeamSlot(index2, playerListItems2, playerListItems1);
				}
				else
				{
					SelectNextTeamSlot(index1, playerListItems1, playerListItems2);
				}
			}
		}
	}

	/// <summary>
	/// Moving before slot 0 wraps to the last slot of the other team; for example, LB on West slot
	/// 0 clicks the last East slot. With index -1 (no slot), the result is the other list's last
	/// slot. DoClick goes through OnPlayerItemClick, so the move becomes a RoomLobbyLogic request.
	/// </summary>
	private void SelectPreviousTeamSlot(int currentIx, List<PlayerLobbyListItemDaikon> currentTeam, List<PlayerLobbyListItemDaikon> anotherTeam)
	{
		currentIx--;
		if(currentIx < 0)
		{
			currentIx = anotherTeam.Count-1;
			anotherTeam[currentIx].Control.DoClick();
		}
		else
		{
			currentTeam[currentIx].Control.DoClick();
		}
	}

	/// <summary>
	/// Moving past the last slot wraps to slot 0 of the other team. With index -1 (no slot), the
	/// index becomes 0 and slot 0 of the current list is clicked.
	/// </summary>
	private void SelectNextTeamSlot(int currentIx, List<PlayerLobbyListItemDaikon> currentTeam, List<PlayerLobbyListItemDaikon> anotherTeam)
	{
		currentIx++;
		if(currentIx > currentTeam.Count-1)
		{
			currentIx = 0;
			anotherTeam[currentIx].Control.DoClick();
		}
		else
		{
			currentTeam[currentIx].Control.DoClick();
		}
	}

	/// <summary>
	/// Press position of a pending carousel click; null means no press is pending, and Show resets
	/// it.
	/// </summary>
	Vector2? mouseDownPosition;

    public void OnChampionItemMouseDown(dfControl Control, dfMouseEventArgs args)
    {
        mouseDownPosition = args.Position;
    }

    public void OnChampionItemMouseUp(dfControl Control, dfMouseEventArgs args)
    {
        if (mouseDownPosition == null)
            return;

        // Only a release within 50 pixels of the press counts as a click, so dragging the carousel
        // does not pick a champion.
        if (Vector2.Distance(args.Position, mouseDownPosition.Value) < 50f)
        {
            this.OnChampionItemClick(Control, args);
        }

        mouseDownPosition = null;
    }

	public void OnChampionItemClick(dfControl control, dfMouseEventArgs args)
	{
		this.championsScrollList.selectedControl = control;

		UIRoomLobbyChampionCard selectedCard  = control.gameObject.GetComponent<UIRoomLobbyChampionCard>();

		if(selectedCard != null)
		{
			// The card is looked up again in ChampionCardsList by code name, taking the first
			// match, and a hero is chosen only when that card reports CanBeChoose.
			selectedChampionCard = this.ChampionCardsList.FirstOrDefault<UIRoomLobbyChampionCard>(p => p.championCodeName == selectedCard.championCodeName);

			if(selectedChampionCard != null && selectedChampionCard.CanBeChoose)
			    this.SelectHero(selectedChampionCard.HeroInitValues);
		}
	}

	/// <summary>
	/// Matching is case-insensitive and by substring, and the first card in list order wins; for
	/// example, "ar" picks the first code name that contains "ar". CanBeChoose is not checked here.
	/// </summary>
	public void SelectChampionByName(string name)
	{
		name = name.ToLower();
		
		foreach(UIRoomLobbyChampionCard card in this.ChampionCardsList)
		{
			if(card.championCodeName.ToLower().Contains(name))
			{
				this.SelectHero(card.HeroInitValues);
				this.championsScrollList.selectedControl = card.gameObject.GetComponent<dfControl>();
				break;
			}
		}
	}

	private void SetHeroSelectionControl(bool b)
	{
		this.championsScrollList.IsInteractive = b;
	}

	private void ResetSlots()
	{
		// Passes the current room, or null when not in one, to every slot's Clear in both teams.
		Room lobby = NetworkManager.instance.lobby.IsInRoom ? NetworkManager.instance.CurrentRoom : null;

		for(int i = 0; i < this.playerListItems1.Count; i++)
		{
			PlayerLobbyListItemDaikon playerItem = this.playerListItems1[i];
			playerItem.Clear(lobby);
		}

		for(int i = 0; i < this.playerListItems2.Count; i++)
		{
			PlayerLobbyListItemDaikon playerItem = this.playerListItems2[i];
			playerItem.Clear(lobby);
		}
	}

	public void OnStartButton(dfControl control, dfMouseEventArgs args)
	{
		if(NetworkManager.IsGameMaster)
		{
			// Disabling Start first stops repeated presses; loading the game then waits for one
			// fixed update inside the coroutine.
			this.startButton.Disable();
			StartCoroutine(OnStartButton_Coroutine());
		}
	}

	IEnumerator OnStartButton_Coroutine()
	{
		yield return new WaitForFixedUpdate();

		RoomLobbyLogic.instance.StartLoadGame();
	}

	public void OnPlayerItemClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		PlayerLobbyListItemDaikon item = control.GetComponent<PlayerLobbyListItemDaikon>();

		// Clicks on a slot that is already selected are ignored.
		if(item != null && !item.IsSelected)
		{
			this.SelectSlot(item, NetworkManager.instance.LocalPlayer);
		}
	}

	private void SelectSlot(PlayerLobbyListItemDaikon item, IPlayer player)
	{
		// Once the player is ready, slot changes are refused.
		if(this.isReady)
			return;

		RoomLobbyLogic.ChooseSlotAndTeam(item.PlayerSlot, item.PlayerTeam );
	}

	#region MultiPlayer Events
	public void OnReadyButton(dfControl control, dfMouseEventArgs args)
	{
		// Ready is one-way here: it marks the local slot, locks the carousel and starts
		// WaitForBots. Only Disable clears it again.
		if(!this.IsReady)
		{
			readyButton.Disable();

			this.isReady = true;

			if(currentPlayerListItem)
			{
				currentPlayerListItem.IsReady = this.IsReady;
			}


			readyButton.Disable();

			this.SetHeroSelectionControl(false);

			this.StartCoroutine(WaitForBots());
		}
	}

	private IEnumerator WaitForBots()
	{
		// Polls every half second, and the network ready flag is raised only after every bot
		// reports ready.
		while(!RoomLobbyLogic.AllBotsAreReady())
		{
			yield return new WaitForSeconds(0.5f);
		}

		NetworkManager.instance.IsPlayerReady = true;
	}

	ICollection<PlayerInfo> playersInRoom = new System.Collections.ObjectModel.Collection<PlayerInfo>();

	/// <summary>
	/// Rebuilds all slot state from nothing on each call. It clears every slot, fills the slots of
	/// players who have both a team and a slot, and collects each team's picked heroes. It sets
	/// card flags only for players on the local player's team, then lays bot slots over the result.
	/// </summary>
	private void RefreshPlayers()
	{
		ResetSlots();

		List<string> team1Heroes = new List<string>();
		List<string> team2Heroes = new List<string>();

		if (NetworkManager.instance.isMultiplayer)
		{
			playersInRoom = NetworkManager.instance.GetPlayersInRoom();
		}
		else
		{
			playersInRoom = new[]{ NetworkManager.instance.LocalPlayer as PlayerInfo };
		}

		ChampionCardsList.ForEach(p =>
		{
			p.IsChosenByTeamMate = false;
			p.IsChosenByPlayer = false;
		});

		foreach (PlayerInfo player in playersInRoom)
		{
			// Players with no team or with slot -1 are not seated yet and are skipped entirely.
			if(player.Team == Team.None || player.SlotNumber == -1)
				continue;

			PlayerLobbyListItemDaikon item = GetLobbyListItem(player.Team, player.SlotNumber);

			if (item != null)
			{
				SelectSlotItem(item, player);
			}

			if(player.Team == Team.West && !string.IsNullOrEmpty(player.CharacterName))
			{
				team1Heroes.Add(player.CharacterName);
			}
			if(player.Team == Team.East && !string.IsNullOrEmpty(player.CharacterName))
			{
				team2Heroes.Add(player.CharacterName);
			}

			if(player.Team == NetworkManager.instance.PlayerTeam)
			{
				if(player.ID == NetworkManager.instance.PlayerId)
				{
					item.IsReady = this.IsReady;
				}

				foreach(UIRoomLobbyChampionCard championCard in ChampionCardsList)
				{
					if(championCard.HeroInitValues != null)
					{
						if(championCard.HeroInitValues.entityName == player.CharacterName)
						{
							if(player.ID == NetworkManager.instance.PlayerId)
							{
								championCard.IsChosenByPlayer = true;
							}
							else
							{
								championCard.IsChosenByTeamMate = true;
							}
						}
					}
					else if(player.ID == NetworkManager.instance.PlayerId && string.IsNullOrEmpty(player.CharacterName))
					{
						championCard.IsChosenByPlayer = true;
					}
				}
			}
		}

		// For bot-held West slots 0 to 2: if a human on West already picked the bot's hero, the
		// bot is marked as failed and its hero is not shown. Otherwise the hero is shown unless an
		// earlier refresh marked it as failed.
		Team team = Team.West;
		for(int i=0; i<3; i++)
		{
			if(RoomLobbyLogic.IsSlotOccupiedByBot(team, i) && RoomLobbyLogic.HasBotSit(team, i))
			{
				HeroInitValues heroBot = RoomLobbyLogic.GetCharacterBotForTeamAndSlot(team, i);
				UIRoomLobbyChampionCard championCardBot = this.ChampionCardsList.First<UIRoomLobbyChampionCard>(p => p.HeroInitValues.entityName == heroBot.entityName);


				if(team1Heroes.Contains(heroBot.entityName))
				{
					PlayerLobbyListItemDaikon item = GetLobbyListItem(team, i);
					item.IsReady = RoomLobbyLogic.HasBoLocked(team, i);
					RoomLobbyLogic.SetFailedSelectedHeroForBot(team, i);
				}
				else
				{
					PlayerLobbyListItemDaikon item = GetLobbyListItem(team, i);
					item.IsReady = RoomLobbyLogic.HasBoLocked(team, i);

					if(!RoomLobbyLogic.HasFailedSelectedHero(team, i))
					{
						item.PlayerHero = heroBot;

						if(team == NetworkManager.instance.PlayerTeam)
						{
							championCardBot.IsChosenByTeamMate = true;
						}
					}
				}
			}
		}

		// team red
        if (NetworkManager.instance.lobby.IsInRoom)
        {
            // In a co-op room the East bot pass is skipped entirely.
            if (NetworkManager.instance.CurrentRoom.IsCoop)
                return;
        }

		team = Team.East;
		for(int i=0; i<3; i++)
		{
			if(RoomLobbyLogic.IsSlotOccupiedByBot(team, i) && RoomLobbyLogic.HasBotSit(team, i))
			{
				HeroInitValues heroBot = RoomLobbyLogic.GetCharacterBotForTeamAndSlot(team, i);
				UIRoomLobbyChampionCard championCardBot = this.ChampionCardsList.First<UIRoomLobbyChampionCard>(p => p.HeroInitValues.entityName == heroBot.entityName);


				if(team2Heroes.Contains(heroBot.entityName))
				{
					PlayerLobbyListItemDaikon item = GetLobbyListItem(team, i);
					item.IsReady = RoomLobbyLogic.HasBoLocked(team, i);
					RoomLobbyLogic.SetFailedSelectedHeroForBot(team, i);
				}
				else
				{
					PlayerLobbyListItemDaikon item = GetLobbyListItem(team, i);
					item.IsReady = RoomLobbyLogic.HasBoLocked(team, i);

					if(!RoomLobbyLogic.HasFailedSelectedHero(team, i))
					{
						item.PlayerHero = heroBot;

						if(team == NetworkManager.instance.PlayerTeam)
						{
							championCardBot.IsChosenByTeamMate = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills a slot from a player's data. The hero is looked up by name in AllAvailableHeroes, and
	/// if no name matches, PlayerHero keeps whatever Clear left.
	/// </summary>
	private void SelectSlotItem(PlayerLobbyListItemDaikon item, PlayerInfo player)
	{
		item.Select(player);
		item.IsReady =  player.IsReady;

		foreach(HeroInitValues hero in this.AllAvailableHeroes)
		{
			if(hero.entityName == player.CharacterName)
			{
				item.PlayerHero = hero;
				break;
			}
		}

		if(player.ID == NetworkManager.instance.PlayerId)
		{
			this.currentPlayerListItem = item;

			// Hero parameters are pushed only when the slot's hero differs from the one stored in
			// the GUI manager, which is updated right after.
			if(PersistentSingleton<GUIManager>.instance.SelectedHero != item.PlayerHero)
			{
				RoomLobbyLogic.SetHeroParams(player.CharacterName);
			}

			PersistentSingleton<GUIManager>.instance.SelectedHero = item.PlayerHero;

            if (!IsReady)
            {
                this.readyButton.Enable();
            }
		}
	}

	public void SelectHero(HeroInitValues heroData)
    {
		// Picks are allowed before ready, and at any time for the game master. A null hero sends
		// an empty name, meaning the random pick.
		if(!this.IsReady || PlayerManager.instance.IsGameMaster)
		{
			AudioManager.instance.PlayGUI(GUIAudioEventCode.BUTTON_SELECT);
			RoomLobbyLogic.ChooseCharacter(heroData == null? string.Empty : heroData.entityName);
		}
	}

	private PlayerLobbyListItemDaikon GetLobbyListItem(Team team, int index)
	{
		// The bounds check uses the West count for both teams, because Show builds both lists with
		// the same count. An out-of-range index logs an error and returns null, and Team.None also
		// returns null.
		if(index < 0 || index >= playerListItems1.Count )
		{
			Debug.LogError("Slot number= "+index + " team: "+ team.ToString());
			return null;
		}

		if(team == Team.West)
		{
			return this.playerListItems1[index];
		}
		else if(team == Team.East)
		{
			return this.playerListItems2[index];
		}

		return null;
	}

	#endregion MultiPlayer Events
	public void Disable()
	{
		if(NetworkManager.instance.photonInstance.currentPhotonRoom!=null)
			NetworkManager.instance.photonInstance.currentPhotonRoom.PlayerPropertiesChanged -= PlayerPropertiesChanged;

		// Clears readiness both locally and on the network.
		NetworkManager.instance.IsPlayerReady = this.isReady = false;

		// Stops any pending WaitForBots or start coroutine before the slots are cleared.
		this.StopAllCoroutines();
		ResetSlots();
	}

	public void PlayerPropertiesChanged()
    {
		// Reentrancy guard: a refresh requested while one is running is logged and dropped. If
		// RefreshPlayers throws, the flag stays set and every later refresh is dropped as well.
		if(this.disabledRefresh)
		{
			Assets._Debug.DebugManager.LogError("WHAT THE FUUCK");
			return;
		}
			this.disabledRefresh = true;
    	RefreshPlayers();
		this.disabledRefresh = false;
    }
	}
}
