using UnityEngine;
using System.Collections;
using Assets;
using Assets.maps;
using System.Collections.Generic;
using Assets._Client;
using QuickgameData;
using Assets._GUI;
using Assets._Network.Photon;
using System.Text;
using Assets._Debug;
using Assets.game;

/// <summary>
/// Drives an unattended match server: opens a 3x3 room, closes matches that stall in loading or run
/// too long, then restarts or quits.
/// </summary>
public class HeadlessMasterClient : MonoBehaviour {
    public static bool IsRunning;
    public static bool TestBots = false;

    public static HeadlessMasterClient instance;

    private float lastErrorTime = 0;
    private bool reconnecting = false;
    private bool closing = false;

    static float randomTimeExpiration;

    static int GamesPlayedOnThisInstance = 0;
    public static System.Guid gameServerGuid = System.Guid.Empty;
    public static string region = "LOCAL";

    void Awake() {       
        // Integer overload, upper bound exclusive: 86400 to 92799 seconds, so the uptime limit
        // falls between 24 hours and about 25.8 hours of Time.time.
        randomTimeExpiration = Random.Range(60 * 60 * 24, 92800);
    }

    private void OnStateChange(GameStateType obj) {
        if (obj == GameStateType.LoadingGame) {
            StartCoroutine(CheckLoadState());
        }
    }

    IEnumerator CheckLoadState() {
        yield return new WaitForSeconds(5 * 60);
        if (GameStateManager.Current.Type == GameStateType.LoadingGame) {
            Debug.LogError("LOADING ERROR");
            // A match stuck loading for 5 minutes is marked closed; the 2 second wait gives that
            // property change time before shutdown.
            NetworkManager.instance.SetRoomProperty(QuickgameData.RoomState.closed, "RoomState");//close room
            yield return new WaitForSeconds(2);
            CloseHeadless();
        }
    }

    void OnStartGameCallback() {
        // Scales the frame cap with game speed, e.g. timeScale 2 gives 50 fps, so each game second
        // gets the same number of frames.
        Application.targetFrameRate = (int)(Time.timeScale * 25f);
        NetworkManager.instance.photonInstance.PlayerLeftEvent += OnPlayerLeftEvent;

        // A match that starts with nobody in the room is closed at once, unless bots are being
        // tested.
        if (NetworkManager.instance.GetPlayersInRoom(false).Count <= 0 && !TestBots)
            CloseHeadless();

        StartCoroutine(CheckGameLength());
    }

    IEnumerator CheckGameLength() {
        yield return new WaitForSeconds(20 * 60);
        if (GameStateManager.Current.Type == GameStateType.PlayingGame || GameStateManager.Current.Type == GameStateType.AfterGame) {
            Debug.Log("GAME LENGTH more than " + 20 * 60 + " seconds");
            var ticketCaptureQuest = QuestManager.instance.GetQuest<TicketCaptureQuest>();
            if (ticketCaptureQuest != null) {
                foreach (var cp in ticketCaptureQuest.conquestPoints) {
                    Debug.Log("Conquest:  " + cp.LastCaptureTeam + "   " + cp.CurrentTeamColor + " " + cp.CaptureProgress);
                }
            }

            yield return new WaitForSeconds(2);
            CloseHeadless();
        }
    }

    void OnEndGameCallback(Team team, float timSinceStart) {
        CloseHeadless();
    }

    void OnPlayerLeftEvent(object sender, PlayerLeftJoinEventArgs e) {
        // Starts the check once one or fewer players remain, but only closes after 30 seconds if
        // the room is fully empty.
        if (NetworkManager.instance.GetPlayersInRoom(false).Count <= 1 && !TestBots)
            StartCoroutine(CloseHeadlessIfNoPlayers());
    }

    IEnumerator CloseHeadlessIfNoPlayers() {
        yield return new WaitForSeconds(30);
        if (NetworkManager.instance.GetPlayersInRoom(false).Count == 0)
            CloseHeadless();
    }

    void CreateRoom() {
        GameStateManager.GoToState(GameStateType.ConnectingRoom);

        List<Map> maps = MapManager.instance.GetMaps(MapType.Map3x3);
        // Always uses the first 3x3 map; an empty list throws here.
        Map randomMap = maps[0];
        NetworkManager.instance.CreateRoom(DebugManager.options[DebugOption.testroom] ? "TestRoom" : null, randomMap, RoomTag.Faceted, true, DraftType.AllRandom);
    }

    public void CloseHeadless(bool restart = false) {
        // A restart during connection becomes a delayed reconnect, and only one retry loop runs at
        // a time.
        if (restart && GameStateManager.Current.Type == GameStateType.ConnectingRoom) 
        {
            lastErrorTime = Time.time;
            if (!reconnecting) 
            {
                StartCoroutine(onError());
            }
        }
        else {
            // Once a match has been played, the full close path runs, so the game is counted and
            // the quit limits are checked.
            if (GameStateManager.Current.Type == GameStateType.PlayingGame || GameStateManager.Current.Type == GameStateType.AfterGame)
                restart = false;
            StartCoroutine(CloseHeadlessCorutine(restart));
        }
    }

    IEnumerator onError() {
        reconnecting = true;
        // Each new error moves lastErrorTime forward, so the reconnect waits until 30 seconds pass
        // with no error (30 to 40 seconds, polled every 10).
        while (Time.time - lastErrorTime < 30) {
            yield return new WaitForSeconds(10);
        }
        reconnecting = false;
        if (!NetworkManager.instance.lobby.IsInRoom) {
            CreateRoom();
        }
    }

    IEnumerator CloseHeadlessCorutine(bool restart) {
        if (closing)
            yield break;
        // Only a final close sets the guard; a restart must not block a later final close.
        if (!restart)
            closing = true;

        yield return null;
        if (GameStateManager.Current.Type == GameStateType.PlayingGame)
            GameManager.instance.ShowWinner(Team.None, -1, -1);
        yield return new WaitForSeconds(1);
        NetworkManager.instance.UploadReplay();
        if (restart) {
            yield return new WaitForSeconds(30);
            GameManager.instance.QuitGame();
        }
        else if (GamesPlayedOnThisInstance++ > 10 || randomTimeExpiration < Time.time) {
            Debug.Log("Headless closing");
            Application.Quit();
        }
        else {
            Debug.Log("Headless restart");
            LogCatcher.ClearLogs();
            InitLogs();
            GameManager.instance.QuitGame();
        }
    }

    void ParseArguments(string[] args) {
        for (int i = 0; i < args.Length; i++) {
            switch (args[i]) {
                case "server":
                    // Value options read the next argument and skip it with i++.
                    NetworkManager.instance.MasterServerAdress = args[i + 1];
                    i++;
                    break;

                case "guid":
                    gameServerGuid = new System.Guid(args[i + 1]);
                    i++;
                    break;

                case "region":
                  region = args[i + 1];
                    i++;
                    break;

                case "testbots":
                    TestBots = true;
                    break;

                case "warmup":
                    Application.Quit();
                    break;
            }
        }
    }

    void OnDestroy() {
    }

    public static void InitLogs() {
        // Removing before adding keeps one handler after repeated calls on each restart.
        LogCatcher.onAnyLog -= LogHandleEventHeadless;
        LogCatcher.onAnyLog += LogHandleEventHeadless;

        DebugManager.GameId = -1;
    }

    static void LogHandleEventHeadless(string logString, string stackTrace, LogType type) {
        StringBuilder sb = new StringBuilder(logString);
        // The stack trace is added only for errors and exceptions.
        if (type == LogType.Error || type == LogType.Exception)
            sb.Append(stackTrace);
        DebugManager.AddBgLog((DebugManager.LogType)type, sb);
    }
}
