/*
 * A debug IMGUI window that sets up bot-only test matches and tracks them afterwards. The editable
 * state is six bot slots, each a hero name and a level (slots 0–2 East, 3–5 West), plus a map and
 * a game speed. A list of pages stores one comma-separated copy of that state per match, and
 * ChangePage moves the live state in and out of it. Start This runs StartGameWithBots to join an
 * empty room, send the bots, record the match ID and quit, while Start All does this for each page
 * in turn. A second window checks recorded IDs for downloadable replays or rooms open for
 * spectating, and pages are loaded from PlayerPrefs in Start and saved back in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Globalization;
using System.Text;
using System.IO;
using Assets._Client;
using Assets._Debug;
using Assets._Network;
using Assets._Skins;
using Assets.game;
using Assets.maps;
using UnityEngine;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Directory = System.IO.Directory;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using RoomInfo = Assets._Network.Photon.LoadbalancingApi.RoomInfo;


public class TestBotsScreen : Singleton<TestBotsScreen>
{
    /// <summary>
    /// Slots 0–2 form the East team and slots 3–5 the West team in GenerateBots and the group
    /// handlers.
    /// </summary>
    private const int slotsNumer = 6;

    private int currentPage = 0;
    /// <summary>
    /// One serialized page per match. The shown page lives in bots, levels and selectedMap until
    /// ChangePage or Export writes it back here.
    /// </summary>
    private List<string> pages = new List<string>();
    private Rect windowRect = new Rect(0, 0, 600, 100);

    private int slot = 0;
    private string[] bots;
    private float[] levels;
    /// <summary>
    /// A snapshot of levels taken just before the sliders draw, so a moved group slider can be
    /// spotted by comparison.
    /// </summary>
    private float[] levelsCopy;
    private float gameSpeed = 1f;
    /// <summary>
    /// These indices sit past the six slots in bots and levels, so the selection grid lists the
    /// group labels under the heroes and their sliders drive whole groups.
    /// </summary>
    private const int EAST = 6;
    private const int WEST = 7;
    private const int ALL = 8;
    private const string separator = ",";
    private const byte persistentCacheRequestEvent = 7;

    private List<string> availableHeroes;
    public int selectedMap = 2;

    private bool blocked;
    private bool startingMultipleGames;

    public string[] maps;
    private Room room;

    /// <summary>
    /// Newest first: every new game is inserted at index 0.
    /// </summary>
    private List<GameStats> startedGames = new List<GameStats>();
    /// <summary>
    /// Keyed by match ID text and rebuilt from the lobby room list in CheckReplaysStatus.
    /// </summary>
    private Dictionary<string, Room> rooms = new Dictionary<string, Room>(); 

    string inputtext = string.Empty;

    /// <summary>
    /// One row of the replay window. id holds the match ID as text, and winner and gameTime are
    /// filled only once a replay header has been read.
    /// </summary>
    private class GameStats
    {
        public string id;
        public Team winner;
        public string gameTime;
        public GameStatus status;
        public GameStats(string id)
        {
            this.id = id;
        }
    }

    /// <summary>
    /// CheckReplaysStatus moves each entry from WaitingForStatus to Replay, Spectate or NoReplay.
    /// </summary>
    private enum GameStatus
    {
        WaitingForStatus,
        Spectate,
        Replay,
        NoReplay
    }

    private bool checkReplaysWindow;
    private bool checkingReplays;

    void Start()
    {
        // The arrays get ALL + 1 = 9 entries: six slots followed by the three group entries.
        bots = new string[ALL+1];
        bots[EAST] = "EAST";
        bots[WEST] = "WEST";
        bots[ALL] = "ALL";

        levels = new float[ALL + 1];
        levelsCopy = new float[ALL + 1];
        maps = Singleton<MapManager>.instance.maps.Select(p => p.mapName).ToArray();

        var initHeroes = PersistentSingleton<InitDataManager>.instance.Heroes;
        availableHeroes = new List<string>();

        for (int i = 0; i < initHeroes.Length; i++)
        {
            if(initHeroes[i].isUsedInGame) availableHeroes.Add(initHeroes[i].entityName);
        }

        // Because it is last, it is never RandomAll's starting index. GenerateBots keeps a slot
        // only when hero init values exist for its name.
        availableHeroes.Add("[EMPTY]");
        // A saved page list is reused; otherwise one random page starts the list.
        if (PlayerPrefs.HasKey("TestBotsData"))
        {
            Import(PlayerPrefs.GetString("TestBotsData"));
        }
        else
        {
            RandomAll();
            pages.Add(SerializePage());
        }

        DebugManager.options[DebugOption.testroom] = false;
    }

    /// <summary>
    /// Picks a hero per slot with no repeat inside a team; the used list is cleared at slot 3, so
    /// the two teams may share heroes. A taken hero is skipped by probing forward with wraparound,
    /// e.g. with 5 entries index 4 wraps to 0. Levels are drawn in 0–1, and only the six slots
    /// change, not the group entries.
    /// </summary>
    private void RandomAll()
    {
        var selected = new List<string>();
        for (int i = 0; i < slotsNumer; i++)
        {
            if (i == slotsNumer/2)
                selected.Clear();
            // The int overload excludes the maximum, so the starting index never lands on the last
            // entry, though probing can wrap onto it.
            var index = Random.Range(0, availableHeroes.Count-1);
            while (selected.Contains(availableHeroes[index]))
            {
                index = (index + 1) % availableHeroes.Count;
            }
            bots[i] = availableHeroes[index];
            selected.Add(bots[i]);
        }
        for (int i = 0; i < slotsNumer; i++)
        {
            levels[i] = Random.Range(0f, 1f);
        }
        Array.Copy(levels,levelsCopy,levels.Length);
    }

    /// <summary>
    /// Destroys the singleton's object once a game is loading or playing. The GUI is scaled by
    /// dpi/160, e.g. 2x at 320 dpi, and a dpi below 1 is treated as unknown and left at 1x. Only
    /// one of the two windows is drawn at a time, and both share windowRect.
    /// </summary>
    void OnGUI()
    {
        if (GameStateManager.Current.Type == GameStateType.LoadingGame || GameStateManager.Current.Type == GameStateType.PlayingGame)
        {
            Destroy(instance.gameObject);
        }

        var scale = Math.Abs(Screen.dpi) < 1f ? 1 : Screen.dpi / (160);
        GUI.matrix *= Matrix4x4.Scale(Vector3.one * scale);

        if (checkReplaysWindow)
        {
            windowRect = GUILayout.Window(35, windowRect, ReplayWindow, "Replays");
        }
        else
        {
            windowRect = GUILayout.Window(46, windowRect, DoMyWindow, "Test Games Manager");
        }
    }

    private void ReplayWindow(int id)
    {
        GUILayout.Label("You can only spectate games with timeScale = 1");
        GUILayout.BeginHorizontal();
        // Back also clears checkingReplays, so Refresh and Add Custom are enabled again on return.
        if (GUILayout.Button("Back"))
            checkReplaysWindow = checkingReplays = false;

        GUI.enabled = !checkingReplays;

        if (GUILayout.Button("Refresh"))
            StartCoroutine(CheckReplaysStatus());

        if (GUILayout.Button("Add Custom:") || (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.Return))
            AddCustom();

        GUI.enabled = true;
        inputtext = GUILayout.TextField(inputtext, 100);

        GUILayout.EndHorizontal();
        for (int i = 0; i < startedGames.Count; i++)
        {
            GUILayout.BeginHorizontal();

            var game = startedGames[i];
            switch (game.status)
            {
                case GameStatus.Replay:
                    if (GUILayout.Button("Play Replay " + game.id + " winner: " + game.winner + " time: " + game.gameTime))
                    {
                        Singleton<NetworkManager>.instance.ViewReplay(game.id);
                        Destroy(this);
                    }
                    break;
                case GameStatus.Spectate:
                    // A Spectate button appears only while the room is listed and open for
                    // reconnect. An entry whose room has left the list falls back to
                    // WaitingForStatus.
                    if (rooms.ContainsKey(game.id))
                    {
                        var room = rooms[game.id];
                        if (room.ForReconnect)
                        {
                            if(GUILayout.Button("Spectate " + game.id))
                            {
                                NetworkManager.JoinSpectateGame(new string[] {string.Empty, game.id});
                                Destroy(this);
                            }
                        }
                    }
                    else
                    {
                        game.status = GameStatus.WaitingForStatus;
                    }
                    break;
                case GameStatus.WaitingForStatus:
                    GUILayout.Label("Waiting for status " + game.id);
                    break;
                case GameStatus.NoReplay:
                    GUILayout.Label("No replay for " + game.id);
                    break;
            }

            // Removing an entry shifts the list, so the row's horizontal group is closed and
            // drawing stops for this frame to keep Begin and End calls paired.
            if (GUILayout.Button("x", GUILayout.Width(10)))
            {
                startedGames.RemoveAt(i);
                GUILayout.EndHorizontal();
                return;
            }

            GUILayout.EndHorizontal();
        }
    }

    /// <summary>
    /// Resets every non-Replay entry to WaitingForStatus, then walks the list from its end. For
    /// each such entry a replay download is tried: a successful constructor marks it Replay with
    /// length and winner, an exception leaves it waiting, and a 2 second pause follows. After each
    /// entry the room dictionary is rebuilt, and any entry whose room is open for reconnect becomes
    /// Spectate. Whatever is still waiting at the end becomes NoReplay.
    /// </summary>
    private IEnumerator CheckReplaysStatus()
    {
        checkingReplays = true;
        Singleton<NetworkManager>.instance.JoinLobby();

        foreach (var game in startedGames)
        {
            if (game.status != GameStatus.Replay)
                game.status = GameStatus.WaitingForStatus;
        }

        for (int i = startedGames.Count - 1; i >= 0; i--)
        {
            var game = startedGames[i];


            if(game.status != GameStatus.Replay)
            {
                try
                {
                    var replayDeSerializer = ReplayDeSerializer.GetReplayDeSerializer(string.Empty, game.id);
                    game.status = GameStatus.Replay;

                    var time = TimeSpan.FromSeconds(replayDeSerializer.GameLength);
                    // Minutes is the 0–59 component, so 125 s shows "02:05" and 3725 s also shows
                    // "02:05".
                    game.gameTime = $"{time.Minutes:D2}:{time.Seconds:D2}";
                    game.winner = replayDeSerializer.WinnerTeam;
                }
                catch (Exception)
                {
                    Debug.Log("replay " + game.id + " no  available");
                }
                yield return new WaitForSeconds(2);
            }

            // Only rooms with a positive match ID are kept. Two rooms with the same match ID would
            // make ToDictionary throw.
            rooms = Singleton<NetworkManager>.instance.photonInstance.RoomInfoList.Values.Select((RoomInfo s) => new Room(s)).Where((Room s) => s.matchID > 0).ToDictionary((Room s) => s.matchID.ToString(), (Room s) =>s);

            for (int j = 0; j < startedGames.Count; j++)
            {
                game = startedGames[j];

                if (rooms.ContainsKey(game.id) && rooms[game.id].ForReconnect)
                {
                    game.status = GameStatus.Spectate;
                }
            }

        }

        foreach (var game in startedGames)
        {
            if (game.status == GameStatus.WaitingForStatus)
                game.status = GameStatus.NoReplay;
        }

        checkingReplays = false;
        yield break;

    }

    /// <summary>
    /// Draws the main window. While a start is in progress it shows connection and room progress
    /// and returns early, which leaves out the editor and the drag handle.
    /// </summary>
    void DoMyWindow(int windowID)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Last(5) Games IDs: ");
        var min = Math.Min(startedGames.Count, 5);
        for (int i = 0; i < min; i++)
        {
            GUILayout.Label(startedGames[i].id);
        }

        if (GUILayout.Button("Spectate/Play Replays", GUILayout.Width(150)))
        {
            checkReplaysWindow = true;
            StartCoroutine(CheckReplaysStatus());
        }
        if (GUILayout.Button("CopyAll", GUILayout.Width(60)))
        {
            // Copies every recorded ID, one per line, not only the five shown.
            var s = string.Join("\r\n", startedGames.Select(game => game.id).ToArray());
            Debug.Log(s);
            ClipboardHelper.clipBoard = s;
        }

        GUILayout.EndHorizontal();

        if (startingMultipleGames)
        {
            GUILayout.Label("Starting " + (currentPage + 1) + " of " + pages.Count + " games");
            GUILayout.Label("Data: " + pages[currentPage]);
            if (GUILayout.Button("Stop starting Games"))
            {
                startingMultipleGames = false;
            }
        }

        if (blocked || startingMultipleGames)
        {
            if (Singleton<NetworkManager>.instance.lobby == null)
                GUILayout.Label("Connecting to photon...");
            else
                GUILayout.Label("Connected to photon");

            if (room == null)
            {
                GUILayout.Label("Waiting for empty room...");
            }
            else
            {
                GUILayout.Label("Empty room found");
                if (Singleton<NetworkManager>.instance.lobby == null || !Singleton<NetworkManager>.instance.lobby.IsInRoom)
                {
                    GUILayout.Label("Joining room...");
                }
                else
                {
                    GUILayout.Label("In room");
                    GUILayout.Label("Setting room properties...");

                }
            }
            return;
        }
        else
        {
            GUILayout.Space(10);


            GUILayout.BeginHorizontal();
            if (GUILayout.Button("<"))
            {
                ChangePage(currentPage - 1, true);
            }


            GUILayout.Label((currentPage + 1) + "/" + pages.Count);

            if (GUILayout.Button(">"))
            {
                ChangePage(currentPage + 1, true);
            }


            if (GUILayout.Button("NewPage"))
            {
                // Duplicates the stored text of this page. ChangePage then saves the live edits
                // into the original only, so unsaved edits do not reach the copy.
                pages.Insert(currentPage + 1, pages[currentPage]);
                ChangePage(currentPage + 1, true);
            }

            if (GUILayout.Button("DeletePage"))
            {
                if (pages.Count > 1)
                {
                    // At page 0 the page is removed first and the new page 0 is loaded without
                    // saving, which drops the deleted page's edits. Elsewhere the previous page is
                    // shown first, and removing the later index leaves currentPage valid.
                    if (currentPage == 0)
                    {
                        pages.RemoveAt(0);
                        ChangePage(0, false);
                    }
                    else
                    {
                        var c = currentPage;
                        ChangePage(currentPage - 1, true);
                        pages.RemoveAt(c);
                    }
                }
            }

            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            GUILayout.BeginHorizontal();
            slot = GUILayout.SelectionGrid(slot, bots, 1, GUILayout.Width(120));
            GUILayout.BeginVertical(GUILayout.Width(100));
            GUILayout.Space(7);
            Array.Copy(levels,levelsCopy,levels.Length);
            for (int i = 0; i < levels.Length; i++)
            {
                // A size of 0.1 over a 0–1.1 track gives values from 0 to 1.0. The last three
                // sliders are the EAST, WEST and ALL group controls.
                levels[i] = GUILayout.HorizontalScrollbar(levels[i], 0.1f, 0, 1.1f, GUILayout.Height(21), GUILayout.Width(100));
            }
            // A moved group slider copies its value into its slots. ALL is checked last, so it
            // wins if several group sliders moved in the same frame.
            if (levels[EAST] != levelsCopy[EAST])
            {
                for (int i = 0; i < 3; i++)
                {
                    levels[i] = levels[EAST];
                }
            }
            if (levels[WEST] != levelsCopy[WEST])
            {
                for (int i = 3; i < 6; i++)
                {
                    levels[i] = levels[WEST];
                }
            }
            if (levels[ALL] != levelsCopy[ALL])
            {
                for (int i = 0; i < slotsNumer; i++)
                {
                    levels[i] = levels[ALL];
                }
            }
            GUILayout.EndVertical();

            GUILayout.BeginVertical(GUILayout.Width(40));
            for (int i = 0; i < slotsNumer; i++)
            {
                GUILayout.Label(levels[i].ToString("0.00"));

            }
            GUILayout.EndVertical();

            GUILayout.BeginVertical(GUILayout.Width(100));
            for (int i = 0; i < availableHeroes.Count; i++)
            {
                // A hero click fills the selected slot, or every slot of the selected group.
                if (GUILayout.Button(availableHeroes[i]))
                {
                    if (slot == EAST)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            bots[j] = availableHeroes[i];
                        }
                    }
                    else if (slot == WEST)
                    {
                        for (int j = 3; j < 6; j++)
                        {
                            bots[j] = availableHeroes[i];

                        }
                    }
                    else if (slot == ALL)
                    {
                        for (int j = 0; j < slotsNumer; j++)
                        {
                            bots[j] = availableHeroes[i];
                        }
                    }
                    else
                    {

                        bots[slot] = availableHeroes[i];
                    }
                }
            }
            GUILayout.EndVertical();

            selectedMap = GUILayout.SelectionGrid(selectedMap, maps, 1, GUILayout.Width(120));
            GUILayout.BeginVertical(GUILayout.Width(50));
            GUILayout.Label("Input Data:");
            // The area is recreated empty each frame, so only pasted text containing a separator
            // is ever seen; a paste with page lines replaces all pages.
            var result = GUILayout.TextArea(string.Empty);
            if (result.Contains(separator))
                Import(result);

            if (GUILayout.Button("Export"))
            {
                Debug.Log(ClipboardHelper.clipBoard = Export());
            }
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            GUILayout.BeginHorizontal();
            GUILayout.Label("GameSpeed");
            GUILayout.BeginVertical();
            GUILayout.Space(7);
            // A size of 0.5 over a 1–16.5 track gives speeds from 1 to 16.
            gameSpeed = GUILayout.HorizontalScrollbar(gameSpeed, 0.5f, 1, 16.5f, GUILayout.Height(21), GUILayout.Width(300));
            GUILayout.EndVertical();
            GUILayout.Label(gameSpeed.ToString("0.00"));
            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            GUILayout.Label("Multiple characters in the same team can cause errors!!!");

            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Random"))
            {
                RandomAll();
            }

            if (GUILayout.Button("Start This") && !blocked)
            {
                StartCoroutine(StartGameWithBots());
            }


            if (GUILayout.Button("Start All") && !startingMultipleGames)
            {
                StartCoroutine(StartMultipleGames());
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Start This Offline") && !blocked)
            {
                StartGameWithBotsOffline();
            }
            GUILayout.EndHorizontal();

        }
        GUI.DragWindow();
    }

    /// <summary>
    /// Saves the shown page into the list first so the output matches the screen, then joins the
    /// pages one per line.
    /// </summary>
    private string Export()
    {
        pages[currentPage] = SerializePage();
        return string.Join("\r\n", pages.ToArray());
    }


    /// <summary>
    /// Replaces all pages and loads page 0 without saving, since currentPage may lie outside the
    /// new list. The shown edits are lost.
    /// </summary>
    private void Import(string data)
    {
        var imported = new List<string>();
        using (TextReader reader = new StringReader(data))
        {
            var line = reader.ReadLine();
            // Stops at the first line of 10 characters or fewer, which also drops trailing blank
            // lines. Input with no longer first line leaves the pages as they are.
            while (line != null && line.Length > 10)
            {
                imported.Add(line);
                line = reader.ReadLine();
            }
        }
        if (imported.Count == 0)
            return;
        pages = imported;
        ChangePage(0, false);
    }

    /// <summary>
    /// Runs each page's full start in turn, with a one second pause between them. The loop ends
    /// after the last page, when ChangePage fails, or when Stop clears the flag. The first
    /// ChangePage(0) saves the shown page before loading page 0.
    /// </summary>
    private IEnumerator StartMultipleGames()
    {
        startingMultipleGames = true;
        ChangePage(0);
        while (startingMultipleGames && currentPage < pages.Count)
        {
            yield return StartCoroutine(StartGameWithBots());
            if (!ChangePage(currentPage + 1))
            {
                startingMultipleGames = false;
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Starts one headless match from the shown page. It joins an empty room unless already in one,
    /// initializes the room logic, sets the speed, sends the bots, records the match ID and quits
    /// back to the menu. blocked stays true until the end or the no-bot exit.
    /// </summary>
    private IEnumerator StartGameWithBots()
    {
        blocked = true;


        if (!Singleton<NetworkManager>.instance.lobby.IsInRoom)
        {
            // Polls every 0.1 s with no limit until the lobby reports an empty room. room is also
            // read by DoMyWindow's progress labels.
            room = Singleton<NetworkManager>.instance.lobby.GetEmptyRoom();
            while (room == null)
            {
                room = Singleton<NetworkManager>.instance.lobby.GetEmptyRoom();
                yield return new WaitForSeconds(0.1f);
            }

            var roomData = new QuickgameData.RoomData
            {
                Name = room.idName,
                Map = Singleton<MapManager>.instance.maps[selectedMap].mapName
            };
            Singleton<NetworkManager>.instance.JoinHeadlessRoom(roomData, true);
            Debug.Log("Joinning room ");
        }

        while (!Singleton<NetworkManager>.instance.lobby.IsInRoom)
        {
            yield return null;
        }

        RoomLobbyLogic.Initialize();

        yield return new WaitForSeconds(0.2f);

        // A speed other than 1 is sent to the headless side before the bots. The no-bot path below
        // sends 1 to undo it.
        if (gameSpeed != 1)
        {
            ChangeSpeedOnHeadless(gameSpeed);
        }

        yield return new WaitForSeconds(0.2f);

        var generatedBots = GenerateBots();

        // An empty list results when no slot name has hero init values, such as all slots set to
        // "[EMPTY]".
        if (generatedBots.Count == 0)
        {
            Debug.LogError("Can't start game with no bots");
            if (gameSpeed != 1)
            {
                ChangeSpeedOnHeadless(1f);
            }
            yield return new WaitForSeconds(0.1f);
            Singleton<GameManager>.instance.QuitGame();
            blocked = false;
            yield break;
        }

        RoomLobbyLogic.SendBotsForTest(generatedBots);

        // Waits while matchID is negative, at most 30 times 0.1 s, about 3 s. The ID is recorded
        // even if it is still negative.
        for (int retries = 0; Singleton<NetworkManager>.instance.CurrentRoom.matchID < 0 && retries++ < 30; )
        {
            yield return new WaitForSeconds(0.1f);

        }

        startedGames.Insert(0, new GameStats(Singleton<NetworkManager>.instance.CurrentRoom.matchID.ToString()));

        Singleton<GameManager>.instance.QuitGame();

        // Up to two 0.1 s waits with a frame between them, skipped once the state is back at
        // MainMenu, before blocked is cleared.
        if (GameStateManager.Current.Type != GameStateType.MainMenu)
            yield return new WaitForSeconds(0.1f);

        yield return 0;

        if (GameStateManager.Current.Type != GameStateType.MainMenu)
            yield return new WaitForSeconds(0.1f);


        blocked = false;
    }

    /// <summary>
    /// Sets the network manager to solo, non-multiplayer spectator mode and hands the bots straight
    /// to BotManager instead of a room, then starts the room logic. No match ID is recorded.
    /// </summary>
    private void StartGameWithBotsOffline()
    {
        Singleton<NetworkManager>.instance.IsSoloMode = true;
        Singleton<NetworkManager>.instance.isMultiplayer = false;
        Singleton<NetworkManager>.instance.Spectator = true;
        Singleton<NetworkManager>.instance.reconnecting = false;
        PersistentSingleton<GUIManager>.instance.SelectedMap = Singleton<MapManager>.instance.maps[selectedMap].mapName;

        Singleton<BotManager>.instance.ReceiveBotData(GenerateBots());
        HeadlessMasterClient.TestBots = true;

        RoomLobbyLogic.Initialize();
    }

    /// <summary>
    /// Raises event 7 with a table under key 3 holding the current server time (key 0) and the
    /// speed (key 1).
    /// </summary>
    private void ChangeSpeedOnHeadless(float speed)
    {
        Hashtable eventDataOffline = new Hashtable()
        {
            {(byte) 3, new Hashtable() {{0, Singleton<NetworkManager>.instance.ServerTimeInMilliSeconds } , { 1, speed } } }
        };

        Singleton<NetworkManager>.instance.photonInstance.loadBalancingPeer.OpRaiseEvent(persistentCacheRequestEvent, eventDataOffline, true, 0);
    }


    /// <summary>
    /// Builds one bot per slot with random hero params, skin and name. HeroID runs 10 to 15 in slot
    /// order, SlotNumber is i % 3 (0,1,2,0,1,2), and slots below 3 are East. A slot whose name has
    /// no hero init values is dropped but still uses its ID, so with slot 3 dropped, slot 4 keeps
    /// HeroID 14.
    /// </summary>
    List<PlayerInfo> GenerateBots()
    {
        var charaterOffset = 0;
        var result = new List<PlayerInfo>();
        for (int i = 0; i < slotsNumer; i++)
        {
            var bot = new PlayerInfo
            {
                HeroParams = new HeroParams(),
                IsBot = true,
                CharacterName = bots[i],
                Level = levels[i],
                HeroID = 10 + (charaterOffset++),
                SlotNumber = i % 3,
                Team = i < 3 ? Team.East : Team.West,
            };

            BotManager.RadomizeHeroParams(bot.HeroParams);
            BotManager.RandomizeSkin(bot);
            var hero = PersistentSingleton<InitDataManager>.instance.GetHeroInitValuesByName(bot.CharacterName);

            if (hero != null)
            {
                bot.Name = Assets._Others.Names.botNames.RandomName;
                result.Add(bot);
            }
        }
        return result;
    }


    /// <summary>
    /// Returns false and changes nothing for an out-of-range page. Otherwise the shown state is
    /// first written into the current page, unless saveCurrent is false, and then the target is
    /// loaded and becomes current.
    /// </summary>
    private bool ChangePage(int page, bool saveCurrent = true)
    {
        if (page < 0)
        {
            return false;
        }
        if (page >= pages.Count)
        {
            return false;
        }

        if (saveCurrent)
        {
            pages[currentPage] = SerializePage();
        }
        DeserializePage(pages[page]);
        currentPage = page;

        return true;
    }

    /// <summary>
    /// Format: map name, then name and level for each of six slots, each followed by a comma, e.g.
    /// "map,A,0.50,B,1.00,...". Levels are written and parsed in the invariant culture.
    /// </summary>
    private string SerializePage()
    {
        var sb = new StringBuilder();
        {
            // Map names come from MapManager, so it must exist when a page is saved; OnDestroy
            // checks this.
            sb.Append(Singleton<MapManager>.instance.maps[selectedMap].mapName).Append(separator);

            for (int i = 0; i < slotsNumer; i++)
            {
                sb.Append(bots[i]).Append(separator);
                sb.Append(levels[i].ToString("0.00", CultureInfo.InvariantCulture)).Append(separator);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Reverses SerializePage: element 0 is the map name and elements 1–12 are name and level
    /// pairs, while the trailing comma yields an empty 14th element that is ignored. An unknown map
    /// name leaves selectedMap as it was. Fewer than 13 elements throws IndexOutOfRangeException,
    /// and a bad level throws FormatException. Hero names are not checked against the hero list.
    /// </summary>
    private void DeserializePage(string data)
    {
        var values = data.Split(new[] { separator }, StringSplitOptions.None);
        var i = 0;

        for (int j = 0; j < Singleton<MapManager>.instance.maps.Length; j++)
        {
            if (Singleton<MapManager>.instance.maps[j].mapName == values[i])
            {
                selectedMap = j;
                break;
            }
        }


        for (int b = 0; b < slotsNumer; b++)
        {
            bots[b] = values[++i];
            levels[b] = float.Parse(values[++i], CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Adds an entry only while the replay window is open and the text parses as a long. The text
    /// is stored as typed, so "007" stays "007", and a fresh status check starts.
    /// </summary>
    private void AddCustom()
    {
        long id;
        if (checkReplaysWindow && long.TryParse(inputtext, out id))
        {
            startedGames.Insert(0, new GameStats(inputtext));
            StartCoroutine(CheckReplaysStatus());
        }
    }

    /// <summary>
    /// Saves only while MapManager exists, since Export reads map names from it.
    /// </summary>
    protected override void OnDestroy()
    {
        if (Singleton<MapManager>.instance != null)
            PlayerPrefs.SetString("TestBotsData", Export());

        base.OnDestroy();
    }
}
