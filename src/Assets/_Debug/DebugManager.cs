/*
 * Keeps a global table of boolean debug flags and a logging pipeline for the game. Start fills the
 * flags with defaults, adjusts some by build stage, and registers console commands; the enable and
 * disable commands change flags, run side effects and, in multiplayer, send the command on to the
 * master client. Log adds a timestamp and the game time to each message. Main-thread messages go
 * straight to the Unity console; messages from other threads wait in a foreground queue until
 * Update prints them. Metrics go through a background queue that UpdateBgLogs writes to files on
 * disk. Until Start has run, IsMainThread is false, so every Log call is queued.
 */
#define DEBUG_CONSOLE
#define DEBUG_LOG

using System;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using System.Threading;




using Assets._Controller;
using _GUI._Daikon.HUD;
using Assets._Manager;
using UnityEngine;


using System.Diagnostics;

using Debug = UnityEngine.Debug;

using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets.game;

using Assets._Others.Tools;





using MatchmakingClient;


using Assets._Network;
using Assets._Network.Codes;

using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.Logging;

using Assets._Others;

namespace Assets._Debug {
    /// <summary>
    /// A MonoBehaviour so that Start and Update run on Unity's main thread. Almost all state is
    /// static, so the first instance's Start initializes it and any later instance's Start returns
    /// at once.
    /// </summary>
    class DebugManager : MonoBehaviour {
        //§fields
        #region fields
        public const float MetricMultiplier = 1f; 
        /// <summary>
        /// Indexing by DebugOption reads and writes the static array inside DebugOptions, so every
        /// DebugOptions instance sees the same flags.
        /// </summary>
        public static DebugOptions options = new DebugOptions();
        /// <summary>
        /// Set as the last step of Start. It makes Start run only once and gates IsMainThread.
        /// </summary>
        static bool isInited = false;

        /// <summary>
        /// Bounded to 30 entries. Filled by AddBgLog, mainly with metrics, and emptied by
        /// UpdateBgLogs, which writes each entry to a file.
        /// </summary>
        static BlockingQueue<LogMessage> logs_bg = new BlockingQueue<LogMessage>(30);
        /// <summary>
        /// Bounded to 30 entries. Filled by Log when it is called off the main thread, and emptied
        /// by Update on the main thread.
        /// </summary>
        static BlockingQueue<LogMessage> logs_fg = new BlockingQueue<LogMessage>(30);

        /// <summary>
        /// Path of the non-metric log file, built on the first write and then reused, so one
        /// process writes to one file unless GameId renames it.
        /// </summary>
        static string headlessLogs = null;

        /// <summary>
        /// -1 means no game id yet. Once it is set, LogToFile adds the id to the log file name.
        /// </summary>
        static long _gameId = -1;
        /// <summary>
        /// Guards _gameId, because LogToFile reads it on the background logging thread while other
        /// threads may set it.
        /// </summary>
        static object _datalock = new object();
        #endregion

        #region Main Thread
        /// <summary>
        /// Recorded in Start, so the thread that ran Start counts as the main thread.
        /// </summary>
        static Thread mainThread;
        /// <summary>
        /// Returns false until Start has finished, so early log calls are queued instead of reading
        /// game state.
        /// </summary>
        public static bool IsMainThread => isInited && mainThread.Equals(Thread.CurrentThread);
        #endregion

        public static long GameId {
            get { lock (_datalock) { return _gameId; } }
            set { lock (_datalock) { _gameId = value; } }
        }

        /// <summary>
        /// Sets the flag defaults, then applies the stage overrides, then sets the remaining flags,
        /// registers the commands and records the main thread, in that order. The stage checks come
        /// after the list so that they win over it.
        /// </summary>
        public void Start() {
            if (isInited)
                return;

            options[DebugOption.avoid] = true;
            options[DebugOption.qtree] = true;			// quadtree cell outlines and rects
            options[DebugOption.network] = true;         // network activity
            options[DebugOption.react] = true;			// when minions can react to hostiles spawned
            options[DebugOption.minions] = true;         // minions appear on lobby screen
            options[DebugOption.spawn] = true;			// spawn effects
            options[DebugOption.search] = true;			// search effects. makes ai run very slowly for minions
            options[DebugOption.path] = true;			// show pathfinding points of all minions - this is very expensive if there are many minions
            options[DebugOption.fow] = true;				// fog of war
            options[DebugOption.offroad] = false;			// whether we can walk offroad
            options[DebugOption.minimap] = true;			// show minimap
            options[DebugOption.pos] = true;             // show y-position lines on minions
            options[DebugOption.turnold] = true;			// turn like 5.0
            options[DebugOption.avfix] = true;			// avoidance fixes
            options[DebugOption.trees] = true;				// tree colliders
            options[DebugOption.hud] = true;				// all things hud (gold, exp, abilities, etc)
            options[DebugOption.attack] = true;			// entities attack
            options[DebugOption.score] = true;			// score screen after match is done
            options[DebugOption.ghost] = false;			// make our hero unhittable
            options[DebugOption.back] = false;			// always go back to base when you die rather playing ghost
            options[DebugOption.master] = false;         // allow master functions
            options[DebugOption.lowq] = false;         // low quality settings
            options[DebugOption.shopdebug] = false;
            options[DebugOption.fowdebug] = false;
            options[DebugOption.netstat] = false;         // show network stat stats and graph
            options[DebugOption.bugreport] = true;		// IOS bug report button
            options[DebugOption.joyfix] = false;          // IOS joystick fix
            options[DebugOption.netusage] = false;         // IOS network usage logger
            options[DebugOption.pathlog] = false;         // Log all the path instances when something is moving
            options[DebugOption.bots] = true;             // Add bots to battlegoups/match
            options[DebugOption.ioscrash1] = true;
            options[DebugOption.ioscrash2] = true;
            options[DebugOption.ioscrash3] = true;
            options[DebugOption.hiqlobby] = true;         // Write HI QUALITY in the lobby

            // Whatever the list above says, STABLE builds force netstat off, and PRODUCTION builds
            // force both netstat and bugreport off.
            if (Singleton<BuildInfo>.instance.stage == Stage.STABLE) {
                options[DebugOption.netstat] = false;
            }else if (Singleton<BuildInfo>.instance.stage == Stage.PRODUCTION) {
                options[DebugOption.netstat] = false;
                options[DebugOption.bugreport] = false;
            }

            options[DebugOption.inappf] = true;
            options[DebugOption.inappff] = false;
            options[DebugOption.botskins] = false;
            options[DebugOption.guicut] = true;
            options[DebugOption.testroom] = false;

            // Handlers registered as remote (Enable, Disable and the three game cheats) receive a
            // HeroMasterController along with the arguments. "dis" and "en" are short aliases for
            // the same two handlers.
            DebugConsole.RegisterRemoteCommand("disable", Disable);
            DebugConsole.RegisterRemoteCommand("enable", Enable);
            DebugConsole.RegisterRemoteCommand("dis", Disable);
            DebugConsole.RegisterRemoteCommand("en", Enable);
            DebugConsole.RegisterCommand("destroy", Destroy);
            DebugConsole.RegisterCommand("info", Info);
            DebugConsole.RegisterCommand("options", Options);
            DebugConsole.RegisterCommand("server", SetServer);
            DebugConsole.RegisterCommand("lan", SetServerToLan);
            DebugConsole.RegisterCommand("entities", ListEntities);
            DebugConsole.RegisterCommand("roomlist", ListRooms);
            DebugConsole.RegisterCommand("inventories", ListInventories);
            DebugConsole.RegisterCommand("strong", Strong);
            DebugConsole.RegisterCommand("mm", MMParams);
            DebugConsole.RegisterRemoteCommand("WinGame", ConsoleCommands.WinGame);
            DebugConsole.RegisterRemoteCommand("LoseGame", ConsoleCommands.LoseGame);
            DebugConsole.RegisterRemoteCommand("SetMoney", ConsoleCommands.SetMoney);
            DebugConsole.RegisterCommand("RemoveColliders", ConsoleCommands.RemoveColliders);
            DebugConsole.RegisterCommand("DrawRange", ConsoleCommands.DrawRange);
            DebugConsole.RegisterCommand("PrintCameraRatios", ConsoleCommands.PrintCameraRatios);
            DebugConsole.RegisterCommand("PrintResolutions", ConsoleCommands.PrintResolutions);
            DebugConsole.RegisterCommand("FindInRange", ConsoleCommands.FindInRange);
            DebugConsole.RegisterCommand("ZoomProgress", ConsoleCommands.ZoomProgress);
            DebugConsole.RegisterCommand("RandomError", ConsoleCommands.RandomError);
            DebugConsole.RegisterCommand("DeletePrefs", ConsoleCommands.DeletePrefs);
            DebugConsole.RegisterCommand("Login", ConsoleCommands.Login);
            DebugConsole.RegisterCommand("ForceCrash", ConsoleCommands.ForceCrash);
            DebugConsole.RegisterCommand("ShaderBenchmark", ConsoleCommands.ShaderBenchmark);
            DebugConsole.RegisterCommand("GPUTest", ConsoleCommands.GPUTest);
            DebugConsole.RegisterCommand("CurrentDPI", ConsoleCommands.CurrentDPI);
            DebugConsole.RegisterCommand("CurrentResolution", ConsoleCommands.CurrentResolution);
            DebugConsole.RegisterCommand("SetDPI", ConsoleCommands.SetDPI);
            DebugConsole.RegisterCommand("ObjectBenchmark", ConsoleCommands.ObjectBenchmark);
            DebugConsole.RegisterCommand("DPIBenchmark", ConsoleCommands.DPIBenchmark);
            DebugConsole.RegisterCommand("ComponentBenchmark", ConsoleCommands.ComponentBenchmark);
            DebugConsole.RegisterCommand("ClearComponents", ConsoleCommands.ClearComponents);
            DebugConsole.RegisterCommand("ScaleTextures", ConsoleCommands.ScaleTextures);
            DebugConsole.RegisterCommand("StreamAdditionalMusic", ConsoleCommands.StreamAdditionalMusic);
            DebugConsole.RegisterCommand("LoadScene", ConsoleCommands.LoadScene);
            DebugConsole.RegisterCommand("ForceQuality", ConsoleCommands.ForceQuality);
            DebugConsole.RegisterCommand("SetTimeScale", ConsoleCommands.SetTimeScale);
            DebugConsole.RegisterCommand("SetSlot", ConsoleCommands.SetSlot);
            DebugConsole.RegisterCommand("SetServers", ConsoleCommands.SetServers);
            DebugConsole.RegisterCommand("Remove", ConsoleCommands.Remove);
            DebugConsole.RegisterCommand("HUDUnitsZTest", ConsoleCommands.HUDUnitsZTest);
            DebugConsole.RegisterCommand("SetResolution", ConsoleCommands.SetResolution);
            DebugConsole.RegisterCommand("DataPath", ConsoleCommands.DataPath);
            DebugConsole.RegisterCommand("PersistDataPath", ConsoleCommands.PersistDataPath);
            DebugConsole.RegisterCommand("CachePath", ConsoleCommands.CachePath);
            DebugConsole.RegisterCommand("AllPaths", ConsoleCommands.AllPaths);
            DebugConsole.RegisterCommand("GetFreeRAM", ConsoleCommands.GetFreeRAM);
            DebugConsole.RegisterCommand("GetUsedRAM", ConsoleCommands.GetUsedRAM);
            DebugConsole.RegisterCommand("UnlockCharacters", ConsoleCommands.UnlockCharacters);
            DebugConsole.RegisterCommand("EnableCharacter", ConsoleCommands.EnableCharacter);
            DebugConsole.RegisterCommand("Restart", ConsoleCommands.Restart);
            DebugConsole.RegisterCommand("ProcessInfo", ConsoleCommands.ProcessInfo);
            DebugConsole.RegisterCommand("StartProcess", ConsoleCommands.StartProcess);
            DebugConsole.RegisterCommand("CheckCashParse", ConsoleCommands.CheckCashParse);
            DebugConsole.RegisterCommand("GAClientID", ConsoleCommands.GAClientID);
            DebugConsole.RegisterCommand("GASendReferrer", ConsoleCommands.GASendReferrer);
            DebugConsole.RegisterCommand("GAGetReferrer", ConsoleCommands.GAGetReferrer);
            DebugConsole.RegisterCommand("GameAnalyticsSendCustomEvent", ConsoleCommands.GameAnalyticsSendCustomEvent);
            DebugConsole.RegisterCommand("NullTest", ConsoleCommands.NullTest);
            DebugConsole.RegisterCommand("NullTest2", ConsoleCommands.NullTest2);
            DebugConsole.RegisterCommand("Vibrate", ConsoleCommands.Vibrate);
            DebugConsole.RegisterCommand("SetVibrationMode", ConsoleCommands.SetVibrationMode);
            DebugConsole.RegisterCommand("GetVibrationMode", ConsoleCommands.GetVibrationMode);
            DebugConsole.RegisterCommand("TestLocalNotification", ConsoleCommands.TestLocalNotification);
            DebugConsole.RegisterCommand("TestLocalNotificationWithText", ConsoleCommands.TestLocalNotificationWithText);
            DebugConsole.RegisterCommand("TestLocalDailyNotification", ConsoleCommands.TestLocalDailyNotification);
            DebugConsole.RegisterCommand("SetDBHeroesLevels", ConsoleCommands.SetDBHeroesLevels);
            DebugConsole.RegisterCommand("AddDBItems", ConsoleCommands.AddDBItems);
            DebugConsole.RegisterCommand("XmppDebug", ConsoleCommands.XmppDebug);
            DebugConsole.RegisterCommand("PrintSkillQueue", ConsoleCommands.PrintSkillQueue);

            // The thread is stored before isInited is set, so IsMainThread never compares against
            // a missing thread.
            mainThread = Thread.CurrentThread;

            isInited = true;
        }

        /// <summary>
        /// args[0] is the command name. "mm 3" calls SetDevParams(3), and int.Parse throws if the
        /// argument is not an integer. With no argument it still replies "sent" but calls nothing.
        /// </summary>
        static object MMParams(string[] args) {
            if (args.Length > 1) {
                QuickGameClient.Instance.SetDevParams(int.Parse(args[1]));
            }

            return "sent";
        }

        /// <summary>
        /// The event is static and would keep its handlers after this component is gone, so all
        /// subscribers are dropped here.
        /// </summary>
        void OnDestroy() {
            onOptionChange = null;
        }

        /// <summary>
        /// The backing array has 128 slots, so every DebugOption value cast to int must be below
        /// 128.
        /// </summary>
        public class DebugOptions {
            public static bool[] options = new bool[128];
            public bool this[DebugOption pos] { get { return options[(int)pos]; } set { options[(int)pos]=value; } }
        }

        /// <summary>
        /// Shadows UnityEngine.LogType inside this class. UnityLog prints only Log, Warning and
        /// Error as such; Metric is meant for the file path through AddBgLog.
        /// </summary>
        public enum LogType {
            Error = 0,
            Assert = 1,
            Warning = 2,
            Log = 3,
            Exception = 4,
            Metric = 5,
        }

        #region netstat
        /// <summary>
        /// The count only raises the flag: after the sixth click (a value above 5) netstat turns
        /// on, and nothing here turns it off again.
        /// </summary>
        static int _netstatClick = 0;
        public static int NetstatClickCount {
            get { return _netstatClick; }
            set {
                _netstatClick = value;
                if (_netstatClick > 5) {
                    options[DebugOption.netstat] = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// In multiplayer, packs the local hero's id (-1 if there is no hero), the Cheat action and
        /// the raw arguments, and sends them to the master client only. Otherwise the command runs
        /// here with the local hero's controller. The 'as' cast yields null when that controller is
        /// not a HeroMasterController, and the command then runs without one.
        /// </summary>
        public static object RemoteCommand(string[] args) {
            if (Singleton<NetworkManager>.instance.isMultiplayer) {
                Hashtable commands = new Hashtable();
                commands[DebugProperty.ID] = Singleton<PlayerManager>.instance.LocalHero == null ? -1 : Singleton<PlayerManager>.instance.LocalHero.Id;
                commands[DebugProperty.Action] = DebugAction.Cheat;
                commands[DebugProperty.Arguments] = args;

                Singleton<NetworkManager>.instance.SendDebugCommands(commands, true, 2, ExitGames.Client.Photon.Lite.ReceiverGroup.MasterClient);
                return "sent";
            } else {
                if (Singleton<PlayerManager>.instance.LocalHero == null) {
                    return "no localhero";
                } else {
                    RunRemoteCommand(args, Singleton<PlayerManager>.instance.LocalHero.Controller as HeroMasterController);
                    return "local execution";
                }
            }
        }

        /// <summary>
        /// Joins the arguments back with spaces and runs the line through the console with the
        /// given controller. In multiplayer, the console's last output is sent to the other clients
        /// as a ConsoleLog, so the sender sees the result.
        /// </summary>
        public static void RunRemoteCommand(string[] args, HeroMasterController controller) {
            DebugConsole.Execute(string.Join(" ", args), controller);
            if (Singleton<NetworkManager>.instance.isMultiplayer) {
                Hashtable commands = new Hashtable();
                commands[DebugProperty.ID] = controller == null ? -1 : controller.Entity.Id;
                commands[DebugProperty.Action] = DebugAction.ConsoleLog;
                commands[DebugProperty.Message] = DebugConsole.LastLogMessage().Trim();
                Singleton<NetworkManager>.instance.SendDebugCommands(commands, true, 1, ExitGames.Client.Photon.Lite.ReceiverGroup.Others);
            }
        }

        /// <summary>
        /// Raised once per ChangeOption call that changed at least one flag, after all flags and
        /// side effects have been applied.
        /// </summary>
        public static event Action onOptionChange;

        #region console commands
        static object DisplayMatchID(string[] args) {
            Log(string.Empty + PersistentSingleton<ServiceManager>.instance.GetCurrentMatchID(), null);
            return "currentMatchID^";
        }

        /// <summary>
        /// args[1] is the entity id, and Convert.ToInt32 throws when it is missing or not a number.
        /// The entity gets two boosts, Armor and MagicResist, each built with 1000000 as its fourth
        /// argument.
        /// </summary>
        static object Strong(string[] args) {
            int id = Convert.ToInt32(args[1]);
            IEntityController ctrl = Singleton<EntityManager>.instance.GetController(id);
            IAttackerControllable entity = (IAttackerControllable)ctrl.Entity;
            List<EntityBoost> nextBoost = new List<EntityBoost> {
                new EntityBoost(1f, true, BoostType.Armor, 1000000f, entity),
                new EntityBoost(1f, true, BoostType.MagicResist, 1000000f, entity),
            };
            ctrl.HandleEntityBoosts(nextBoost);
            return "Entity: " + ((IEntityControllable)entity).ToString() + " is strong!";
        }

        /// <summary>
        /// Points both the master server and the quick-game client at fixed LAN addresses; the two
        /// addresses use different ports.
        /// </summary>
        static object SetServerToLan(string[] args) {
            Singleton<NetworkManager>.instance.MasterServerAdress = "192.168.1.55:5055";
            QuickGameClient.serverAddress = "192.168.1.55:5005";
            return "Local Photon server selected";
        }

        /// <summary>
        /// One line per entity, using each entity's ToString.
        /// </summary>
        static object ListEntities(string[] args) {
            StringBuilder sb = new StringBuilder();

            IEnumerable<Entity> all = Singleton<EntityManager>.instance.GetAllEntities();
            foreach (Entity curr in all) {
                sb.AppendLine(curr.ToString());
            }

            return sb.ToString();
        }
        static object ListRooms(string[] args) {
            return "deprecated";
        }
        /// <summary>
        /// Covers only Hero-type entities and writes one "hero: inventory" line each.
        /// </summary>
        static object ListInventories(string[] args) {
            StringBuilder sb = new StringBuilder();

            IEnumerable<IHeroControllable> all = Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero).Cast<IHeroControllable>();
            foreach (IHeroControllable hero in all) {
                sb.AppendLine(((IEntityControllable)hero).ToString() + ": " + hero.ConsumableInventory);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Every argument after the command name is joined with spaces, so names that contain
        /// spaces work. An exact GameObject.Find match is tried first. Failing that, every
        /// Transform is searched by case-insensitive substring. If exactly one matches, it is
        /// destroyed. If none match, an error text is returned. If several match, for example
        /// "tower" matching both Tower_1 and TowerBase, their names are logged and nothing is
        /// destroyed.
        /// </summary>
        static object Destroy(string[] args) {
            if (args.Length < 2)
                return "nothing done!";

            string[] subsetArgs = new string[args.Length - 1];
            Array.Copy(args, 1, subsetArgs, 0, subsetArgs.Length);

            string name = string.Join(" ", subsetArgs);
            GameObject obj = GameObject.Find(name);

            // Unity's bool conversion is false both for null and for an already destroyed object.
            if (obj) {
                // A GameObject argument makes this resolve to UnityEngine.Object.Destroy, not to
                // this string[] command handler.
                Destroy(obj);
                return name + " destroyed!";
            } else {
                List<Transform> results = new List<Transform>();
                Transform[] ts = FindObjectsOfType<Transform>();
                foreach (Transform current in ts) {
                    if (current.name.ToLower().Contains(name.ToLower()))
                        results.Add(current);
                }

                if (results.Count == 1) {
                    Destroy(results[0].gameObject);
                    return "Destroying " + results[0].name;
                } else {
                    if (results.Count == 0) {
                        return "Unable to find " + name;
                    } else {
                        Debug.Log("Matched: ");
                        foreach (Transform current in results) {
                            Debug.Log(" " + current.name);
                        }
                        return "";
                    }
                }
            }
        }
        static object SetServer(string[] args) {
            StringBuilder sb = new StringBuilder();

            sb.Append("not available in PRODUCTION");

            return sb;
        }
        /// <summary>
        /// Lists every DebugOption name with its current flag, one per line. The StringBuilder
        /// itself is returned as the reply.
        /// </summary>
        static object Options(string[] args) {
            StringBuilder builder = new StringBuilder();

            foreach (DebugOption option in Enum.GetValues(typeof(DebugOption)).Cast<DebugOption>()) {
                builder.Append(Enum.GetName(typeof(DebugOption), option)).Append(": ").AppendLine(options[option].ToString());
            }

            return builder;
        }
        /// <summary>
        /// Reports whether networking is on and whether this client is the game master.
        /// </summary>
        static object Info(string[] args) {
            StringBuilder builder = new StringBuilder();
            builder.Append("is multiplayer: ").AppendLine(Singleton<NetworkManager>.instance.isMultiplayer.ToString());
            builder.Append("is master: ").AppendLine(NetworkManager.IsGameMaster.ToString());
            return builder;
        }

        /// <summary>
        /// Moves the camera to look at a fixed far point.
        /// </summary>
        static void OffRoad() {
            Vector3 xyz = new Vector3(1000, 1000, 1000);
            Singleton<CameraController>.instance.LookAtPoint(xyz);
        }

        /// <summary>
        /// args[0] is the command word. A null array or a bare "enable" returns a usage line
        /// listing every DebugOption name, separated by "|".
        /// </summary>
        static object Enable(string[] args, HeroMasterController controller) {
            if (args == null || args.Count() == 1) {
                return "Usage: enable [" + string.Join("|", Enum.GetValues(typeof(DebugOption)).Cast<DebugOption>().Select(s => s.ToString()).ToArray()) + "]";
            }

            return ChangeOption(args, true, controller);
        }
        static object Disable(string[] args, HeroMasterController controller) {
            if (args == null || args.Count() == 1) {
                return "Usage: disable [" + string.Join("|", Enum.GetValues(typeof(DebugOption)).Cast<DebugOption>().Select(s => s.ToString()).ToArray()) + "]";
            }
            return ChangeOption(args, false, controller);
        }
        static object ChangeOption(string[] args, bool newValue, HeroMasterController controller) {
            // With no controller, the command was typed locally: it is forwarded first (to the
            // master, or run locally with the hero's controller when it is a HeroMasterController).
            // The global (controller-less) options are then applied here.
            if (!controller) {
                if (Singleton<NetworkManager>.instance.isMultiplayer || (Singleton<PlayerManager>.instance.LocalHero != null && Singleton<PlayerManager>.instance.LocalHero.Controller is HeroMasterController)) {
                    RemoteCommand(args);
                }
            }

            // Each argument after the first is compared, case-sensitively, with every option name.
            // Unknown names are skipped silently, and a repeated name is applied and reported
            // twice. For example, "enable fow hud" sets both flags, calls EnableOption for each
            // and returns two lines.
            List<DebugOption> modified = new List<DebugOption>();
            for (int i = 1; i < args.Count(); i++) {
                foreach (DebugOption option in (DebugOption[])Enum.GetValues(typeof(DebugOption))) {
                    if (args[i].Equals(Enum.GetName(typeof(DebugOption), option))) {
                        options[option] = newValue;
                        modified.Add(option);
                        if (newValue)
                            EnableOption(option, controller);
                        else
                            DisableOption(option, controller);
                        break;
                    }
                }
            }

            // When no name matched, onOptionChange is not raised and nothing else changes.
            if (modified.Count == 0) {
                return "no valid options!";
            } else {
                if (onOptionChange != null)
                    onOptionChange();

                StringBuilder builder = new StringBuilder();

                foreach (DebugOption option in modified) {
                    builder.Append(Enum.GetName(typeof(DebugOption), option)).Append(": ").AppendLine(options[option].ToString());
                }

                return builder;
            }
        }

        /// <summary>
        /// With a controller, only liferegen, manaregen and autoattack act, and they act on that
        /// controller's options. Without one, only the global side effects below run. Options with
        /// no branch here only change the flag in the table.
        /// </summary>
        static void EnableOption(DebugOption option, HeroMasterController controller) {
            if (controller != null) {
                if (option == DebugOption.liferegen) {
                    controller.options.LifeRegen = true;
                }
                if (option == DebugOption.manaregen) {
                    controller.options.ManaRegen = true;
                }
                if (option == DebugOption.autoattack) {
                    controller.options.AutoAttack = true;
                }
            }
            if (controller == null) {
                if (option == DebugOption.network) {
                    Singleton<NetworkManager>.instance.isMultiplayer = true;
                }
                if (option == DebugOption.offroad) {
                    OffRoad();
                }
                if (option == DebugOption.hud) {
                    PersistentSingleton<LayoutManager>.instance.ShowCurrentLayout();
                }
                if (option == DebugOption.ghost) {
                    Singleton<PlayerManager>.instance.LocalHero.IsTargetable = false;
                }
                if (option == DebugOption.lowq) {
                    Singleton<QualityManager>.instance.ReComputeQuality();
                }
                if (option == DebugOption.shopdebug) {
                    HUDShop.Debug = true;
                }
                if (option == DebugOption.fowdebug) {
                    ShaderController.SetFowDebug(true);
                }
            }
        }
        /// <summary>
        /// Mirrors EnableOption. For minions, react, search, fow and minimap, only the disabling
        /// side has an action, and it removes or stops things in the scene.
        /// </summary>
        static void DisableOption(DebugOption option, HeroMasterController controller) {
            if (controller != null) {
                if (option == DebugOption.liferegen) {
                    controller.options.LifeRegen = false;
                }
                if (option == DebugOption.manaregen) {
                    controller.options.ManaRegen = false;
                }
                if (option == DebugOption.autoattack) {
                    controller.options.AutoAttack = false;
                }
            }
            if (controller == null) {
                if (option == DebugOption.network) {
                    Singleton<NetworkManager>.instance.isMultiplayer = false;
                }
                if (option == DebugOption.minions) {
                    Singleton<MinionManager>.instance.DestroyMinions();
                }
                if (option == DebugOption.react) {
                    Singleton<MinionManager>.instance.DisableMinionsAI();
                }
                if (option == DebugOption.search) {
                    Singleton<MinionManager>.instance.DisableEntityPath();
                }
                if (option == DebugOption.fow) {
                    DisableFOW();
                }
                if (option == DebugOption.minimap) {
                    DisableMinimap();
                }
                if (option == DebugOption.hud) {
                    PersistentSingleton<LayoutManager>.instance.HideCurrentLayout();
                }
                if (option == DebugOption.ghost) {
                    Singleton<PlayerManager>.instance.LocalHero.IsTargetable = true;
                }
                if (option == DebugOption.lowq) {
                    Singleton<QualityManager>.instance.ReComputeQuality();
                }
                if (option == DebugOption.shopdebug) {
                    HUDShop.Debug = false;
                }
                if (option == DebugOption.fowdebug) {
                    ShaderController.SetFowDebug(false);
                }
            }
        }

        /// <summary>
        /// Finds the minimap objects by exact name and destroys them.
        /// </summary>
        static void DisableMinimap() {
            Destroy(GameObject.Find("Minimap"));
            Destroy(GameObject.Find("HUDMiniMap"));
        }
        /// <summary>
        /// Destroys the fog-of-war objects by name, along with "Minimap".
        /// </summary>
        static void DisableFOW() {
            Destroy(GameObject.Find("FogOfWar"));
            Destroy(GameObject.Find("FoWSystem"));
            Destroy(GameObject.Find("FogDrawer"));
            Destroy(GameObject.Find("Minimap"));
        }

        #endregion

        
        /// <summary>
        /// Builds "HH:mm:ss.fff; guiTime; [ContextType] message" using UTC time. The game time is
        /// read only on the main thread while a game is being played; otherwise the field is -1
        /// (main thread, not playing) or -997 (any other thread). Plain Log messages whose context
        /// is a HeroInputNetworkDispatcher, HeroSlaveController or HeroMasterController are dropped
        /// completely. Warnings and errors from those contexts still pass.
        /// </summary>
        public static void Log(string str, object context = null, UnityEngine.Object gameObject = null, LogType type = LogType.Log) {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0}; {1}; ", DateTime.UtcNow.ToString("HH:mm:ss.fff"), IsMainThread ? GameStateManager.Current.Type == GameStateType.PlayingGame ? Singleton<GameManager>.instance.GameCurrentGuiTime : -1f : -997f);

            if (context != null) {
                if (type == LogType.Log) {
                    if (context is HeroInputNetworkDispatcher)
                        return;
                    if (context is HeroSlaveController)
                        return;
                    if (context is HeroMasterController)
                        return;
                }

                // GetType() prints the full type name, namespace included.
                sb.Append("[" + context.GetType() + "] ");
            }

            sb.Append(str);

            // Messages from other threads wait in logs_fg until the next Update on the main
            // thread.
            if (IsMainThread) {
                UnityLog(sb, type, gameObject);
            } else {
                AddLog(type, sb, null, gameObject);
            }
        }

        /// <summary>
        /// Queues a message for Update. Only the main thread empties this queue.
        /// </summary>
        static void AddLog(LogType type, StringBuilder builder, StackTrace stackTrace, UnityEngine.Object gameObject = null) {
            logs_fg.TryEnqueue(new LogMessage {
                type = type,
                message = builder,
                stack = stackTrace,
                gameObject = gameObject
            });
        }
        /// <summary>
        /// The gameObject argument is not copied into the message, because the file writer has no
        /// use for it.
        /// </summary>
        public static void AddBgLog(LogType type, StringBuilder builder, StackTrace stackTrace = null, UnityEngine.Object gameObject = null) {
            logs_bg.TryEnqueue(new LogMessage {
                type = type,
                message = builder,
                stack = stackTrace,
            });
        }

        /// <summary>
        /// Empties the whole foreground queue every frame, printing messages in the order they were
        /// queued.
        /// </summary>
        public void Update() {
            LogMessage log;
            while (logs_fg.TryDequeue(out log)) {
                UnityLog(log.message, log.type, log.gameObject);
            }
        }

        /// <summary>
        /// Assert, Exception and Metric have no case here, so each prints an "Unsupported log type"
        /// error instead of its text.
        /// </summary>
        static void UnityLog(StringBuilder str, LogType type, UnityEngine.Object context) {
            switch (type) {
            case LogType.Log:
                Debug.Log(str, context);
                break;
            case LogType.Warning:
                Debug.LogWarning(str, context);
                break;
            case LogType.Error:
                Debug.LogError(str, context);
                break;
            default:
                Debug.LogError("Unsupported log type: " + type.ToString(), context);
                break;
            }
        }
        
        //§Background Thread
        public void UpdateBgLogs(System.Object state) {
            // Loops forever, taking one message at a time from logs_bg and appending it to its
            // file. It never returns, so it has to run on its own thread; the object parameter
            // fits a thread callback.
            while (true) {
                var logMessage = logs_bg.Dequeue();

                var builder = logMessage.message;

                var type = logMessage.type;

                var trace = logMessage.stack;
                // The stack trace goes on a new line after the text and is appended to the
                // message's own builder.
                if(trace != null) {
                    builder.AppendLine();
                    builder.Append(trace.ToString());
                }

                // Only these two exception types are caught. Any other exception leaves the loop
                // and stops background logging.
                try {
                    LogToFile(builder.ToString(), type);
                } catch (IOException) {
                    // The file could not be written; this message is dropped and the loop goes on.
                } catch (UnauthorizedAccessException) {
                    // The directory or file is not writable; this message is dropped.
                }
            }
        }
        
        /// <summary>
        /// StackFrame(1) is the method that called LogCommand, so a call from inside Foo.Bar logs
        /// "Invoked method: Foo.Bar".
        /// </summary>
        public static void LogCommand(object context, UnityEngine.Object gameObject = null, LogType type = LogType.Log) {
            StackFrame frame = new StackFrame(1);
            Log("Invoked method: " + frame.GetMethod().DeclaringType + "." + frame.GetMethod().Name, context, gameObject, type);
        }
        /// <summary>
        /// Same as LogCommand, with the formatted command data on the following line.
        /// </summary>
        public static void LogNetworkCommand(object context, Hashtable data, UnityEngine.Object gameObject = null, LogType type = LogType.Log) {
            StackFrame frame = new StackFrame(1);
            Log("Invoked network method: " + frame.GetMethod().DeclaringType + "." + frame.GetMethod().Name + "\n" + SyncTools.FormatCommandData(data), context, gameObject, type);
        }
        public static void LogWarning(string str, object context = null, UnityEngine.Object gameObject = null) {
            Log(str, context, gameObject, LogType.Warning);
        }
        public static void LogError(string str, object context = null, UnityEngine.Object gameObject = null) {
            Log(str, context, gameObject, LogType.Error);
        }
		
		/// <summary>
		/// With skipFrames 1, the frame names the direct caller. The seven semicolon-separated
		/// fields match the metric header in LogToFile, and the value is printed with three
		/// decimals, so 3.14159 becomes "3.142".
		/// </summary>
		public static void LogMetric(string str, double value, int skipFrames = 1) {
            // determine method that was invoked
            StackFrame frame = new StackFrame(skipFrames);

            // Create log message
            StringBuilder b = new StringBuilder();
            b.AppendFormat("{0}; {1}; {2}; {3}; {4}; {5}; {6}", DateTime.UtcNow.ToString("HH:mm:ss.fff"), GameStateManager.Current.Type == GameStateType.PlayingGame ? Singleton<GameManager>.instance.GameCurrentGuiTime : -1f, Process.GetCurrentProcess().Id, frame.GetMethod().DeclaringType, frame.GetMethod().Name, str, value.ToString("0.000"));

            // write the message to the queue
            AddBgLog(LogType.Metric, b, null, null);
        }
        /// <summary>
        /// A value is logged only when it lies strictly between min and max, so with min 0 and max
        /// 100, 0 is dropped and 0.5 is logged; NaN fails both tests and is dropped. skipFrames is
        /// raised by one so that LogMetric skips this method and still names the original caller.
        /// </summary>
        public static void LogMetricIf(string str, double value, double min = Double.MinValue, double max = Double.MaxValue, int skipFrames = 1) {
            // filter 'null' values, which are actually like -60.072394 or something.
            if(value > min / 1 && value < max / 1) {
                LogMetric(str, value, skipFrames + 1);
            }
        }
        /// <summary>
        /// Metrics go to one file per UTC day, under a seven-field header. Other messages go to one
        /// file per process, named from the local time and the PID on the first write. Once GameId
        /// is set, "ID&lt;GameId&gt;" goes before ".txt", so "…PID1234_.txt" with id 77 becomes
        /// "…PID1234_ID77.txt", and an existing file is moved to that name. The move only happens
        /// while the unnumbered file exists, so a later id change starts a new file.
        /// </summary>
        static void LogToFile(string logString, LogType type) {
            string directory;
            string logFile;
            string header;
            switch (type) {
            case LogType.Metric:
                directory = "C:\\TWBA_Performance\\";

                logFile = directory + "log_" + DateTime.UtcNow.ToString("yyyy-MM-dd") + ".txt";

                header = "Time; GuiTime; PID; Type; Method; Message; Value";
                break;
            default:
                directory = "C:\\TWBA_Logs\\";
                if (headlessLogs == null) {
                    headlessLogs = directory + "log_" + DateTime.Now.ToString("dd-MM-yyyy-hh-mm-ss-fff") + "PID" + Process.GetCurrentProcess().Id + "_.txt";
                }
                logFile = headlessLogs;
                if (GameId != -1) {
                    string updatedPname = logFile.Replace(".txt", String.Empty) + "ID" + GameId + ".txt";
                    if (File.Exists(logFile)) {
                        File.Move(logFile, updatedPname);
                    }
                    logFile = updatedPname;
                }
                header = "Time; GuiTime; Message";
                break;
            }

            // The header is written only when this call creates the file. The file is opened in
            // append mode and closed on every call.
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }
            bool isNew = !File.Exists(logFile);
            var sw = new StreamWriter(logFile, true);
            if (isNew) {
                sw.WriteLine(header);
            }
            sw.WriteLine(logString);
            sw.Flush();
            sw.Close();
        }

        public static void ErrorWindow(string errorText, ErrorWindowType type) {
            switch (type) {
                case ErrorWindowType.noButton:
                    break;
                
                default:
                    break;
            }
        }

        /// <summary>
        /// Because of Conditional, calls are compiled only where DEBUG_LOG is defined in the
        /// calling file; this file defines it at the top.
        /// </summary>
        [Conditional("DEBUG_LOG")]
        public static void Assert(bool condition) {
            Assert(condition, String.Empty);
        }
        /// <summary>
        /// On a false condition, throws a plain Exception carrying the message; the one-argument
        /// overload passes an empty message.
        /// </summary>
        [Conditional("DEBUG_LOG")]
        public static void Assert(bool condition, string message) {
            if (!condition) {
                throw new Exception(message);
            }
        }
    }
}
