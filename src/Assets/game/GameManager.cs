/*
 * Runs one match on the client. Start hooks the network start callback and enters Initializing. A
 * start time in server milliseconds comes either from StartGameForAll or from StartGame(sender,
 * args), and StartGameDelay waits for it before StartGame() raises onGameStartEvent and enters
 * PlayingGame. All match clocks (gameStartTime, ArePlayersLocked, GameCurrentGuiTime) come from
 * NetworkManager's server time. ShowWinner caches results and enters AfterGame. FinishGame keeps
 * the result on screen for at least four seconds, then QuitGame leaves the room and loads the
 * menu. IsWinnerDisplayed and isFinishingGame stop these end steps from repeating.
 */
using System.Collections;
using System;
using Assets._Client;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets._Manager;
using Assets._Network;
using Assets._Network.Codes;
using Assets._Network.Delegates;
using _GUI._Daikon.Screen;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.game
{
	public class GameManager : Singleton<GameManager> {

		public const int MaxGameLengthInSeconds = 1200;

	    public event Action onGameStartEvent;
        public event Action<Team,float> onGameEndEvent;
        public event Action onPlayersUnlockedEvent;
        public event Action onGameQuit;
        public event Action onPerSecondUpdate;

		/// <summary>
		/// Start time in server seconds, taken from a millisecond start time multiplied by 0.001;
		/// every match clock is measured from it.
		/// </summary>
		private float gameStartTime;
		private DateTime gameStartDate;
		private Team winner;
		private bool IsWinnerDisplayed;
		/// <summary>
		/// Time.time when the winner was first shown; FinishGame measures the minimum four-second
		/// result display from it.
		/// </summary>
		private float WinnerDisplayedTime;
		/// <summary>
		/// Set by FinishGame and cleared by StartGame and QuitGame_Coroutine, so repeated
		/// FinishGame calls in between do nothing.
		/// </summary>
		private bool isFinishingGame = false;
        public bool IsGameReadyToReceiveData = false;
        public long matchId;
	    public Team Winner { get { return winner; } }
		public float GameStartTime { get { return gameStartTime; } }
		/// <summary>
		/// Seconds since the scheduled start on the server clock, so it is negative while
		/// StartGameDelay is still waiting.
		/// </summary>
		public float GameCurrentTime { get { return Singleton<NetworkManager>.instance.ServerTimeInSeconds - gameStartTime; } }
	    public float GameCurrentGuiTime {
            get {
                // Subtracts the player start lock from the shown clock: with a lock of 10 and
                // GameCurrentTime 25 the GUI shows 15, and during the lock it is clamped to 0.
                var result = GameCurrentTime - InGameSettings.currentInstance.playersStartLockTime;
                return result < 0 ? 0 : result;
            }
        }
	    public DateTime GameStartDate { get { return gameStartDate; } }

		void Start() {
			SecurityCheck();
			ApplicationSettings();
			RegisterEventHandlers();
			RegisterConsoleCommands();
            // Runs for as long as this object lives and raises onPerSecondUpdate once per second.
            StartCoroutine(PerSecondUpdate());
		    GameStateManager.GoToState(GameStateType.Initializing);
		}

		private static void SecurityCheck() {
            // Without an UpdateManager in the scene, the game was not launched through the
            // updater, so the updater scene is loaded instead.
            if (FindObjectOfType(typeof(UpdateManager)) == null) {
				Debug.LogWarning("Gra uruchomiona ze zlej sceny!!! (uruchamiac zaczaynajac od Updater)");
				Application.LoadLevel("updater");
            }
		}

		private static void ApplicationSettings() {
			LocManager.InitLocation(LoactionType.eng_GB);
		}

		private void RegisterEventHandlers() {
			// StartGame(sender, args) removes itself on its first call, so each subscription
			// handles at most one start message.
			Singleton<NetworkManager>.instance.StartGameCallback += StartGame;
		}

		protected override void OnDestroy() {
			if (Singleton<NetworkManager>.instance != null) {
				Singleton<NetworkManager>.instance.StartGameCallback -= StartGame;
			}
			base.OnDestroy();
		}

		private void RegisterConsoleCommands() {
			DebugConsole.RegisterCommand("reportBug", ConsoleCommands.ReportBug, "Shows up report bug screen");
			DebugConsole.RegisterCommand("reportLog", ConsoleCommands.ReportLog);
            DebugConsole.RegisterCommand("reportJira", ConsoleCommands.ReportJira);
			DebugConsole.RegisterCommand("reportBattleLog", ConsoleCommands.ReportBattleLog);
			DebugConsole.RegisterCommand("BattleLog", ConsoleCommands.ShowBattleLog);
			DebugConsole.RegisterCommand("reportLastLog", ConsoleCommands.ReportLastLog);
        }

		public void QuitRoom() {
			Singleton<NetworkManager>.instance.Spectator = false;

            if (Singleton<NetworkManager>.instance.isMultiplayer)
            {
                // Reconnect data is removed only while in a lobby room that holds at most one
                // player; otherwise it is kept before leaving.
                if (Singleton<NetworkManager>.instance.lobby.IsInRoom && Singleton<NetworkManager>.instance.CurrentRoom.PlayerCount <= 1)
                {
                    PrefsKeys.RemoveReconnectData();
                }

                Singleton<NetworkManager>.instance.LeaveRoom();
            }
		}

		public void QuitGame() {
            // Acts only while loading, playing or after a game; calls in any other state are
            // ignored.
            if (GameStateManager.Current.Type == GameStateType.LoadingGame || GameStateManager.Current.Type == GameStateType.PlayingGame ||
                GameStateManager.Current.Type == GameStateType.AfterGame)
            {
				if (onGameQuit != null) {
					onGameQuit();
                }

                IsGameReadyToReceiveData = false;
				QuitRoom();
			    GameStateManager.GoToState(GameStateType.LoadingMenu);

                // The scene load runs in a coroutine that first waits until the end of the current
                // frame.
                StartCoroutine(QuitGame_Coroutine());
			}
		}


        IEnumerator QuitGame_Coroutine()
        {
            yield return new WaitForEndOfFrame();
            var textures = Object.FindObjectsOfType<dfTextureSprite>();
            bool wasNullMat = false;
            dfGUIManager guiManager = null;
            // Looks for texture sprites that have lost their material; if several exist, the GUI
            // manager of the last one found is re-rendered.
            foreach (var tex in textures)
            {
                if (tex.Material == null)
                {
                    wasNullMat = true;
                    guiManager = tex.GUIManager;
                }
            }
            if (wasNullMat)
            {
                guiManager.Render();
            }

            // Renders the common layout's GUI camera once more before the scene is replaced.
            var renderer = PersistentSingleton<LayoutManager>.instance.currentCommonLayout.dfGUIManager.RenderCamera;
            renderer.Render();

            // Clears the finish guard so a later match's FinishGame is not blocked, and frees
            // memory before the main scene loads.
            isFinishingGame = false;
            MemoryManager.ClearBeforeLoadingMain();

            Application.LoadLevel("goToMain");
        }

		public void StartGameForAll()
		{
		    DebugManager.LogCommand(this);
		    // The start is placed 500 ms ahead of server time in multiplayer and 200 ms ahead
		    // otherwise; for example, server time 10000 ms in multiplayer gives startTime 10500
		    // and gameStartTime 10.5.
		    int startTime = Singleton<NetworkManager>.instance.ServerTimeInMilliSeconds + (Singleton<NetworkManager>.instance.isMultiplayer ? 500 : 200);
		    gameStartTime = startTime * 0.001f;

            StartCoroutine(StartGameDelay(startTime));

		    if (Singleton<NetworkManager>.instance.isMultiplayer)
		    {
		        // Sends the same absolute startTime that this client's own StartGameDelay waits
		        // for.
		        Singleton<NetworkManager>.instance.SendStartToAll(startTime);
		    }
		}

		public void StartGame(object oSender, EventArgs oEventArgs)
		{
			if (Singleton<NetworkManager>.instance != null) {
				Singleton<NetworkManager>.instance.StartGameCallback -= StartGame;
			}

			// gameStartTime is set from the message in any state, but the delayed start only runs
			// while in LoadingGame.
			gameStartTime = 0.001f * ((StartArgs)oEventArgs).StartTime;
		    if (GameStateManager.Current.Type == GameStateType.LoadingGame)
            {
		        // If loading has not finished, the client is flagged as reconnecting instead of
		        // being started.
		        if (Singleton<NetworkManager>.instance.LoadingProgress < 1)
		        {
		            Singleton<NetworkManager>.instance.reconnecting = true;
		        }
		        else
		        {
		            StartCoroutine(StartGameDelay(((StartArgs)oEventArgs).StartTime));
		        }
            }
		}

		private IEnumerator StartGameDelay(int time) {
		    // Waits for the remaining milliseconds, converted to seconds; for example, start 10500
		    // at server time 10200 waits 0.3 s.
		    yield return new WaitForSeconds((time - Singleton<NetworkManager>.instance.ServerTimeInMilliSeconds) / 1000.0f);
			StartGame();
		}


        public void StartGame()
        {
			// Resets the end-of-game guards so ShowWinner and FinishGame take effect again in this
			// match.
			IsWinnerDisplayed = false;
			isFinishingGame = false;
			gameStartDate = DateTime.Now;
            DebugManager.LogCommand(this);
            if (onGameStartEvent != null) onGameStartEvent();
            GameStateManager.GoToState(GameStateType.PlayingGame);
            DebugManager.Log("Game started: " + RoomLobbyLogic.TimeSinceLoadStarted);

            if (Singleton<NetworkManager>.instance.Spectator)
            {
                gameObject.AddComponent<TemporaryTimeScaleController>();
            }

            // Polls every frame until GameCurrentTime passes playersStartLockTime, then raises
            // onPlayersUnlockedEvent once.
            StartCoroutine(UnlockPlayers());
        }

        private IEnumerator UnlockPlayers()
        {
            while (ArePlayersLocked)
            {
                yield return null;
            }

            if (onPlayersUnlockedEvent != null) onPlayersUnlockedEvent();
        }

        public bool ArePlayersLocked { get { return GameManager.instance.GameCurrentTime < InGameSettings.currentInstance.playersStartLockTime; } }

        public void SaveDataForReconnect()
	    {
            if (Singleton<NetworkManager>.instance.isMultiplayer)
            {
                StartCoroutine(SaveDataForReconnectCorutine());
            }
	    }

	    private IEnumerator SaveDataForReconnectCorutine()
        {
            // Reconnect data is saved at once, but the match id is read every frame until the room
            // reports a non-negative value, and only then stored.
            PrefsKeys.SaveDataForReconnect();

            do
            {
                matchId = Singleton<NetworkManager>.instance.CurrentRoom.matchID;
                yield return 0;
            }
            while (matchId < 0);

            PrefsKeys.SaveMatchID(matchId);
        }

		public void ShowWinner(Team winner, int westPoints = -1, int eastPoints = -1)
		{
            // Only the first call per match has an effect; StartGame clears this flag.
            if (IsWinnerDisplayed) return;
            // Slave controllers are flushed before any scores are read.
            ProcessAllPackets();
			IsWinnerDisplayed = true;
		    WinnerDisplayedTime = Time.time;

		    this.winner = winner;

			int westPointsFinal = 0, eastPointsFinal = 0;
		    GameMode currGameMode = InGameSettings.currentInstance.gameMode;
		    // Explicit scores are used only when both are given. A -1 in either falls back to the
		    // current mode's quest counters, or for other modes to PlayerManager's team scores.
		    if (westPoints != -1 && eastPoints != -1)
		    {
		        westPointsFinal = westPoints;
                eastPointsFinal = eastPoints;
		    }
		    else if (currGameMode == GameMode.ConquestPoint)
		    {
                var tqst = Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>();
                westPointsFinal = tqst.WestTicketsCount;
                eastPointsFinal = tqst.EastTicketsCount;
            }
            else if (currGameMode == GameMode.DeathMatch)
            {
                var tqst = Singleton<QuestManager>.instance.GetQuest<DeathMatchQuest>();
                westPointsFinal = tqst.WestTeamKillPointsCount;
                eastPointsFinal = tqst.EastTeamKillPointsCount;
            }
            else
            {
                westPointsFinal = PlayerManager.instance.ScoreWest;
                eastPointsFinal = PlayerManager.instance.ScoreEast;
            }

            Debug.LogWarning("GameCurrentGuiTime: " + GameCurrentGuiTime);
            // Results are cached even when the state is no longer PlayingGame; in that case only
            // the state change, end event, finish timer and achievements are skipped.
            Singleton<PlayerManager>.instance.CachePlayersData(currGameMode, winner, GameCurrentGuiTime, westPointsFinal, eastPointsFinal, Singleton<NetworkManager>.instance.isMultiplayer);

			if (GameStateManager.Current.Type != GameStateType.PlayingGame) return;

            GameStateManager.GoToState(GameStateType.AfterGame);

		    // The length passed to listeners is raw server seconds since the start, including the
		    // start lock, unlike GameCurrentGuiTime.
		    if (onGameEndEvent != null) onGameEndEvent(winner, Singleton<NetworkManager>.instance.ServerTimeInSeconds - gameStartTime);
		    // Clients that are not the multiplayer game master finish on their own 20 seconds
		    // after the result.
		    if (!NetworkManager.IsMultiplayerGameMaster) StartCoroutine(FinishGameAfterTime(20));
		    AddEndGameAchievements(winner);
		}

        IEnumerator ShowLoadingScreenAfterTime(float time) {
			yield return new WaitForSeconds(time);
            if (GameStateManager.Current.Type != GameStateType.LoadingMenu)
			    UILoadingScreen.instance.Show(UILoadingScreen.LoadingType.LoadingMenu);
		}

		IEnumerator QuitGameAfterTime(float time) {
			yield return new WaitForSeconds(time);
			QuitGame();
		}

		public IEnumerator FinishGameAfterTime(float time) {
			yield return new WaitForSeconds(time);
			FinishGame();
		}

		public void FinishGame() {
			if (isFinishingGame)
				return;
			isFinishingGame = true;

			// Keeps the result visible for at least four seconds: if it appeared 1.5 s ago,
			// quitting is delayed by 2.5 s; at 4 s or more it quits at once.
			var diff = Time.time - WinnerDisplayedTime;
			if (diff < 4)
				StartCoroutine(QuitGameAfterTime(4.0f - diff));
			else
				QuitGame();
		}
		private void AddEndGameAchievements(Team winner) {
			// Progress is added only when the local player's team won.
			if (Singleton<PlayerManager>.instance.InputPlayer.Team == winner) {
				Singleton<AchievementManager>.instance.AddProgressToAchievement("10_wins", 1);
				Singleton<AchievementManager>.instance.AddProgressToAchievement("25_wins", 1);
				Singleton<AchievementManager>.instance.AddProgressToAchievement("50_wins", 1);
				Singleton<AchievementManager>.instance.AddProgressToAchievement("75_wins", 1);
				Singleton<AchievementManager>.instance.AddProgressToAchievement("100_wins", 1);
				Singleton<AchievementManager>.instance.AddProgressToAchievement("200_wins", 1);
				Singleton<AchievementManager>.instance.AddProgressToAchievement("500_wins", 1);
				Singleton<AchievementManager>.instance.AddProgressToAchievement("1000_wins", 1);

				if (Singleton<PlayerManager>.instance.LocalHero.PowerType == AttackPowerType.Magic) {
					Singleton<AchievementManager>.instance.AddProgressToAchievement("100_wins_as_a_magic_char", 1);
					Singleton<AchievementManager>.instance.AddProgressToAchievement("500_wins_as_a_magic_char", 1);
					Singleton<AchievementManager>.instance.AddProgressToAchievement("1000_wins_as_a_magic_char", 1);
				}
				if (Singleton<PlayerManager>.instance.LocalHero.PowerType == AttackPowerType.Physic) {
					Singleton<AchievementManager>.instance.AddProgressToAchievement("100_wins_as_a_physical_char", 1);
					Singleton<AchievementManager>.instance.AddProgressToAchievement("500_wins_as_a_physical_char", 1);
					Singleton<AchievementManager>.instance.AddProgressToAchievement("1000_wins_as_a_physical_char", 1);
				}

				// The 480-second limit is measured from gameStartTime, so the start lock time
				// counts toward it.
				if ((Singleton<NetworkManager>.instance.ServerTimeInSeconds - gameStartTime) <= 480) {//gra trwała mniej niż 8 minut
					Singleton<AchievementManager>.instance.AddProgressToAchievement("win_the_game_within_8_minutes", 1);
				}

				// AllyDeaths covers the whole team, while Score.Deaths covers only the local hero.
				if (Singleton<PlayerManager>.instance.AllyDeaths == 0) {
					Singleton<AchievementManager>.instance.AddProgressToAchievement("win_the_game_without_anyone_in_your_team_losing_a_life", 1);
				}

				if (Singleton<PlayerManager>.instance.LocalHero.Score.Deaths == 0) {
					Singleton<AchievementManager>.instance.AddProgressToAchievement("win_the_game_without_losing_a_life", 1);
				}
			}
		}
        
        IEnumerator PerSecondUpdate() {
            while (true) {
                yield return new WaitForSeconds(1);
                if (onPerSecondUpdate != null) onPerSecondUpdate();
            }
        }

        /// <summary>
        /// Runs a callback once after the given number of seconds, as a coroutine on this object,
        /// so it stops if this object is destroyed.
        /// </summary>
        public void StartFunctionAfterTime(Action fun, float time) {
            StartCoroutine(StartFunctionAfterTimeCoroutine(fun, time));
        }
        
        IEnumerator StartFunctionAfterTimeCoroutine(Action fun, float time)
		{
			yield return new WaitForSeconds(time);
            fun();
		}

		public void StartFunctionAfterTime(Action<object> fun, float time, object arg) {
			StartCoroutine(StartFunctionAfterTimeCoroutine(fun, time, arg));
		}

		private IEnumerator StartFunctionAfterTimeCoroutine(Action<object> fun, float time, object arg) {
			yield return new WaitForSeconds(time);
			fun(arg);
		}


		private void ProcessAllPackets()
		{
            // Only non-master multiplayer clients flush, and every entity's controller is treated
            // as an EntitySlaveController.
            if (NetworkManager.IsMultiplayer && !NetworkManager.IsGameMaster)
            {
                foreach (Entity entity in EntityManager.instance.GetAllEntities())
                {
                    (entity.Controller as EntitySlaveController).Flush();
                }
            }
		}
	}
}
