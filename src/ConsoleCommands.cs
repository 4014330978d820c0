/*
 * Static debug-console commands that inspect or change the running game: scene objects, assets,
 * quality, time scale, networking prefs, analytics, notifications and bug reports. Each public
 * command takes the split command line as a string array, reads its first argument from args[1]
 * (args.Length == 1 means none was given) and returns an object, usually a status string. Commands
 * reach shared state through singletons such as PlayerManager, QualityManager, NetworkManager and
 * ServiceManager, and through PlayerPrefs keys (ForceQuality, SetSlot, Servers, LastLog) that
 * DeletePrefs wipes together. WinGame, LoseGame and SetMoney also take a HeroMasterController and
 * forward to DebugManager.RemoteCommand when it is null. Commands that reshape the scene close
 * DebugConsole first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Matrix;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

using ExitGames.Client.Photon;

using Assets._Controllable.BasicEntity;
using Assets._Game.FreeFlyCamera;
using Assets._Debug;
using _GUI._Daikon.Screen;
using Assets._GUI._Daikon.Menu.Shop.Page;
using Assets._Inventory.New;
using Assets._Manager;
using Assets.game;
using ExitGames.Client.Photon.Lite;

using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;

/// <summary>
/// Every member is static; FindObjectsOfType, Destroy, DestroyImmediate and Instantiate are the
/// inherited static UnityEngine.Object methods, so no instance of this class is needed to run a
/// command.
/// </summary>
public class ConsoleCommands : MonoBehaviour
{
    public static object RemoveColliders(params string[] args)
    {
        // FindObjectsOfType returns only active objects, so colliders on inactive objects that are
        // not under an active one are left alone.
        GameObject[] gos = (GameObject[])FindObjectsOfType(typeof(GameObject));
        int removes = 0;
        for (int i = 0; i < gos.Length; ++i)
        {
            // The object's own collider is removed with the deferred Destroy; colliders found
            // through GetComponentsInChildren below are removed at once with DestroyImmediate.
            Collider col = gos[i].GetComponent<Collider>();
            if (col != null)
            {
                ++removes;
                Destroy(col);
            }
            
            Collider[] cols = gos[i].GetComponentsInChildren<Collider>();
            for (int j = 0; j < cols.Length; ++j)
            {
                ++removes;
                DestroyImmediate(cols[j]);
            }
        }

        return "CollidersRemoved: " + removes;
    }

    public static object DrawRange(params string[] args)
    {
        float radius = 0;
        // args[1] is the radius; if it does not parse, nothing is spawned and a failure string is
        // returned.
        if (!float.TryParse(args[1], out radius))
        {
            Debug.LogWarning("Unable to parse " + args[1]);
            return "Draw fail";
        }
        
        GameObject arrow = Resources.Load("DistancePointer") as GameObject;

        // The 3x3 loop places nine markers: one on the hero and eight around it. Each (i, j)
        // direction is normalized before scaling, so diagonals sit on the same circle; for radius
        // 10, (1, 1) becomes about (7.07, 7.07) and (1, 0) becomes (10, 0).
        for (int i = -1; i < 2; ++i)
        {
            for (int j = -1; j < 2; ++j)
            {
                if (i == 0 && j == 0)
                {
                    Instantiate(arrow, PlayerManager.instance.LocalHero.Position, Quaternion.identity);
                }
                else
                {
                    Vector2 pos = new Vector2(i, j);
                    pos = pos.normalized * radius;
                    // The 2D offset maps onto the ground plane: x goes to world x, y to world z,
                    // and height stays at the hero's.
                    Instantiate(arrow, PlayerManager.instance.LocalHero.Position + new Vector3(pos.x, 0, pos.y), Quaternion.identity);
                }
            }
        }
        return "Draw success";
    }

    public static object PrintCameraRatios(params string[] args)
    {
        Camera[] cameras = FindObjectsOfType<Camera>();
        
        foreach (Camera cam in cameras)
        {
            // Camera.aspect is width divided by height, so a 1920x1080 view logs about 1.78.
            Debug.Log(cam.name + " " + cam.aspect);
        }

        return string.Empty;
    }

    public static object PrintResolutions(params string[] args)
    {
        foreach (Resolution res in Screen.resolutions)
        {
            Debug.Log(res + " " + res.width + "x" + res.height);
        }
        return string.Empty;
    }

    public static object FindInRange(params string[] args)
    {
        float radius = 0;
        if (!float.TryParse(args[1], out radius))
        {
            Debug.LogWarning("Unable to parse " + args[1]);
            return "SearchFail fail";
        }

        // The hero's world position is projected onto the X/Z plane to form the 2D centre for the
        // quad-tree circle query.
        List<Entity> foundEntities = QTree.QuadTreeFinder.FindCircle(new Vector2(PlayerManager.instance.LocalHero.Position.x, PlayerManager.instance.LocalHero.Position.z), radius);
        string str = "Found:\n";
        foreach (Entity e in foundEntities)
        {
            // Each line lists EntityName, the GameObject name and the world position; the same
            // text is logged and returned.
            str += e.EntityName + " " + e.name + " " + e.Position + "\n";
        }
        Debug.Log(str);
        return str;
    }

    public static object WinGame(string[] args, HeroMasterController controller)
    {
        // With no controller the raw args go to DebugManager.RemoteCommand and its result is
        // returned unchanged, so nothing is applied here.
        if (controller == null)    return DebugManager.RemoteCommand(args);

        // The controller's own team is passed to ShowWinner, so that team wins.
        GameManager.instance.ShowWinner(controller.Entity.EntityTeam, -1, -1);
        
        return "wingame=true";
    }

    public static object LoseGame(string[] args, HeroMasterController controller)
    {
        if (controller == null) return DebugManager.RemoteCommand(args);

        // Passing TeamOfEnemy to ShowWinner makes the controller's team lose.
        GameManager.instance.ShowWinner(controller.Entity.TeamOfEnemy, -1, -1);

        return "losegame=true";
    }

    public static object SetMoney(string[] args, HeroMasterController controller)
    {
        if (controller == null)     return DebugManager.RemoteCommand(args);

        int cash = 0;
        if (!int.TryParse(args[1], out cash))
        {
            Debug.LogWarning("Unable to parse " + args[1]);
            return "set money false";
        }

        // The entity is cast to IHeroControllable; an entity that does not implement it throws
        // InvalidCastException.
        IWallet wallet = ((IHeroControllable)controller.Entity).Wallet;

        // Cash and TotalCash get the same value, so "500" leaves 500 on hand and a total of 500.
        wallet.Cash = cash;
        wallet.TotalCash = cash;

        return "moneySet";
    }

    public static object CameraRecordController(string[] args)
    {
        // Each call creates another standalone GameObject carrying a free-fly camera controller.
        GameObject recorder = new GameObject("__CAMRECORDER__");
        recorder.AddComponent<CameraFreeFlyController>();

        return "Done";
    }

    public static object ReportBug(string[] args)
    {
        UIReportBugScreen.instance.Show(TicketType.Screenshot);
        // The console is closed after the bug screen is shown.
        DebugConsole.IsOpen = false;
        return "Reported";
    }

    public static object ReportLog(string[] args)
    {
        string title = "ReportLog";

        // Title assembly, repeated in the report commands: each argument after args[0] is appended
        // with a trailing space. Underscores become spaces only when the result is longer than 10
        // characters: "crash_on_load" gives "crash_on_load " (14) and then "crash on load ", while
        // "ui_bug" stays "ui_bug " (7).
        if (args.Length > 1)
        {
            title = args[1] + " ";
            for (int j = 2; j < args.Length; j++)
            {
                title = title + args[j] + " ";
            }
            
            if (title.Length > 10)
            {
                title = title.Replace("_", " ");
            }
        }

        string body = "Manual ReportLog";
        
        // The match ID comes from the current network room first, then from the service's current
        // match; any exception is swallowed, so the report still goes out without an ID.
        try
        {
            if (NetworkManager.instance.CurrentRoom != null)
                body += "\nMatch ID:" + NetworkManager.instance.CurrentRoom.matchID.ToString() + "\n";
            else if (ServiceManager.instance.currentMatch != null)
                body += "\nMatch ID:" + ServiceManager.instance.currentMatch.MatchId.ToString() + "\n";
        }
        catch { }

        body += "\nQuality: " + QualityManager.instance.GameQuality;

        // Device details: device name, model, CPU core count and system memory in MB, then GPU
        // name, GPU memory, shader level and screen DPI.
        body += "\n" + SystemInfo.deviceName + "\nModel: " + SystemInfo.deviceModel + " Cores: " + Environment.ProcessorCount + " Memory: " + SystemInfo.systemMemorySize + " MB";

        body += "\nGraphic: " + SystemInfo.graphicsDeviceName + " " + SystemInfo.graphicsMemorySize + "MB SM:" + SystemInfo.graphicsShaderLevel+" DPI:"+Screen.dpi;

        // LogCatcher.fullLog supplies the attached log text; the final false is where ReportJira
        // passes true.
        ReportSender.SendReport(title, body, LogCatcher.fullLog.ToString(), null, null, false);

        return "Reported";
    }

    public static object ReportJira(string[] args)
    {
        string title = "ReportLog";

        if (args.Length > 1)
        {
            title = args[1] + " ";
            for (int j = 2; j < args.Length; j++)
            {
                title = title + args[j] + " ";
            }

            if (title.Length > 10)
            {
                title = title.Replace("_", " ");
            }
        }
        else
        {
            // Unlike ReportLog, a title is required; with no argument nothing is sent.
            return "NOT reported: add title for log";
        }

        string body = "\n";

        try
        {
            if (NetworkManager.instance.CurrentRoom != null)
                body += "\nMatch ID:" + NetworkManager.instance.CurrentRoom.matchID.ToString() + "\n";
            else if (ServiceManager.instance.currentMatch != null)
                body += "\nMatch ID:" + ServiceManager.instance.currentMatch.MatchId.ToString() + "\n";
        }
        catch { }

        body += "Quality: " + QualityManager.instance.GameQuality;

        // This body leaves out SystemInfo.deviceName, which ReportLog and ReportBattleLog include.
        body += "\nModel: " + SystemInfo.deviceModel + " Cores: " + Environment.ProcessorCount + " Memory: " + SystemInfo.systemMemorySize + " MB";

        body += "\nGraphic: " + SystemInfo.graphicsDeviceName + " " + SystemInfo.graphicsMemorySize + "MB SM:" + SystemInfo.graphicsShaderLevel + " DPI:" + Screen.dpi;

        ReportSender.SendReport(title, body, LogCatcher.fullLog.ToString(), null, null, true);

        return "Reported";
    }

    public static object ReportBattleLog(string[] args)
    {
        // The default title carries the player's name; any arguments replace it completely.
        string title = "BattleLog " + PlayerManager.instance.PlayerName;

        if (args.Length > 1)
        {
            title = args[1] + " ";
            for (int j = 2; j < args.Length; j++)
            {
                title = title + args[j] + " ";
            }

            if (title.Length > 10)
            {
                title = title.Replace("_", " ");
            }
        }

        string body = "Manual BattleLog";

        try
        {
            if (NetworkManager.instance.CurrentRoom != null)
                body += "\nMatch ID:" + NetworkManager.instance.CurrentRoom.matchID.ToString() + "\n";
            else if (ServiceManager.instance.currentMatch != null)
                body += "\nMatch ID:" + ServiceManager.instance.currentMatch.MatchId.ToString() + "\n";
        }
        catch { }

        body += "\nQuality: " + QualityManager.instance.GameQuality;

        body += "\n" + SystemInfo.deviceName + "\nModel: " + SystemInfo.deviceModel + " Cores: " + Environment.ProcessorCount + " Memory: " + SystemInfo.systemMemorySize + " MB";

        body += "\nGraphic: " + SystemInfo.graphicsDeviceName + " " + SystemInfo.graphicsMemorySize + "MB SM:" + SystemInfo.graphicsShaderLevel + " DPI:" + Screen.dpi;

        // The attachment is the BattleLogger log instead of the general captured log.
        ReportSender.SendReport(title, body, BattleLogger.instance.GetLog(), null, null, false);

        return "Reported";
    }

    public static object ShowBattleLog(string[] args)
    {
        BattleLogger.DisplayBattleLog = !BattleLogger.DisplayBattleLog;

        // Each call flips the flag and reports its new value.
        return "Battle log - " + BattleLogger.DisplayBattleLog;
    }

    public static object ReportLastLog(string[] args)
    {
        string title = "Last Log Bug(to title)";

        // Arguments are joined as in ReportLog, but underscores are never replaced here.
        if (args.Length > 1)
        {
            title = args[1] + " ";
            for (int j = 2; j < args.Length; j++)
            {
                title = title + args[j] + " ";
            }
        }

        // The attachment is the string stored under the LastLog PlayerPrefs key, which DeletePrefs
        // also removes.
        ReportSender.SendReport(title, "LastLog", PlayerPrefs.GetString("LastLog"), null, null, false);

        return "Reported";
    }

    public static object ZoomProgress(string[] args)
    {
        // The argument is read with float.Parse, so non-numeric text or a missing argument throws
        // instead of returning a message.
        CameraController.instance.SetZoomProgress(float.Parse(args[1]));
        return string.Empty;
    }

    public static object RandomError(string[] args)
    {
        // Time.time plus a random value between 0 and 100 make each logged error text distinct.
        Debug.LogError("RandomError"+Time.time+" "+Random.value*100);
        return string.Empty;
    }

	public static object DeletePrefs(string[] args)
	{
	    // Removes every PlayerPrefs key, including ForceQuality, SetSlot, Servers and LastLog used
	    // by other commands here.
	    PlayerPrefs.DeleteAll();
	    return "Player prefs deleted";
	}

    public static object Login(string[] args)
    {
        return "Logged";
    }

    public static object ForceCrash(string[] args)
    {
        Crashlytics.instance.ForceCrash();
        return "Crash!";
    }

    public static object MatchID(string[] args)
    {
        Debug.Log(ServiceManager.instance.GetCurrentMatchID());
        return "!";
    }

    public static object ShaderBenchmark(string[] args)
    {
        DebugConsole.IsOpen = false;

        GameObject[] gameObjects = FindObjectsOfType<GameObject>();
        for (int i = 0; i < gameObjects.Length; ++i)
        {
            // Every active GameObject is deactivated except those carrying a DebugConsole, so only
            // console objects stay active before the shaderBenchmark scene loads.
            if (gameObjects[i] != null && gameObjects[i].GetComponent<DebugConsole>() == null)
                gameObjects[i].SetActive(false);
        }

        Application.LoadLevel("shaderBenchmark");
        
        return "RunBenchmark";
    }

    public static object GPUTest(string[] args)
    {
        if (args.Length < 2)    return "No test id";

        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Renderer renderer = go.GetComponent<Renderer>();
        // The cube is placed 4 units along the main camera's forward axis from the camera
        // position, so it sits in front of the view.
        go.transform.position = Camera.main.transform.forward * 4 + Camera.main.transform.position;
        
        // Ids 0 to 8 each pick a debug shader by name; any other id leaves the cube with its
        // default material and logs a message. The argument text is returned in every case.
        int id = int.Parse(args[1]);
        if (id == 0)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestFragDiv0");
            renderer.material = new Material(shad);
        }
        else if (id == 1)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestVert0");
            renderer.material = new Material(shad);
        }
        else if (id == 2)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestW0Mul");
            renderer.material = new Material(shad);
        }
        else if (id == 3)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestW1Mulv2");
            renderer.material = new Material(shad);
        }
        else if (id == 4)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestW1Mulv3");
            renderer.material = new Material(shad);
        }
        else if (id == 5)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestW1Mulv4");
            renderer.material = new Material(shad);
        }
        else if (id == 6)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestReplaced0");
            renderer.material = new Material(shad);
        }
        else if (id == 7)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestReplaced1");
            renderer.material = new Material(shad);
        }
        else if (id == 8)
        {
            Shader shad = Shader.Find("Galmetec/Debug/TestReplaced2");
            renderer.material = new Material(shad);
        }
        else
        {
            Debug.Log("Bad ID of test");
        }

        return args[1];
    }

    public static object CurrentDPI(string[] args)
    {
        // LastDpi is the value QualityManager holds; Screen.dpi is what the device reports, so the
        // two can be compared.
        Debug.Log("DPI: " + QualityManager.LastDpi);
        Debug.Log("DeviceDPI: " + Screen.dpi);
        return string.Empty;
    }

    public static object CurrentResolution(string[] args)
    {
        Debug.Log(Screen.width + "x" + Screen.height);
        return string.Empty;
    }

    public static object SetDPI(string[] args)
    {
        int dpi = int.Parse(args[1]);

        QualityManager.instance.SetDpi(dpi);
        // After the DPI change the console is resized with the "normal" size argument.
        DebugConsole.instance.CMDSize(new string[] {"normal"});

        return "DPI changed!";
    }

    public static object ObjectBenchmark(string[] args)
    {
        DebugConsole.IsOpen = false;
        GameObject bm = new GameObject("Benchmark");
        // Each benchmark command closes the console and attaches its benchmark component to a new
        // GameObject named Benchmark.
        bm.AddComponent<ObjectBenchmark>();
        return "RunBenchmark";
    }

    public static object DPIBenchmark(string[] args)
    {
        DebugConsole.IsOpen = false;
        GameObject bm = new GameObject("Benchmark");
        bm.AddComponent<DpiBenchmark>();
        return "RunBenchmark";
    }

    public static object ComponentBenchmark(string[] args)
    {
        DebugConsole.IsOpen = false;
        GameObject bm = new GameObject("Benchmark");
        bm.AddComponent<ComponentBenchmark>();
        return "RunBenchmark";
    }

    public static object ClearComponents(string[] args)
    {
        // Ten passes over every MonoBehaviour; each destroys scripts on objects active in the
        // hierarchy, skipping any object that carries a DebugConsole so the console keeps working.
        for (int i = 0; i < 10; ++i)
        {
            MonoBehaviour[] monosArray = FindObjectsOfType<MonoBehaviour>();
            foreach (var mono in monosArray)
            {
                if (mono != null && mono.gameObject.activeInHierarchy && mono.GetComponent<DebugConsole>() == null)
                {
                    Destroy(mono);
                }
            }
        }

        return "Cleared";
    }

    public static object ScaleTextures(string[] args)
    {
        // Reading renderer.material gives each renderer its own material instance. Processed holds
        // each texture once, so a texture shared by many renderers is scaled once; a scale of 0.5
        // turns 1024x512 into 512x256.
        float scale = float.Parse(args[1]);
        Renderer[] renderers = FindObjectsOfType<Renderer>();

        List<Texture2D> Processed = new List<Texture2D>();
        List<Texture2D> ProcessedInstances = new List<Texture2D>();
        
        foreach (var renderer in renderers)
        {
            if (renderer.material.HasProperty("_MainTex"))
            {
                Texture2D texture = renderer.material.GetTexture("_MainTex") as Texture2D;
                if (texture != null && !Processed.Contains(texture))
                {
                    Processed.Add(texture);
                    try
                    {
                        TextureScale.Bilinear(texture, (int) (texture.width * scale), (int) (texture.height * scale));
                    }
                    catch (System.Exception e)
                    {
                        // If scaling in place throws, a copy is scaled and assigned to this
                        // renderer instead; the original goes into ProcessedInstances and is
                        // destroyed after the loop.
                        Debug.LogWarning(e);

                        try
                        {
                            Texture2D texInstance = (Texture2D)Instantiate(texture);
                            TextureScale.Bilinear(texInstance, (int) (texture.width * scale), (int) (texture.height * scale));
                            
                            renderer.material.SetTexture("_MainTex", texInstance);
                            ProcessedInstances.Add(texture);
                        }
                        catch (System.Exception ex)
                        {
                            Debug.LogWarning(ex);
                        }
                    }
                }
            }
        }

        foreach (var texture in ProcessedInstances)
        {
            Destroy(texture);
        }
        
        return "Scaled";
    }

    public static object StreamAdditionalMusic(string[] args)
    {
        // Spawns count emitters, each looping the menu or lobby theme with even odds in the music
        // category. startPlayPoint grows by 0.5 per index, so with count 3 the starts are 0, 0.5
        // and 1.
        int count = int.Parse(args[1]);
        for (int i = 0; i < count; ++i)
        {
            GameObject go = new GameObject("StreamMusic");
            var emiter = go.AddComponent<AudioEmitter>();
            emiter.m_PlayMode = AudioEmitter.PlayMode.Interrupt;
            var queen = GUIManager.instance.MenuLayout.AudioEvents.GetMusicAudioEvent(Random.value<0.5f?MusicAudioEventCode.MENU_THEME:MusicAudioEventCode.LOBBY_THEME);
            queen.m_Loop = true;
            queen.m_AudioCategory = AudioManager.instance.categoryMusic;
            emiter.startPlayPoint = 0.5f * i;
            emiter.Play(queen);
            
            Debug.Log("Play start time:"+emiter.audio.time);
        }

        return "Played";
    }

    public static object LoadScene(string[] args)
    {
        DebugConsole.IsOpen = false;

        GameObject[] gameObjects = FindObjectsOfType<GameObject>();
        for (int i = 0; i < gameObjects.Length; ++i)
        {
            // Every GameObject is scheduled for destruction one second later, then the scene named
            // in args[1] is loaded.
            if (gameObjects[i] != null)
                Destroy(gameObjects[i], 1);
        }

        Application.LoadLevel(args[1]);

        return "Loaded scene " + args[1];
    }

    public static object ForceQuality(string[] args)
    {
        // The integer is cast straight to Quality and stored under ForceQuality.
        int quality = int.Parse(args[1]);
        Quality buffer = (Quality) quality;

        PlayerPrefs.SetInt("ForceQuality", (int) buffer);

        // With -1 the cache is always cleaned; otherwise only when CalcAssetQuality of the forced
        // level differs from that of the current GameQuality, so a change within the same asset
        // tier keeps the cache.
        if (quality == -1)	Caching.CleanCache();
        else if (QualityManager.CalcAssetQuality(buffer) != QualityManager.CalcAssetQuality(QualityManager.instance.GameQuality))
            Caching.CleanCache();

        // ReComputeQuality runs after the pref is written; the message still asks for a restart.
        QualityManager.instance.ReComputeQuality();

        return "Forced quality " + buffer + " please restart application";
    }

    public static object SetTimeScale(string[] args)
    {
        float buffer;
        // No argument means 1. Values above 20 are capped at 20 and exactly 0 becomes 0.0001: "50"
        // gives 20, "0" gives 0.0001, "0.5" is kept.
        if (args.Length < 2)    buffer = 1;
        else buffer = float.Parse(args[1]);

        if (buffer > 20)    buffer = 20;
		else if (buffer == 0) buffer = 0.0001f;
		
        // In multiplayer the scale is broadcast first as Photon event 7: an outer Hashtable keyed
        // by byte 3 holds an inner one with the server time in milliseconds at key 0 and the scale
        // at key 1. The local Time.timeScale is set in both cases.
        if (NetworkManager.IsMultiplayer)
        {
	        Hashtable hash = new Hashtable {{0, NetworkManager.instance.ServerTimeInMilliSeconds}, {1, buffer}};
            Hashtable evHash = new Hashtable() { { (byte)3, hash } };
            NetworkManager.instance.photonInstance.loadBalancingPeer.OpRaiseEvent(7, evHash, true, 0);
        }
	
        Time.timeScale = buffer;

        return "TimeScale set to " + buffer;
    }

	public static object SetSlot(string[] args)
	{
	    // No argument deletes the SetSlot pref; otherwise the value is clamped to 0..5, so 9
	    // stores 5 and -2 stores 0.
	    if (args.Length < 2)
	    {
            PlayerPrefs.DeleteKey("SetSlot");
	        return "Slot deleted";
	    }

	    int buffer = int.Parse(args[1]);
        if (buffer > 5) buffer = 5;
        else if (buffer < 0) buffer = 0;

        PlayerPrefs.SetInt("SetSlot", buffer);

        return "Slot set to " + buffer;
	}

	public static object SetServers(string[] args)
	{
		// No argument removes the Servers pref and with it the custom server choice.
		if (args.Length < 2)
		{
			PlayerPrefs.DeleteKey("Servers");
			return "Custom servers deleted";
		}

		// The name is looked up lower-cased in matchmakingAdresses, but args[1] is stored exactly
		// as typed.
		if(NetworkManager.matchmakingAdresses.ContainsKey(args[1].ToLowerInvariant()))
		{
			PlayerPrefs.SetString("Servers", args[1]);
			return "Servers set to " + args[1]+", please restart app";
		}
		else
		{
			return "No servers with name " + args[1];
		}
	}

    public static object Remove(string[] args)
    {
        if (args.Length == 1) return "You need second argument <sounds,animations,textures,meshes>";

        // Every argument, args[0] included, is matched by substring, so plural words work:
        // "meshes" hits "mesh", "sounds" hits "sound", "animations" hits "anim". Several
        // categories can be named in one call, and "material" is also accepted.
        for (int i=0;i<args.Length;i++)
        {
            if (args[i].Contains("mesh"))
            {
                // Meshes are freed at once with DestroyImmediate, first through mesh filters, then
                // through skinned renderers' shared meshes.
                MeshFilter[] filters = FindObjectsOfType<MeshFilter>();
                for (int j = 0; j < filters.Length; ++j)
                {
                    if (filters[j] != null && filters[j].mesh != null)
                        DestroyImmediate(filters[j].mesh);
                }

                SkinnedMeshRenderer[] renderer = FindObjectsOfType<SkinnedMeshRenderer>();
                for (int j = 0; j < renderer.Length; ++j)
                {
                    if (renderer[j] != null && renderer[j].sharedMesh != null)
                        DestroyImmediate(renderer[j].sharedMesh);
                }
            }

            if (args[i].Contains("texture"))
            {
                // The texture pass destroys every loaded Texture2D, then every Material together
                // with its _MainTex texture.
                Texture2D[] textures = FindObjectsOfType<Texture2D>();
                for (int j = 0; j < textures.Length; ++j)
                {
                    if (textures[j] != null)
                        DestroyImmediate(textures[j]);
                }

                Material[] materials = FindObjectsOfType<Material>();
                for (int j = 0; j < materials.Length; ++j)
                {
                    if (materials[j] != null)
                    {
                        if(materials[j].HasProperty("_MainTex"))
                        {
                            Texture tex = materials[j].GetTexture("_MainTex");
                            if (tex != null) DestroyImmediate(tex);
                        }
                        DestroyImmediate(materials[j]);
                    }
                }
            }

            if (args[i].Contains("sound") || args[i].Contains("audio"))
            {
                AudioClip[] clips = FindObjectsOfType<AudioClip>();
                for (int j = 0; j < clips.Length; ++j)
                {
                    if (clips[j] != null)
                        DestroyImmediate(clips[j]);
                }
            }

            if (args[i].Contains("material"))
            {
                Renderer[] renderer = FindObjectsOfType<Renderer>();
                for (int j = 0; j < renderer.Length; ++j)
                {
                    if (renderer[j] != null && renderer[j].material != null)
                        DestroyImmediate(renderer[j].material);
                }
            }

            if (args[i].Contains("anim"))
            {
                Animator[] animators = FindObjectsOfType<Animator>();
                for (int j = 0; j < animators.Length; ++j)
                {
                    if (animators[j] != null)
                        DestroyImmediate(animators[j]);
                }

                RuntimeAnimatorController[] controllers = FindObjectsOfType<RuntimeAnimatorController>();
                for (int j = 0; j < controllers.Length; ++j)
                {
                    if (controllers[j] != null)
                        DestroyImmediate(controllers[j]);
                }
            }
        }

        // After the passes, unused assets are unloaded and a managed garbage collection is forced.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        return "Removed";
    }

    public static object HUDUnitsZTest(string[] args)
    {
        DebugConsole.IsOpen = false;

        _GUI._Daikon.Item.HeroHUDItem[] items = FindObjectsOfType<_GUI._Daikon.Item.HeroHUDItem>();

        foreach (var item in items)
        {
            // TestZOrder runs on every HeroHUDItem found in the scene, after the console is
            // closed.
            item.TestZOrder();
        }

        return "HUDUnitsZTest Start";
    }

    public static object SetResolution(string[] args)
    {
        int width = int.Parse(args[1]);
        int height = int.Parse(args[2]);

        // args[1] is the width and args[2] the height; true requests fullscreen.
        Screen.SetResolution(width, height, true);

        return "set " + width + " x " + height;
    }

    public static object DataPath(string[] args)
    {
        
        return Application.dataPath;
    }

    public static object PersistDataPath(string[] args)
    {
        return Application.persistentDataPath;
    }

    public static object CachePath(string[] args)
    {
        return Application.temporaryCachePath;
    }

    public static object AllPaths(string[] args)
    {
        // Unlike the single-path commands, this also logs streamingAssetsPath.
        Debug.Log("dataPath: " + Application.dataPath);
        Debug.Log("persistentDataPath: " + Application.persistentDataPath);
        Debug.Log("temporaryCachePath: " + Application.temporaryCachePath);
        Debug.Log("streamingAssetsPath: " + Application.streamingAssetsPath);

        return string.Empty;
    }

    public static object GetFreeRAM(string[] args)
    {
        // The CheckDriveSpace value is returned as text, with no unit added.
        return CheckDriveSpace.GetFreeRam().ToString();
    }

    public static object GetUsedRAM(string[] args)
    {
        return CheckDriveSpace.GetMemoryUsedByProcess().ToString();
    }

    public static object UnlockCharacters(string[] args)
    {
        return "characters unlocked";
    }

	public static object EnableCharacter(string[] args)
	{

		return string.Empty;
	}

    /// <summary>
    /// Quits, then launches the same process's executable again.
    /// </summary>
    public static object Restart(string[] args)
    {
        Process proc = Process.GetCurrentProcess();
        Debug.Log("Process info: " + proc.ProcessName + " " + proc.StartInfo.FileName);

        Application.Quit();

        // The relaunch path comes from MainModule.FileName; StartInfo.FileName is only logged
        // above.
        Process.Start(proc.MainModule.FileName);

        return "Restarting...";
    }

    public static object ProcessInfo(string[] args)
    {
        Process proc = Process.GetCurrentProcess();
        Debug.Log("Process info: "
            + proc.ProcessName + " "
            + proc.StartInfo.FileName + " "
            + proc.StartInfo.Arguments + " "
            + proc.MachineName + " "
            + proc.StartInfo.Domain);

        return string.Empty;
    }

    public static object StartProcess(string[] args)
    {
        Process.Start(args[1]);
        return "Starting...";
    }

    internal static object CheckCashParse(string[] args)
    {
        string currency = string.Empty;

        // ParseFloatFromCashString returns the number and hands back the currency through the out
        // parameter; spaces are stripped from the currency before it is logged.
        Debug.Log("Value:" + PageBuy.ParseFloatFromCashString(args[1], out currency));
        Debug.Log("Currency: "+currency.Replace(" ", string.Empty));

        return string.Empty;
    }

    internal static object GAClientID(string[] args)
    {
        return AnalyticsManager.instance.Gua.clientID;
    }

    public static object GASendReferrer(string[] args)
    {
        // args[1] is passed as the referrer value.
        AnalyticsManager.instance.SendReferrer(args[1]);

        return "Send";
    }

    public static object GAGetReferrer(string[] args)
    {
        Debug.Log("Last referrer send: "+AnalyticsManager.instance.LastReferrerSend);
        Debug.Log(AnalyticsManager.instance.ReferrerInfo);

        return AnalyticsManager.instance.ReferrerInfo;
    }

    public static object GameAnalyticsSendCustomEvent(string[] args)
    {
        // Sends a custom event named by args[1] with a value of 0.
        AnalyticsManager.instance.SendCustomGameAnalyticsEvent(args[1], 0f);

        return "Send to gameAnalytics: " + args[1];
    }
    
    public static object NullTest(string[] args)
    {
        // obj is always null, so reading Winner throws NullReferenceException out of the command
        // and the return is never reached; NullTest2 catches the same exception and returns
        // normally.
        GameManager obj = null;
        Debug.LogError(obj.Winner);
        return "test success";
    } 
    
    public static object NullTest2(string[] args)
    {
        GameManager obj = null;
        try
        {
            Debug.LogError(obj.Winner);
        }
        catch
        {
            Debug.Log("Null was cacthed properly");
        }
        return "test success";
    }

    public static object Vibrate(string[] args)
    {
        Handheld.Vibrate();
        return "Vibrating";
    }

    public static object SetVibrationMode(string[] args)
    {
        // The integer is cast directly to VibrationMode and stored on the manager.
        var mode = (VibrationMode)int.Parse(args[1]);
        VibrationManager.instance.VibratingMode = mode;
        return "Set vibration mode to " + mode;
    }

    public static object GetVibrationMode(string[] args)
    {
        Debug.Log(VibrationManager.instance.VibratingMode);
        return "Vibration mode is " + VibrationManager.instance.VibratingMode;
    }

    public static object TestLocalNotification(string[] args)
    {
        if (args.Length == 1) return "You need second argument <seconds>";

        int buffer = 0;
        if (!int.TryParse(args[1], out buffer))
        {
            Debug.LogWarning("Unable to parse " + args[1]);
            return "Failed to create a notification";
        }

        // The parsed number is passed to the scheduler as the delay; the usage text names it
        // seconds.
        NotificationManager.instance.ScheduleTestNotification(buffer);

        return "Scheduled notification in " + buffer + " seconds";
    }

    public static object TestLocalNotificationWithText(string[] args)
    {
        if (args.Length == 1) return "You need second argument <text>";

        NotificationManager.instance.ScheduleTestNotification(args[1]);

        return "Scheduled notification in 5 seconds";
    }

    public static object TestLocalDailyNotification(string[] args)
    {
        if (args.Length == 1) return "You need second argument <hour>";

        int buffer = 0;
        if (!int.TryParse(args[1], out buffer))
        {
            Debug.LogWarning("Unable to parse " + args[1]);
            return "Failed to create a notification";
        }

        // The parsed hour goes to ScheduleTestDailyNotification with false as its second argument.
        NotificationManager.instance.ScheduleTestDailyNotification(buffer, false);

        return "Scheduled notification at " + buffer;
    }
    
    public static object SetDBHeroesLevels(string[] args)
    {
        if (args.Length == 1) return "You need second argument <level>";

        int level = int.Parse(args[1]);
        // ChangedUsersLevels is the completion callback and only logs.
        ServiceManager.instance.SetHeroesLevels(ChangedUsersLevels, level);

        return "Set " + level;
    }

    static void ChangedUsersLevels(object obj, AsyncTask task)
    {
        Debug.Log("Changed Users Levels");
    }

    /// <summary>
    /// With no argument, lists every category. Otherwise it adds the logged-in user the items of
    /// the first EquipmentItemType whose lower-cased name contains the argument, so "wea" matches
    /// any type containing "wea", and returns it. With no match it returns None.
    /// </summary>
    public static object AddDBItems(string[] args)
    {
        if (args.Length == 1)
        {
            PrintDBItemCategories();
            return "You need second argument <category>";
        }

        // Matching ignores case because both the argument and each enum name are lower-cased.
        var categoryName = args[1].ToLower();
        EquipmentItemType category = EquipmentItemType.None;
        foreach (var value in Enum.GetValues(typeof(EquipmentItemType)))
        {
            EquipmentItemType equipType = (EquipmentItemType)value;
            if (equipType.ToString().ToLower().Contains(categoryName))
            {
                category = equipType;
                break;
            }
        }
        // The request is sent even when nothing matched, with category still None;
        // OnItemsFromCategoryAddCallback only logs.
        ServiceManager.instance.AddItemsFromCategory(ServiceManager.User.UserId, category, OnItemsFromCategoryAddCallback);

        return category.ToString();
    }

    static void PrintDBItemCategories()
    {
        foreach (var eq in Enum.GetValues(typeof(EquipmentItemType)))
        {
            Debug.Log(eq);
        }
    }

    static void OnItemsFromCategoryAddCallback(object arg1, AsyncTask arg2)
    {
        Debug.Log("Added items");
    }

    public static object XmppDebug(string[] args)
    {
        // Flips the debug GUI flag and returns its new value.
        XmppClient.instance._debugGUI = !XmppClient.instance._debugGUI;
        
        return XmppClient.instance._debugGUI;
    }

    /// <summary>
    /// The local hero's controller is cast to HeroMasterController, so any other controller type
    /// throws InvalidCastException.
    /// </summary>
    public static object PrintSkillQueue(string[] args) {
		((HeroMasterController)PlayerManager.instance.LocalHero.Controller).SkillController.PrintQueue();
		return string.Empty;
	}
}
