/*
 * Fronts the game's backend services for login, the user profile, inventory, proficiencies, skill
 * upgrades, the shop, the character rotation and match reporting. Most request methods check for a
 * logged-in user, wrap one service call in an AsyncTask with a priority and a callback, and hand
 * it to the ServiceCallbackManager component, which later passes the call's result and the task to
 * the callback. Shared state is mostly static: the logged-in User, the out-of-game profile, the
 * current rotation, the crash and broken-session flags, and the last finished match id.
 * InitServices, run from Start, must come before any request, because it creates the service
 * objects and the callback manager. StartMatch builds per-player stats that EndCurrentMatch later
 * completes by index in the same player order, and the profile, inventory and rotation can be
 * mirrored to local JSON and loaded back in offline mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.AstarPathfindingProject.Plugins.JsonFx.Extensions;
using Galmetec.ServerEngine.Client;
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.Logging;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Service;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;
using Match = Galmetec.ServerEngine.Client.Model.Match;
using Item = Galmetec.ServerEngine.Client.Model.Item;
using Random = UnityEngine.Random;

public class ServiceManager : PersistentSingleton<ServiceManager>
{
    /// <summary>
    /// Service clients are created once in InitServices and read by the request methods, so they
    /// are null until Start has run.
    /// </summary>
    private UserService _userService;
    private AchievementService _achievementService;
    private UserProfileService _userProfileService;
    /// <summary>
    /// This component is added to this GameObject in InitServices. Every queued AsyncTask goes
    /// through it, and OnDestroy flushes its AsyncCallManager.
    /// </summary>
    private ServiceCallbackManager _serviceCallbackManager;
    private UserMatchStatsService _userMatchStatService;
    private UserMatchesService _userMatchesService;
    private JsonArchiveService _jsonArchiveService;
    private MatchService _matchService;
    private HeadlessMatchService _headlessMatchService;
    private InventoryService _inventoryService;
    private ShoppingService _shoppingService;
    private CharacterRotationService _characterRotationService;
    private ScoreboardService _scoreBoardService;
    private GlobalStatService _globalStatService;

    private AsyncTask _matchUpdateTask;

    /// <summary>
    /// Cleared at the start of StartMatch and set from the service result in StartMatch's callback.
    /// EndCurrentMatch finishes the game without reporting while it is still null.
    /// </summary>
    public Match currentMatch;
    /// <summary>
    /// Set to -1 when a match starts and to GetCurrentMatchID when it ends. UpdatePracticeMatch
    /// only tries while it is not -1, and AddBonusReagents sends it as the match id.
    /// </summary>
    public static long lastFinishedMatchID;
    /// <summary>
    /// Shared logged-in user; assign it through the User property so that the local player's
    /// database id follows it.
    /// </summary>
    private static User _user;
    /// <summary>
    /// Maps bot entities to their users for UpdateHeroDataOnLevelUp; entities missing from it get
    /// no stat update.
    /// </summary>
    private Dictionary<Assets._Controllable.BasicEntity.IEntityControllable, User> _botUsers;
    /// <summary>
    /// Profile used outside matches, filled by GetUserProfileCallback or from local JSON.
    /// InitUserProfile only requests it from the server while it is null.
    /// </summary>
    private static UserProfile _outGameUserProfile;
    /// <summary>
    /// Set by GetCharacterRotationCallback or loaded from local JSON. It must be set before
    /// IsHeroInRotation or SaveCurrentRotationToLocalJSON reads it.
    /// </summary>
    private static CharacterRotation _currentRotation;
    /// <summary>
    /// While true, the three player login methods report LoginSuccess without contacting the
    /// server, and bot login, stat updates and profile updates are skipped. Setting it through
    /// ServiceCrash also creates a named user when none exists.
    /// </summary>
    public static bool _serviceCrash = false;
    /// <summary>
    /// Becomes true once Start has initialized the services, or when CheckService receives its
    /// reply.
    /// </summary>
    public static bool _serviceChecked = false;
    /// <summary>
    /// Set by OnSessionErrorCallback and cleared when a user with a non-zero id is assigned.
    /// CheckSession and UpdatePracticeMatch stop while it is set.
    /// </summary>
    public static bool IsSessionBroken;

    private int currentFPS;

    private List<Assets._OutGame.Hero> heroesData;

    public delegate void LoginEvent(ResultCodes result);

    /// <summary>
    /// Raised with the outcome of a player login: WrongLogin, LoginSuccess or ServiceUnavailable.
    /// </summary>
    public event LoginEvent LoginCallback;

    /// <summary>
    /// Starts as an empty lambda, so it can be invoked without a null check. It fires with the
    /// profile after every profile fetch and after an offline load.
    /// </summary>
    public System.Action<UserProfile> onUserProfileRecieve = (profile) => { };

    /// <summary>
    /// Raised when the player confirms the session-expired popup, before the account reconnects.
    /// </summary>
    public event System.Action AfterSessionErrorOnReconnectClick = () => { };


    /// <summary>
    /// Unity calls this once on start. The service is marked as checked right away rather than
    /// waiting for CheckService.
    /// </summary>
    public void Start()
    {
        InitServices();
        _serviceChecked = true;
    }

    /// <summary>
    /// Reads the stage from UpdateManager's instance, so that singleton must exist first. Registers
    /// the session error handler that OnDestroy removes, and sets _isInited only after every
    /// service and the callback manager exist.
    /// </summary>
    public void InitServices()
    {
        ServiceSettings.Stage = UpdateManager.instance.Stage;

        _botUsers = new Dictionary<Assets._Controllable.BasicEntity.IEntityControllable, User>();
        _userService = new UserService();
        _achievementService = new AchievementService();
        _userProfileService = new UserProfileService();
        _userMatchStatService = new UserMatchStatsService();
        _jsonArchiveService = new JsonArchiveService();
        _userMatchesService = new UserMatchesService();
        _matchService = new MatchService();
        _headlessMatchService = new HeadlessMatchService();
        _serviceCallbackManager = gameObject.AddComponent<ServiceCallbackManager>();
        _inventoryService = new InventoryService();
        _shoppingService = new ShoppingService();
        _characterRotationService = new CharacterRotationService();
        _scoreBoardService = new ScoreboardService();
        _globalStatService = new GlobalStatService();

        // Service errors raised while tasks run are routed to this handler; OnDestroy sets it back
        // to null.
        TaskInspector.ServiceErrorHandler = new Assets._GalmetecServerEngine.ServiceErrorHandler();
        SessionHelper.OnSessionErrorAction += OnSessionErrorCallback;

        CommunicationManager.GetPlatformFunc = null;

        _isInited = true;
    }

    /// <summary>
    /// Requests the service's help endpoint with a WWW call and resumes when the request finishes.
    /// Any error whose text does not mention SSL marks the service as crashed. Success or an
    /// SSL-related error leaves _serviceCrash as it was.
    /// </summary>
    private IEnumerator CheckService()
    {
        string URL = ServiceSettings.URL + "help";

        WWW w = new WWW(URL);

        yield return w;

        _serviceChecked = true;

        if (w.error != null && !w.error.Contains("SSL"))
        {
            _serviceCrash = true;
            Debug.Log(Time.time + " Service crashed " + w.error);
        }
    }

    /// <summary>
    /// Runs CheckService as a coroutine on this component, so the outcome shows up frames later in
    /// _serviceCrash and _serviceChecked.
    /// </summary>
    public void CheckServiceState()
    {
        StartCoroutine(CheckService());
    }

    #region Salvage

    /// <summary>
    /// Takes a definition id, not an instance id. It finds the first inventory item whose DefId
    /// matches and salvages that item's Id. With no match, or no user, nothing is queued and the
    /// callback never runs.
    /// </summary>
    [Obsolete("Use only in inspector")]
    public void SalvageItemInspector(Action<object, AsyncTask> callback, string itemId)
    {
        if (IsUserNull())
        {
            return;
        }

        Item item =
            OutGameUserProfile.Inventory.Items.FirstOrDefault(
                x => x.DefId == itemId);
        if (item == null)
        {
            return;
        }
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _inventoryService.SalvageItem(User.UserId, item.Id);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Passes itemId straight to the service as the instance to salvage. With no user logged in it
    /// returns without calling back.
    /// </summary>
    public void SalvageItem(Action<object, AsyncTask> callback, string itemId)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _inventoryService.SalvageItem(User.UserId, itemId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    #endregion

    #region User's inventory

    public void Tests_RemoveInventoryItem(Action<object, AsyncTask> callback, string itemId)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _inventoryService.Test_RemoveItem(User.UserId, itemId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }


    /// <summary>
    /// The item object is sent as given, and overflowAvilable is passed through to the service
    /// unchanged.
    /// </summary>
    public void Tests_InsertInventoryItem(Action<object, AsyncTask> callback, Galmetec.ServerEngine.Client.Model.Item itemId, bool overflowAvilable)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _inventoryService.Test_InsertItem(User.UserId, itemId, overflowAvilable);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Sends the whole list in one service call, so all position changes travel together.
    /// </summary>
    public void SaveItemsPosition(Action<object, AsyncTask> callback, List<Galmetec.ServerEngine.Client.Model.Item> items)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _inventoryService.ChangeItemsPosition(User.UserId, items);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    public void DestroyInventoryItem(Action<object, AsyncTask> callback, string itemId)
    {
        if (IsUserNull())
        {
            return;
        }
    }

    /// <summary>
    /// Unlike most request methods here, when no user is logged in it calls back at once with an
    /// empty item list and a fresh task, so callers always get an answer.
    /// </summary>
    public void GetUserInventoryItems(Action<object, AsyncTask> callback)
    {
        if (IsUserNull())
        {
            callback(new List<Galmetec.ServerEngine.Client.Model.Item>(), new AsyncTask());
            return;
        }

        AsyncTask task = new AsyncTask();
        task.Priority = AsyncTaksPriorityEnum.Medium;
        task.TaskMethod = () => _inventoryService.GetUserItems(User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Medium priority; with no user logged in it returns without calling back.
    /// </summary>
    public void GetUserPagesCount(Action<object, AsyncTask> callback)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.Priority = AsyncTaksPriorityEnum.Medium;
            task.TaskMethod = () => _inventoryService.GetUserPagesCount(User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// The slot is sent as the enum's name. The service takes the slot before the item id, so the
    /// argument order differs from this method's.
    /// </summary>
    public void BindItem(Action<object, AsyncTask> callback, string charId, string itemId, EquipmentItemType itemType)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.Priority = AsyncTaksPriorityEnum.Medium;
        task.TaskMethod = () => _userProfileService.BindItem(User.UserId, charId, itemType.ToString(), itemId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Clears the slot named by itemType on the given hero; no item id is needed.
    /// </summary>
    public void UnbindItem(Action<object, AsyncTask> callback, string heroId, EquipmentItemType itemType)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.Priority = AsyncTaksPriorityEnum.Medium;
        task.TaskMethod = () => _userProfileService.UnbindItem(User.UserId, heroId, itemType.ToString());
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }


    #endregion

    #region User login

    /// <summary>
    /// When the service is flagged as crashed, it reports LoginSuccess at once without any user.
    /// Otherwise it queues a High-priority login whose result goes to UserLoginCallback. Exceptions
    /// thrown while queuing are logged and reported as ServiceUnavailable.
    /// </summary>
    public void LoginByDeviceUUID(string uuid)
    {
        if (_serviceCrash)
        {
            LoginCallback(ResultCodes.LoginSuccess);
            return;
        }

        try
        {
            if (_userService == null)
            {
                if (LoginCallback != null)
                {
                    LoginCallback(ResultCodes.ServiceUnavailable);
                }
                return;
            }
            AsyncTask task = new AsyncTask();
            task.Priority = AsyncTaksPriorityEnum.High;
            // The assignment expression evaluates to the logged-in user, which becomes the task
            // result that UserLoginCallback reads and assigns again.
            task.TaskMethod = () => User = _userService.LoginByDevice(uuid);
            task.Callback = UserLoginCallback;
            _serviceCallbackManager.AddTask(task);

        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
            LoginCallback(ResultCodes.ServiceUnavailable);
        }
    }

    /// <summary>
    /// Same flow as LoginByDeviceUUID, but the login goes through LoginByGameCenterTask.
    /// </summary>
    public void LoginByGameCenterID(string gameCenterId)
    {
        if (_serviceCrash)
        {
            LoginCallback(ResultCodes.LoginSuccess);
            return;
        }
        try
        {
            if (_userService == null)
            {
                if (LoginCallback != null)
                {
                    LoginCallback(ResultCodes.ServiceUnavailable);
                }
                return;
            }

            AsyncTask task = new AsyncTask();
            task.Priority = AsyncTaksPriorityEnum.High;
            task.TaskMethod = () => LoginByGameCenterTask(gameCenterId);
            task.Callback = UserLoginCallback;
            _serviceCallbackManager.AddTask(task);

        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
            LoginCallback(ResultCodes.ServiceUnavailable);
        }
    }

    /// <summary>
    /// Sets User, which copies a non-zero id to the local network player, and returns the user as
    /// the task result.
    /// </summary>
    private object LoginByGameCenterTask(string gameCenterId)
    {

        User = _userService.LoginByGameCenterId(gameCenterId);

        return User;
    }

    /// <summary>
    /// Same flow as LoginByDeviceUUID, using a game services id that the service logs in through
    /// its Google Play call.
    /// </summary>
    public void LoginByGameServicesID(string gameServicesId)
    {
        if (_serviceCrash)
        {
            LoginCallback(ResultCodes.LoginSuccess);
            return;
        }

        try
        {
            if (_userService == null)
            {
                if (LoginCallback != null)
                {
                    LoginCallback(ResultCodes.ServiceUnavailable);
                }
                return;
            }

            AsyncTask task = new AsyncTask();
            task.Priority = AsyncTaksPriorityEnum.High;
            task.TaskMethod = () => LoginByGameServicesTask(gameServicesId);
            task.Callback = UserLoginCallback;
            _serviceCallbackManager.AddTask(task);

        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
            LoginCallback(ResultCodes.ServiceUnavailable);
        }
    }

    /// <summary>
    /// Sets User through its setter and returns it as the task result for UserLoginCallback.
    /// </summary>
    private object LoginByGameServicesTask(string gameServicesId)
    {

        User = _userService.LoginByGooglePlayId(gameServicesId);

        return User;
    }

    /// <summary>
    /// Runs only on the game master in multiplayer, and calls the service synchronously on the
    /// calling thread. Each bot's database id is cached in the prefs store under its database name.
    /// A failed login leaves UserDBID unchanged and stores nothing, so the next call retries.
    /// </summary>
    public void LoginBot(Assets._Client.PlayerInfo botInfo)
    {
        if (_serviceCrash)
        {
            return;
        }

        if (!NetworkManager.instance.isMultiplayer || !NetworkManager.IsGameMaster)
        {
            return;
        }

        string login = BotManager.GetDataBaseName(botInfo);

        // A cached value other than -1 is reused without contacting the service. For example, a
        // stored 42 sets UserDBID to 42 and returns, while a stored -1 forces a fresh login.
        if (Assets._Others.Tools.GalmetecPrefs.HasKey(login) && Assets._Others.Tools.GalmetecPrefs.GetInt(login) != -1)
        {
            botInfo.UserDBID = Assets._Others.Tools.GalmetecPrefs.GetInt(login);
            return;
        }
        User result;
        try
        {
            result = _userService.Login(login, "BOT_PASSWORD_PLACEHOLDER");
        }

        catch (Exception e)
        {
            Debug.LogError("LogBot error" + e.Message + e.StackTrace);
            result = new User();
            result.UserId = -1;
        }

        if (result == null || result.UserId == -1)
        {
            Assets._Debug.DebugManager.LogError("Couldn't login as a bot!!! " + botInfo.Name);
            return;
        }
        botInfo.UserDBID = result.UserId;


        // Cached in the Prefs container and saved at once, so the next LoginBot for this bot skips
        // the service.
        Assets._Others.Tools.GalmetecPrefs.SetInt(login, result.UserId, Assets._Others.Tools.ContainerType.Prefs);
        Assets._Others.Tools.GalmetecPrefs.Save();
    }

    /// <summary>
    /// In offline mode it loads the profile, inventory and rotation from local JSON and fires the
    /// profile and inventory events synchronously. Online it requests the profile only when a user
    /// is logged in and no profile is held yet, so calls after the first fetched profile do
    /// nothing.
    /// </summary>
    public void InitUserProfile()
    {
        if (NetworkManager.isOfflineMode)
        {
            LoadOutGameDataFromLocalFile();
            onUserProfileRecieve.Invoke(_outGameUserProfile);
            // Requires the locally loaded profile and its inventory to be present;
            // LoadInventoryFromLocalJSON returns early when the profile is null.
            Inventory.OnUserItemsRecieve.Invoke(OutGameUserProfile.Inventory.Items, OutGameUserProfile.Inventory.OverflowItems);
            return;
        }

        if ((User != null && _userProfileService != null) && OutGameUserProfile == null)
        {
            InitialGetUserProfile(User.UserId);
        }
    }

    #endregion

    /// <summary>
    /// Medium priority; with no user logged in it returns without calling back.
    /// </summary>
    public void GetCurrentUserCharacters(Action<object, AsyncTask> callback)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.Priority = AsyncTaksPriorityEnum.Medium;
        task.TaskMethod = () => UserProfileService.GetAllUserCharacters(User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Needs no logged-in user, because the id is passed in; the request goes through Optimal at
    /// Medium priority.
    /// </summary>
    public void GetCharactersByUserId(int userId, Action<object, AsyncTask> callback)
    {
        Optimal(() => UserProfileService.GetAllUserCharacters(userId), callback);
    }

    /// <summary>
    /// Generic queuing helper that wraps any function in a Medium-priority task. The callback and
    /// context may be null, and the context travels on the task for the callback to read.
    /// </summary>
    public void Optimal(Func<object> task, Action<object, AsyncTask> callback = null, object context = null)
    {
        AsyncTask t = new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.Medium,
            TaskMethod = task,
            Callback = callback,
            Context = context
        };

        _serviceCallbackManager.AddTask(t);
    }

    /// <summary>
    /// Default priority. The result goes to GetUserProfileCallback, which merges it into the shared
    /// profile.
    /// </summary>
    public void GetUserProfile(int userId)
    {
        Debug.Log("Get user profile!");
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _userProfileService.GetUserProfileByUserId(userId);
        task.Callback = GetUserProfileCallback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Uses the service's initial profile fetch but the same merge callback as GetUserProfile;
    /// InitUserProfile calls it after login.
    /// </summary>
    public void InitialGetUserProfile(int userId)
    {
        Debug.Log("Initial Get user profile!");
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _userProfileService.InitialGetUserProfileByUserId(userId);
        task.Callback = GetUserProfileCallback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// High priority, like the other proficiency and skill-upgrade reads.
    /// </summary>
    public void GetAllCharacterProficiencies(Action<object, AsyncTask> callback, string gameCharId)
    {
        if (IsUserNull())
        {
            return;
        }
        AsyncTask task = new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.High,
            TaskMethod = () => _userProfileService.GetAllCharacterProficiencies(User.UserId, gameCharId),
            Callback = callback
        };
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Asks the service to hand back the character's spent proficiency points; the callback gets
    /// the service's result.
    /// </summary>
    public void ResetCharacterProficiencies(Action<object, AsyncTask> callback, string gameCharId)
    {
        if (IsUserNull())
        {
            return;
        }
        AsyncTask task = new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.High,
            TaskMethod = () => _userProfileService.ReturnUsedProficiencyPoints(User.UserId, gameCharId),
            Callback = callback
        };
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Adds one point of the named proficiency type to the character for the logged-in user.
    /// </summary>
    public void InsertProficiencyPoint(Action<object, AsyncTask> callback, string gameCharId, string proficienctyType)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.High,
            TaskMethod = () => _userProfileService.InsertProficiencyPoint(User.UserId, gameCharId, proficienctyType),
            Callback = callback
        };
        _serviceCallbackManager.AddTask(task);
    }


    /// <summary>
    /// Applies the level to every hero of the logged-in user.
    /// </summary>
    [Obsolete]
    public void SetHeroesLevels(Action<object, AsyncTask> callback, int level)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.High,
            TaskMethod = () =>  _userProfileService.Test_SetHeroesLevel(User.UserId, level),
            Callback = callback
        };
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Targets another user by database id, but still returns early unless a local user is logged
    /// in.
    /// </summary>
    [Obsolete]
    public void SetUserHeroesLevels(Action<object, AsyncTask> callback, int dbId, int level)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.High,
            TaskMethod = () => _userProfileService.Test_SetHeroesLevel(dbId, level),
            Callback = callback
        };
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// High priority; the result lists the character's skill upgrades for the logged-in user.
    /// </summary>
    public void GetAllSkillUpgrades(Action<object, AsyncTask> callback, string gameCharId)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.High,
            TaskMethod = () => _userProfileService.GetAllSkillUpgrades(User.UserId, gameCharId),
            Callback = callback
        };
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Sends the full list, which replaces all of the character's upgrades in one call, at Medium
    /// priority.
    /// </summary>
    public void SaveSkillUpgrades(Action<object, AsyncTask> callback, string gameCharId, List<SkillUpgrade> skillUpgrades)
    {
        if (IsUserNull())
        {
            return;
        }

        AsyncTask task = new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.Medium,
            TaskMethod = () => _userProfileService.UpdateAllSkillUpgrades(User.UserId, gameCharId, skillUpgrades),
            Callback = callback
        };
        _serviceCallbackManager.AddTask(task);
    }


    /// <summary>
    /// Builds a stat record from the hero entity's live score and wallet; the entity for HeroID
    /// must be a Hero. West maps to "Blue" and any other team to "Red". Earned gold is TotalCash
    /// truncated to int, so 1234.9 becomes 1234.
    /// </summary>
    public UserMatchStat GenerateMatchStats(Assets._Client.IPlayer playerInfo, Assets._Client.Team winnerTeam, long matchId, DateTime gameStart, DateTime gameEnd)
    {
        UserMatchStat userMatchStat = new UserMatchStat();
        userMatchStat.UserId = playerInfo.UserDBID;
        Hero hero = (Hero)EntityManager.instance.GetEntity(playerInfo.HeroID);
        userMatchStat.Team = hero.EntityTeam == Assets._Client.Team.West ? "Blue" : "Red";
        userMatchStat.Character = hero.InitValues.entityName;
        userMatchStat.Kills = hero.Score.Kills;
        userMatchStat.Assists = hero.Score.Assists;
        userMatchStat.Deaths = hero.Score.Deaths;
        userMatchStat.EarnedGold = (int)hero.Wallet.TotalCash;
        userMatchStat.IsWin = hero.EntityTeam == winnerTeam ? true : false;
        userMatchStat.Level = hero.Lvl;
        userMatchStat.MatchId = matchId;
        userMatchStat.MinionScore = hero.Score.minionKills;
        return userMatchStat;
    }

    /// <summary>
    /// Skipped in god mode, outside multiplayer or when the service is flagged as crashed. The
    /// entity must implement IHeroControllable. Gold values are truncated to int and the time is
    /// local, not UTC.
    /// </summary>
    public void UpdatePlayerStats(Assets._Controllable.BasicEntity.IEntityControllable hero, User user)
    {
        if (Assets._Manager.PlayerManager.instance.IsGodModeOn || !NetworkManager.instance.isMultiplayer || _serviceCrash)
        {
            return;
        }


        UserLevelStats parameters = new UserLevelStats();

        IHeroControllable newHero = (IHeroControllable)hero;
        parameters.ActualGold = (int)newHero.Wallet.Cash;
        parameters.Assists = newHero.Score.Assists;
        parameters.Deaths = newHero.Score.Deaths;
        parameters.Kills = newHero.Score.Kills;
        parameters.CreepScore = newHero.Score.MinionKills;
        parameters.GoldSpent = (int)newHero.Wallet.TotalCashSpend;
        parameters.UserId = user.UserId;
        parameters.Time = DateTime.Now;
        parameters.Level = newHero.Lvl;

        AsyncTask task = new AsyncTask();
        task.Priority = AsyncTaksPriorityEnum.Medium;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Returns false when no profile is held, outside multiplayer, or when the service is flagged
    /// as crashed, and true otherwise.
    /// </summary>
    public bool UpdatePlayerProfile(Assets._Client.Team winnerTeam)
    {
        if (OutGameUserProfile == null || !NetworkManager.instance.isMultiplayer || _serviceCrash)
        {
            return false;
        }

        Hero currentHero = (Hero)Assets._Manager.PlayerManager.instance.LocalHero.LocalEntity;
    
        Debug.LogWarning("New match stats");
        return true;
    }


    #region Characters initiation

    /// <summary>
    /// Wraps each init value in a new out-of-game hero whose HeroDefId is the init value's
    /// codeName, keeping input order; an empty array gives an empty list.
    /// </summary>
    private List<Assets._OutGame.Hero> HeroInitValuesToOutGameHeroes(HeroInitValues[] heroes)
    {
        
        List<Assets._OutGame.Hero> resultHeroes = new List<Assets._OutGame.Hero>();
        Assets._OutGame.Hero hero = null;
        for (int i = 0; i < heroes.Length; i++)
        {
            hero = new Assets._OutGame.Hero();  
            hero.HeroInitDataValues = heroes[i];
            hero.HeroDefId = heroes[i].codeName;
            resultHeroes.Add(hero);
        }
        return resultHeroes;
    }

    #endregion




    /// <summary>
    /// A null result, a result that is not a User, or id -1 counts as a wrong login. On success it
    /// requests the profile, tells listeners LoginSuccess, and then starts the achievement jobs.
    /// </summary>
    private void UserLoginCallback(object result, AsyncTask task)
    {
        User = result as User;

        if (User == null || User.UserId == -1)
        {
            if (LoginCallback != null)
            {
                LoginCallback(ResultCodes.WrongLogin);
            }
            return;
        }

        if (SocialManager.instance.IsLoggedIn)
        {
            // With a social login active, the account UUID is taken from the user's first device,
            // so DevicesList must have at least one entry.
            PlayerAccount.PlayerUUID = User.DevicesList[0];
        }

        InitUserProfile();
        if (LoginCallback != null)
        {
            LoginCallback(ResultCodes.LoginSuccess);
        }
        // Both jobs start only after the LoginSuccess listeners have run.
        new JobGetAllAchievements().Start();
        new JobGetUserAchievements { userID = User.UserId }.Start();
    }

    private void MatchStatsUpdateCallback(object result)
    {
        Assets._Debug.DebugManager.Log("MatchStatsUpdateCallback!" + result.ToString());
    }

    /// <summary>
    /// A non-null result becomes the profile when none is held. For a profile already held, the
    /// InventoryApplyChangesOnUserProfileRecieve flag decides the merge: if set, the new profile
    /// replaces it outright; if not, only data outside the inventory is copied, so the local
    /// inventory survives. A null result falls back to the local JSON copy, and listeners are told
    /// in both cases.
    /// </summary>
    private void GetUserProfileCallback(object obj, AsyncTask task)
    {
        if (obj != null)
        {
            if (_outGameUserProfile == null)
            {
                _outGameUserProfile = (UserProfile)obj;
            }

            // On the first fetch this block also runs, against the profile just stored, so it
            // either reassigns the same object or copies that object onto itself.
            if (_outGameUserProfile != null)
            {
                if (_outGameUserProfile.InventoryApplyChangesOnUserProfileRecieve)
                {
                    _outGameUserProfile = (UserProfile)obj;
                }
                else
                {
                    _outGameUserProfile.CopyDataExcludeInventory((UserProfile)obj); 
                }
            }

            // Cached database values on every out-of-game hero are reset after each successful
            // fetch.
            foreach (var hero in PersistentSingleton<InitDataManager>.instance.OutGameHeroes)
            {
                hero.HeroDataBaseValues = null;
            }

            // Keeps a local copy, so a later failed fetch or an offline start can fall back to
            // this profile.
            SaveUserProfileToLocalJSON();
        }
        else
        {
            // Loads the last profile saved on this device, keeping the inventory object already
            // held, if any.
            LoadUserProfileFromLocalJSON();
        }

        onUserProfileRecieve(_outGameUserProfile);
    }

    /// <summary>
    /// Casts the result straight to User, so a result of another type throws. A null result or id
    /// -1 is logged as a failed bot login.
    /// </summary>
    public void BotLoginCallback(object result)
    {
        User botInfo = (User)result;

        if (botInfo == null || botInfo.UserId == -1)
        {
            Assets._Debug.DebugManager.LogWarning("Couldn't login as bot!!!");
            return;
        }

        Assets._Debug.DebugManager.Log("Logged as bot! User name: " + botInfo.Username);
    }

    public UserService UserService
    {
        get { return _userService; }
    }

    public AchievementService AchievementService
    {
        get { return _achievementService; }
    }

    /// <summary>
    /// The setter copies a non-zero id to the local network player and clears IsSessionBroken.
    /// Assigning null or a zero-id user changes neither. Exceptions from that step are logged, and
    /// the assignment still stands.
    /// </summary>
    public static User User
    {
        get { return _user; }
        set
        {
            _user = value;

            try
            {
                if (_user != null && _user.UserId != 0)
                {
                    NetworkManager.instance.LocalPlayer.UserDBID = _user.UserId;
                    IsSessionBroken = false;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }
    }

    /// <summary>
    /// Single-player uses currentMatch. Multiplayer uses the room's matchID, but only while in a
    /// room. Otherwise the result is -1; for example, multiplayer outside a room gives -1 even when
    /// currentMatch is set.
    /// </summary>
    public long GetCurrentMatchID()
    {
        long retVal = -1;

        if (currentMatch != null && !NetworkManager.IsMultiplayer)
        {
            retVal = currentMatch.MatchId;
        }
        else if (NetworkManager.IsMultiplayer && NetworkManager.instance.lobby.IsInRoom)
        {
            retVal = NetworkManager.instance.CurrentRoom.matchID;
        }

        Assets._Debug.DebugManager.Log("CurrentMatchID: " + retVal, this);

        return retVal;
    }

    public UserProfileService UserProfileService
    {
        get
        {
            return _userProfileService;
        }
    }

    public InventoryService InventoryService
    {
        get { return _inventoryService; }
    }

    public UserMatchesService UserMatchService
    {
        get { return _userMatchesService; }
    }

    public static UserProfile OutGameUserProfile
    {
        get { return _outGameUserProfile; }
        set { _outGameUserProfile = value; }
    }


    public static CharacterRotation CurrentRotation
    {
        get { return _currentRotation; }
        set { _currentRotation = value; }
    }

    /// <summary>
    /// Matches the hero's HeroDefId against the rotation's character list; CurrentRotation must be
    /// set.
    /// </summary>
    public static bool IsHeroInRotation(Assets._OutGame.Hero hero)
    {
        return ServiceManager.CurrentRotation.Characters.Contains(hero.HeroDefId);
    }

    /// <summary>
    /// Same check for a raw definition id string.
    /// </summary>
    public static bool IsHeroInRotation(string hero)
    {
        return ServiceManager.CurrentRotation.Characters.Contains(hero);
    }

    #region Matches

    /// <summary>
    /// Clears the previous match state before anything else, so a test-bot run or a local player
    /// without a database id leaves no stale match. It builds one stat per player present at start,
    /// then queues the start: a headless host goes through HeadlessServiceManager, and everyone
    /// else through StartPracticeMatch.
    /// </summary>
    public void StartMatch()
    {
        lastFinishedMatchID = -1;
        currentMatch = null;
        if (HeadlessMasterClient.TestBots)
        {
            return;
        }

        Assets._Client.IPlayer localPlayer = Assets._Manager.PlayerManager.instance.InputPlayer;

        // The match host signs in as no user; it records its room's match for the players.
        if (localPlayer.UserDBID <= 0 && !HeadlessMasterClient.IsRunning)
        {
            return;
        }

        // Order matters: EndCurrentMatch pairs UserStats by index with the same
        // PlayersInRoomOnStart list.
        List<UserMatchStat> stats = new List<UserMatchStat>();

        foreach (Assets._Client.IPlayer player in Assets._Manager.PlayerManager.instance.PlayersInRoomOnStart)
        {
            UserMatchStat stat = UpdateMatchStats(null, player, false);
            stats.Add(stat);
        }

        // A headless host takes the map from the room's mapName, and a client takes the map
        // selected in the GUI.
        Assets.maps.Map currentMap = Assets.maps.MapManager.instance.GetMap(HeadlessMasterClient.IsRunning ? NetworkManager.instance.CurrentRoom.mapName : GUIManager.instance.SelectedMap);

        // Sent as unranked, solo and region "offline" on both the headless and practice paths.
        Match match = new Match
        {
            StartedAt = DateTime.UtcNow,
            IsRanked = false,
            IsSolo = true,
            Map = currentMap.mapSceneName,
            GameMode = (byte)currentMap.gameMode,
            UserStats = stats,
            Region = "offline",
            BotsDifficulty = (int)BotManager.instance.CurrentBotsDifficulty
        };

        Optimal(() => HeadlessMasterClient.IsRunning ? new Assets._Manager.Service.HeadlessServiceManager(_headlessMatchService).ServiceMatchStart(match) : StartPracticeMatch(match), (m, t) =>
        {
            currentMatch = m as Match;
            // In a room, its MatchID is where the players, spectators and replays read the match's id.
            if (currentMatch != null)
                NetworkManager.instance.SetRoomProperty(currentMatch.MatchId, "MatchID");
        });
    }

    /// <summary>
    /// Tries up to 10 times, sleeping 100*i ms after each null result (0, 100 and so on up to 900
    /// ms, about 4.5 s in all), which blocks the thread running the task. Returns null after ten
    /// null results; exceptions are not caught here.
    /// </summary>
    private Match StartPracticeMatch(Match match)
    {
        for (int i = 0; i < 10; i++)
        {
            Match res = _matchService.StartMatch(match);

            if (res != null)
            {
                return res;
            }
                
            System.Threading.Thread.Sleep(100 * i);
        }
        return null;
    }

    /// <summary>
    /// Retries the update up to 10 times with the same growing sleep, returning null as soon as the
    /// session is marked broken. The loop runs only while lastFinishedMatchID is not -1, so a match
    /// whose id could not be read is never sent.
    /// </summary>
    private Match UpdatePracticeMatch(Match match)
    {
        for (int i = 0; i < 10 && lastFinishedMatchID != -1; i++)
        {
            if (IsSessionBroken)
            {
                return null;
            }

            Debug.Log("Sending UpdateMatch");

            try
            {
                // A headless host reports through the headless match service and a client through
                // the regular one.
                Match res = HeadlessMasterClient.IsRunning ? _headlessMatchService.UpdateMatch(match) : _matchService.UpdateMatch(match);
                if (res != null)
                {
                    return res;
                }
            }
            catch (Exception ex)
            {               
                // A thrown exception is logged and counts as one failed try, so the loop goes on
                // to the next attempt.
                Debug.Log("Sending UpdateMatch exception: " + ex);
            }

            Debug.LogWarning("UpdateMatch failed for " + i + " time.");
            System.Threading.Thread.Sleep(100 * i);
        }
        return null;
    }

    /// <summary>
    /// Records the finished match id first, so reward and bonus calls can use it. Only the game
    /// master reports. It finishes the game without reporting when the local player lacks a
    /// database id outside headless, is a spectator, or no match was started. Otherwise it fills in
    /// the result and each player's final stats, then queues the update and finishes the game in
    /// that task's callback.
    /// </summary>
    public void EndCurrentMatch()
    {
        lastFinishedMatchID = GetCurrentMatchID();

        if (NetworkManager.IsGameMaster)
        {
            Assets._Client.IPlayer localPlayer = Assets._Manager.PlayerManager.instance.InputPlayer;

            if ((localPlayer.UserDBID <= 0 && !HeadlessMasterClient.IsRunning) || localPlayer.IsSpectator || currentMatch == null)
            {
                if (currentMatch == null)
                {
                    Debug.LogWarning("currentMatch==null");
                }

                Assets.game.GameManager.instance.FinishGame();
                return;
            }

            AddMatchResult(currentMatch);

            int i = 0;
            foreach (Assets._Client.IPlayer player in Assets._Manager.PlayerManager.instance.PlayersInRoomOnStart)
            {
                // Index i pairs each start player with the stat StartMatch built for them, so both
                // lists must still match in length and order.
                UserMatchStat stat = currentMatch.UserStats[i++];
                stat.MatchCompleted = true;
                // WinnerTeam holds the Winner enum's name from AddMatchResult, and stat.Team holds
                // the player's team name from the start pass; a stat wins when the two strings are
                // equal.
                UpdateMatchStats(stat, player, true, currentMatch.WinnerTeam.Equals(stat.Team));

                // Overwrites the true set above: MatchCompleted ends false whenever the
                // GameManager's Winner is Team.None.
                stat.MatchCompleted = Assets.game.GameManager.instance.Winner != Assets._Client.Team.None;
            }

            Optimal(() => UpdatePracticeMatch(currentMatch), (m, t) => Assets.game.GameManager.instance.FinishGame());       
        }
    }

    /// <summary>
    /// Sets the winner name and UTC finish time, then the winner's points left: the ticket count
    /// for ConquestPoint, or the absolute kill-point difference for DeathMatch (west 30 and east 22
    /// give 8). Other modes leave it unset. Any exception is logged, so ending the match goes on.
    /// </summary>
    private void AddMatchResult(Match match)
    {
        try
        {
            match.WinnerTeam = Assets.game.GameManager.instance.Winner.ToString();
            match.FinishedAt = DateTime.UtcNow;

            GameMode mode = InGameSettings.currentInstance.gameMode;

            if (mode == GameMode.ConquestPoint)
            {
                TicketCaptureQuest cQuest = QuestManager.instance.GetQuest<TicketCaptureQuest>();

                if(cQuest != null)
                {
                    match.WinnerTeamPointsLeft = cQuest.WinnerTicketsCount;
                }
            }
            else if (mode == GameMode.DeathMatch)
            {
                DeathMatchQuest dQuest = QuestManager.instance.GetQuest<DeathMatchQuest>();

                if(dQuest != null)
                {
                    match.WinnerTeamPointsLeft = Mathf.Abs(dQuest.WestTeamKillPointsCount - dQuest.EastTeamKillPointsCount);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// The start pass (finish false) fills user id, character, team and IsTeam; the finish pass
    /// copies score, cash, level, UTC finish time and the win flag. A null stat gets a new record.
    /// The entity cast runs in both passes, so an entity that is not a Hero throws even at start.
    /// </summary>
    public UserMatchStat UpdateMatchStats(UserMatchStat stat, Assets._Client.IPlayer playerInfo, bool finish, bool isWinner=false)
    {
        Hero hero = (Hero)EntityManager.instance.GetEntity(playerInfo.HeroID);

        if (stat == null)
        {
            stat = new UserMatchStat();
        }

        if (!finish)
        {
            stat.UserId = playerInfo.UserDBID;
            stat.Character = playerInfo.CharacterName;
            stat.Team = playerInfo.Team.ToString();
            // True only when this player and every start player on the same team have IsTeam; for
            // example, one solo player on a team makes it false for all of that team.
            stat.IsTeam = playerInfo.IsTeam && Assets._Manager.PlayerManager.instance.PlayersInRoomOnStart.Where(p => p.Team == playerInfo.Team).All(p => p.IsTeam);
        }
        else
        {                     
            stat.Kills = hero.Score.Kills; 
            stat.Assists = hero.Score.Assists; 
            stat.Deaths = hero.Score.Deaths;
            stat.EarnedGold = (int)hero.Wallet.TotalCash; 
            stat.Level = hero.Lvl;
            stat.FinishedAt = DateTime.UtcNow;
            stat.IsWin = isWinner;
        }
       
        return stat;
    }

    #endregion

    public AsyncTask MatchUpdateTask
    {
        get { return _matchUpdateTask; }
    }

    public ServiceCallbackManager ServiceCallbackManager
    {
        get { return _serviceCallbackManager; }
    }

    /// <summary>
    /// Setting it to true logs an error. When nobody is logged in, it also creates a user named
    /// after the player, or after a random bot name when the player name is empty or null.
    /// </summary>
    public static bool ServiceCrash
    {
        get { return _serviceCrash; }
        set
        {
            _serviceCrash = value;

            if (_serviceCrash)
            {
                Debug.LogError("ServiceCrash set to TRUE!");
                if (User == null)
                {
                    User = new User();
                    User.Username = PlayerAccount.PlayerName.IsEmptyOrNull() ? Assets._Others.Names.botNames.RandomName : PlayerAccount.PlayerName;
                }
            }
        }
    }

    public JsonArchiveService JsonArchiveService
    {
        get { return _jsonArchiveService; }
        set { _jsonArchiveService = value; }
    }

    public ScoreboardService ScoreBoardService
    {
        get { return _scoreBoardService; }
    }

    public GlobalStatService GlobalStatService
    {
        get { return _globalStatService; }
    }

    #region Local saving

    /// <summary>
    /// Writes the profile, inventory and rotation under the keys UserProfile, Inventory and
    /// CharacterRotation. Each step saves the prefs store, and it is saved once more at the end.
    /// </summary>
    public void SaveOutGameDataToLocalFile()
    {
        SaveUserProfileToLocalJSON();
        SaveInventoryToLocalJSON();
        SaveCurrentRotationToLocalJSON();

        Assets._Others.Tools.GalmetecPrefs.Save(); 
    }

    /// <summary>
    /// Order matters: the inventory load attaches to the profile and returns early when no profile
    /// exists, so the profile must load first.
    /// </summary>
    public void LoadOutGameDataFromLocalFile()
    {
        LoadUserProfileFromLocalJSON();
        LoadInventoryFromLocalJSON();
        LoadCurrentRotationFromLocalJSON();
    }

    /// <summary>
    /// Serializes the whole profile, inventory included, into the FileEncrypted container. A null
    /// profile is logged and skipped, and serialization or storage errors are logged rather than
    /// thrown.
    /// </summary>
    private void SaveUserProfileToLocalJSON()
    {
        try
        {
            if (_outGameUserProfile == null)
            {
                Debug.LogError("can't save user profile because it is null");
                return;
            }

            string json = _outGameUserProfile.ToJson();

            Assets._Others.Tools.GalmetecPrefs.SetString("UserProfile", json, Assets._Others.Tools.ContainerType.FileEncrypted);
            Assets._Others.Tools.GalmetecPrefs.Save();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Replaces the profile from the stored JSON but keeps the inventory object already held, if
    /// any, so a loaded profile never replaces the live inventory.
    /// </summary>
    private void LoadUserProfileFromLocalJSON()
    {
        string json = Assets._Others.Tools.GalmetecPrefs.GetString("UserProfile");

        Inventory inv = _outGameUserProfile != null ? _outGameUserProfile.Inventory : null;
   
        _outGameUserProfile = json.ToObject<UserProfile>();

        if (inv != null)
        {
            _outGameUserProfile.Inventory = inv;
        }
    }

    /// <summary>
    /// Does nothing when there is no profile or inventory; errors are logged rather than thrown.
    /// </summary>
    public void SaveInventoryToLocalJSON()
    {
        try
        {
            if (OutGameUserProfile == null || OutGameUserProfile.Inventory == null)
            {
                return;
            }

            string json = OutGameUserProfile.Inventory.ToJson();
            Assets._Others.Tools.GalmetecPrefs.SetString("Inventory", json, Assets._Others.Tools.ContainerType.FileEncrypted);
            Assets._Others.Tools.GalmetecPrefs.Save();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Rebuilds the page objects from PagesCount, numbered from 0, then files each item on the page
    /// at its PageNo. For example, PagesCount 3 gives pages 0, 1 and 2, and an item with PageNo 2
    /// lands on the last page. Every PageNo must be below PagesCount.
    /// </summary>
    public void LoadInventoryFromLocalJSON()
    {
        string json = Assets._Others.Tools.GalmetecPrefs.GetString("Inventory");
        var inv = json.ToObject<Inventory>();

        if (_outGameUserProfile == null)
        {
            Debug.LogError("Trying to load inventory from local file while OutGameUserProfile==null");
            return;
        }
        _outGameUserProfile.Inventory = inv;
  
        for (int i = 0; i < OutGameUserProfile.Inventory.PagesCount; i++)
        {
            OutGameUserProfile.Inventory.Pages.Add(new EquipmentPage(i));
        }
    
        foreach (var item in OutGameUserProfile.Inventory.Items)
        {
            OutGameUserProfile.Inventory.Pages[item.PageNo].AddItem(item);
            
        }
    }

    /// <summary>
    /// CurrentRotation must be set; the result is stored in the FileEncrypted container and saved
    /// at once.
    /// </summary>
    public void SaveCurrentRotationToLocalJSON()
    {
        string json= CurrentRotation.ToJson();
        Assets._Others.Tools.GalmetecPrefs.SetString("CharacterRotation", json, Assets._Others.Tools.ContainerType.FileEncrypted);
        Assets._Others.Tools.GalmetecPrefs.Save();
    }

    /// <summary>
    /// An empty stored string keeps the current rotation as it is.
    /// </summary>
    public void LoadCurrentRotationFromLocalJSON()
    {
        string json = Assets._Others.Tools.GalmetecPrefs.GetString("CharacterRotation");

        if (json == string.Empty)
        {
            return;
        }

        CurrentRotation = json.ToObject<CharacterRotation>();
    }

    #endregion

    /// <summary>
    /// Runs only in multiplayer. The local hero's stats go with the logged-in user. Any other
    /// entity is updated only when it is registered in _botUsers.
    /// </summary>
    public void UpdateHeroDataOnLevelUp(Assets._Controllable.BasicEntity.IEntityControllable entity)
    {
        if (entity == null || !NetworkManager.instance.isMultiplayer)
        {
            return;
        }

        if (entity!= Assets._Manager.PlayerManager.instance.LocalHero.LocalEntity)
        {
            if (_botUsers.ContainsKey(entity))
            {
                UpdatePlayerStats(entity, _botUsers[entity]);
            }
        }
        else
        {
            UpdatePlayerStats(Assets._Manager.PlayerManager.instance.LocalHero, User);
        }


    }

    /// <summary>
    /// Maps Unity's runtime platform to the service's target platform. Web players count as WebGL
    /// and desktop players as Standalone, and any unlisted platform falls back to Editor.
    /// </summary>
    public TargetPlatform GetPlatrofmType()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return TargetPlatform.Android;

            case RuntimePlatform.IPhonePlayer:
                return TargetPlatform.iOS;

            case RuntimePlatform.OSXWebPlayer:
            case RuntimePlatform.WindowsWebPlayer:
                return TargetPlatform.WebGL;

            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                return TargetPlatform.Editor;

            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.LinuxPlayer:
                return TargetPlatform.Standalone;
            default:
                return TargetPlatform.Editor;
        }
    }

    /// <summary>
    /// Routes the service client's logging through CustomLogger at Information level.
    /// </summary>
    private void DebugOn()
    {
        LoggingConfiguration.DefaultLogger = new CustomLogger();
        LoggingConfiguration.LoggerLevel = LogLevel.Information;

    }

    /// <summary>
    /// Undoes the registrations from InitServices and flushes pending async calls before the base
    /// singleton tears down.
    /// </summary>
    protected void OnDestroy()
    {
        SessionHelper.OnSessionErrorAction -= OnSessionErrorCallback;
        TaskInspector.ServiceErrorHandler = null;

        if (_serviceCallbackManager != null && _serviceCallbackManager.AsyncCallManager != null)
        {
            _serviceCallbackManager.AsyncCallManager.Flush();
        }

        base.OnDestroy();
    }

    /// <summary>
    /// True only when an instance exists and its InitServices has completed.
    /// </summary>
    public static bool IsInited
    {
        get
        {
            return instance != null && instance._isInited;
        }
    }

    /// <summary>
    /// Shared guard for the request methods, logging one fixed warning whatever the caller; most
    /// callers then return without invoking their callback.
    /// </summary>
    bool IsUserNull()
    {
        if (User == null)
        {
            Assets._Debug.DebugManager.LogWarning("Cannot get user characters. Logged user is null.");
            return true;
        }

        return false;
    }

    #region Gag
    [Obsolete("Forbidden! Do not use this!")]
    public void GenerateInventoryForAllUsers(Action<object, AsyncTask> callback, string itemId)
    {
        StartCoroutine(GenerateItemsForUsers(callback, itemId));

    }

    [Obsolete("Forbidden! Do not use this!")]
    public void GenerateInventoryForUser(Action<object, AsyncTask> callback, int userId, string itemId)
    {
        StartCoroutine(GenerateItemForUser(callback, itemId, userId));
    }

    [Obsolete("Forbidden! Do not use this!")]
    public void GenerateInventoryForCurrentUser(Action<object, AsyncTask> callback, int userId)
    {
        StartCoroutine(GenerateItemsForUser(callback, userId));

    }

    /// <summary>
    /// The outer loop makes a single pass. It queues an insert for each init-data item whose DefId
    /// matches, and waits 2 seconds after every item checked, matching or not.
    /// </summary>
    private IEnumerator GenerateItemsForUsers(Action<object, AsyncTask> callback, string itemId)
    {
        for (int i = 4; i < 5; i++)
        {
            foreach (var item in PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems)
            {
                if (item.DefId == itemId)
                {
                    AsyncTask task = new AsyncTask();
                    task.Callback = callback;
                    task.TaskMethod =
                        () => _inventoryService.Test_InsertItem(i, EquipmentItemToDBItem(item), false);
                    _serviceCallbackManager.AddTask(task);
                }
                yield return new WaitForSeconds(2);
            }
        }
    }

    /// <summary>
    /// Yields one frame after each init-data item checked, and queues an insert for the given user
    /// only on a DefId match.
    /// </summary>
    private IEnumerator GenerateItemForUser(Action<object, AsyncTask> callback, string itemId, int userId)
    {
        foreach (var item in PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems)
        {
            if (item.DefId == itemId)
            {
                AsyncTask task = new AsyncTask();
                task.Callback = callback;
                task.TaskMethod =
                    () => _inventoryService.Test_InsertItem(userId, EquipmentItemToDBItem(item), false);
                _serviceCallbackManager.AddTask(task);
            }
            yield return 0;
        }
    }
    
    /// <summary>
    /// Queues an insert for every init-data item, 2 seconds apart, so 20 items take about 40
    /// seconds.
    /// </summary>
    private IEnumerator GenerateItemsForUser(Action<object, AsyncTask> callback,  int userId)
    {
        foreach (var item in PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems)
        {        
            AsyncTask task = new AsyncTask();
            task.Callback = callback;
            task.TaskMethod =
                () => _inventoryService.Test_InsertItem(userId, EquipmentItemToDBItem(item), false);
            _serviceCallbackManager.AddTask(task);        
            yield return new WaitForSeconds(2);
        }
    }

    /// <summary>
    /// Only DefId is copied into the new service item.
    /// </summary>
    private Item EquipmentItemToDBItem(Assets._OutGame.EquipmentItem item)
    {
        return new Item
                         {
                             DefId = item.DefId,
                         };
    }

    [Obsolete("Forbidden! Do not use this!")]
    public void DeleteAllItemsFromAllUsers(Action<object, AsyncTask> callback)
    {
        StartCoroutine(RemoveItemsForUsers(callback));
    }

    /// <summary>
    /// Walks the current profile's items and queues one removal per second for the logged-in user.
    /// </summary>
    private IEnumerator RemoveItemsForUsers(Action<object, AsyncTask> callback)
    {
            int i = 1;

            foreach (Item item in OutGameUserProfile.Inventory.Items)
            {
                AsyncTask task = new AsyncTask();
                task.Callback = callback;
                task.TaskMethod =
                    () => _inventoryService.Test_RemoveItem(User.UserId, item.Id);
                _serviceCallbackManager.AddTask(task);

                yield return new WaitForSeconds(1);
            }
    }

    #endregion


    /// <summary>
    /// Builds a user with one device id and a name and queues AddUser; it runs with no login check.
    /// </summary>
    public void CreateUser(string userName, string userDeviceID, Action<object, AsyncTask> createUserCallback)
    {

        var user = new User();

        AsyncTask asyncTask = new AsyncTask();

        user.DevicesList.Add(userDeviceID);
        user.Username = userName;

        asyncTask.Callback = createUserCallback;
        asyncTask.TaskMethod = () => _userService.AddUser(user);

        _serviceCallbackManager.AddTask(asyncTask);
    }

    /// <summary>
    /// Passes the JSON text unchanged to the archive service's database update.
    /// </summary>
    public void UpdateInitDataToDB(string json, Action<object, AsyncTask> callback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _jsonArchiveService.UpdateDbFromJson(json);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Returns silently, without calling back, when nobody is logged in.
    /// </summary>
    public void GetLastUserMatch(Action<object, AsyncTask> callback)
    {
        if (User == null)
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _userMatchesService.GetLastUserMatch(User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// With no user, or a user id of zero or less, it calls back at once with a null result and a
    /// new task instead of asking the service.
    /// </summary>
    public void GetAfterMatchRewards(long lastMatchId, Action<object, AsyncTask> callback)
    {
        if (User==null || User.UserId <= 0)
        {
            callback(null, new AsyncTask());
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _matchService.GetReward(lastMatchId, User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Returns false when no instance exists, no user is set, or the service is flagged as crashed;
    /// only the first two cases log an error.
    /// </summary>
    public static bool ServiceManagerCheck()
    {
        if (PersistentSingleton<ServiceManager>.instance == null)
        {
            Assets._Debug.DebugManager.LogError("Service Manager must be instantinated!");
            return false;
        }

        if (ServiceManager.User == null)
        {
            Assets._Debug.DebugManager.LogError("User must exist in ServiceManager!");
            return false;
        }

        if (ServiceManager.ServiceCrash)
        {
            return false;
        }

        return true;
    }

    public void AddOutGameItemDefToDB(ItemDef equipmentItemToDbItemDef)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _inventoryService.Test_InsertDefItem(equipmentItemToDbItemDef);
        task.Callback = AddOutGameItemCallback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// A non-null result is cast to bool for the log, so the service must return a bool here.
    /// </summary>
    private void AddOutGameItemCallback(object obj, AsyncTask task)
    {
        if (obj == null)
        {
            Debug.LogError("Couldn't add item def to db!");
            return;
        }

        Debug.Log("Added item def to db: " + (bool)obj);
    }

    public void AddRandomItemDefsToDB()
    {
        StartCoroutine(DelayAddRandomItemsToDB());
    }


    /// <summary>
    /// Waits 0.2 s once, then queues every randomized item definition in one pass; non-randomized
    /// items go through DelayAddItemsToDB.
    /// </summary>
    private IEnumerator DelayAddRandomItemsToDB()
    {
        if (PersistentSingleton<InitDataManager>.instance != null && PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems!=null)
        {
            yield return new WaitForSeconds(0.2f);

            foreach(Assets._OutGame.EquipmentItem equipmentItem in PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems)
            {
                if (equipmentItem.IsItemRandomized)
                {
                    AddRandomItemDefToDB(EquipmentItemToDBRandomItemDef(equipmentItem));
                }
            }
        }
    }

    private void AddRandomItemDefToDB(RandomItemDef equipmentItemToDbRandomItemDef)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _inventoryService.Test_InsertRandomDefItem(equipmentItemToDbRandomItemDef);
        task.Callback = AddOutGameItemCallback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Sizes are truncated to int, and Tier is the enum's numeric value, unlike
    /// EquipmentItemToDBItemDef, which stores the value's position.
    /// </summary>
    private RandomItemDef EquipmentItemToDBRandomItemDef(Assets._OutGame.EquipmentItem equipmentItem)
    {
        RandomItemDef itemDef = new RandomItemDef();
        itemDef.BodyPart = equipmentItem.ItemType.ToString();
        itemDef.GameId = equipmentItem.DefId;
        itemDef.SizeX = (int)equipmentItem.Size.x;
        itemDef.SizeY = (int)equipmentItem.Size.y;
        itemDef.Tier = (int)equipmentItem.ProficiencyTier;

        Debug.Log(equipmentItem.ProficiencyTier + ": " + (int)equipmentItem.ProficiencyTier);

         return itemDef;
    }
    
    public void AddItemDefsToDB()
    {
        StartCoroutine(DelayAddItemsToDB());
    }

    private IEnumerator DelayAddItemsToDB()
    {
        if (PersistentSingleton<InitDataManager>.instance != null && PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems != null)
        {
            yield return new WaitForSeconds(0.2f);

            foreach (Assets._OutGame.EquipmentItem equipmentItem in PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems)
            {
                if (!equipmentItem.IsItemRandomized)
                {
                    AddOutGameItemDefToDB(EquipmentItemToDBItemDef(equipmentItem));
                }
            }
        }
    }

    /// <summary>
    /// The Google Play id is the store product id with "_android" appended, so sword_01 becomes
    /// sword_01_android. Tier is the position of ProficiencyTier in the array from Enum.GetValues,
    /// which is sorted by value. With values 0, 10 and 20, tier 20 is stored as 2, and a value not
    /// found stays 0.
    /// </summary>
    private ItemDef EquipmentItemToDBItemDef(Assets._OutGame.EquipmentItem outGameInventoryItem)
    {
        if (outGameInventoryItem == null)
        {
            return null;
        } 

        ItemDef itemDef = new ItemDef();
        itemDef.AppStoreProductId = outGameInventoryItem.ProductId;
        itemDef.GooglePlayStoreProductId = outGameInventoryItem.ProductId+"_android";
        itemDef.GameId = outGameInventoryItem.DefId;
        itemDef.IsStackable = outGameInventoryItem.IsStackable;
        itemDef.Rarity = outGameInventoryItem.Rarity.ToString();
        itemDef.SizeX = (int)outGameInventoryItem.Size.x;
        itemDef.SizeY = (int)outGameInventoryItem.Size.y;

        System.Array enumArr = Enum.GetValues(typeof(EquipmentItemProficiencyTier));

        int value=0;

        for (int i = 0; i < enumArr.Length; i++)
        {
            if ((int)enumArr.GetValue(i) == (int)outGameInventoryItem.ProficiencyTier)
            {
                value = i;
                break;
            } 
        }
        itemDef.Tier = value;
        itemDef.Type = outGameInventoryItem.ItemType.ToString();
        itemDef.GameCharId = outGameInventoryItem.HeroDefId;


        return itemDef;
    }

    #region box load
    /// <summary>
    /// Removes, from userId, every item in the current profile's inventory, two seconds apart; the
    /// item ids come from that profile, not from the target user.
    /// </summary>
    public void RemoveAllItems(int userId, Action<object, AsyncTask> callback)
    {
        StartCoroutine(DelayedRemoveAllItems(userId, callback));
    }

    private IEnumerator DelayedRemoveAllItems(int userId, Action<object, AsyncTask> callback)
    { 
        foreach (Item item in OutGameUserProfile.Inventory.Items)
        {
            AsyncTask task = new AsyncTask();
            task.Callback = callback;
            task.TaskMethod =
                () => _inventoryService.Test_RemoveItem(userId, item.Id);
            _serviceCallbackManager.AddTask(task);

            yield return new WaitForSeconds(2);
        }
    }

    public void AddItemsFromCategory(int userId, EquipmentItemType itemType, Action<object, AsyncTask> callback)
    {
        StartCoroutine(DelayedAddItemsFromCategory(userId, itemType, callback));
    }

    /// <summary>
    /// Queues inserts only for init-data items of the given type, waiting 2 seconds after each
    /// match only.
    /// </summary>
    private IEnumerator DelayedAddItemsFromCategory(int userId, EquipmentItemType itemType, Action<object, AsyncTask> callback)
    {
        foreach (Assets._OutGame.EquipmentItem equipmentItem in PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems)
        {
            if(equipmentItem.ItemType ==itemType)
            {
                AsyncTask task = new AsyncTask();
                task.Callback =callback;
                task.TaskMethod =
                        () => _inventoryService.Test_InsertItem(userId, EquipmentItemToDBItem(equipmentItem), false);
                _serviceCallbackManager.AddTask(task);

                yield return new WaitForSeconds(2);
            }
        }
    }
    #endregion

    /// <summary>
    /// Returns silently when nobody is logged in; the result is the user's overflow items.
    /// </summary>
    public void GetOverflowItemsForCurrentUser(Action<object, AsyncTask> callback)
    {
        if (User == null)
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => InventoryService.GetUserOverflowItems(User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Logs an error and returns without calling back when nobody is logged in.
    /// </summary>
    public void GetCurrentUserInventory(Action<object, AsyncTask> callback)
    {
        if (User == null)
        {
            Debug.LogError("There is no current user to download inventory!");
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => InventoryService.GetUserInventory(User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Builds one reagent per ReagentType except None, each with the same amount; three types plus
    /// None with amount 5 give three entries of 5. User is read when the task runs, so someone must
    /// be logged in by then.
    /// </summary>
    public void Test_AddReagents(int amount, Action<object, AsyncTask> callback)
    {
        List<Reagent> reagents = new List<Reagent>();


        Array enumArr = Enum.GetValues(typeof(ReagentType));

        foreach (ReagentType enumValue in enumArr)
        {
            if (enumValue == ReagentType.None)
            {
                continue;
            }

            Reagent re = new Reagent();
            re.Type = enumValue.ToString();
            re.Quantity = amount;
            reagents.Add(re);
        }


        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _userProfileService.Test_AddReagents(User.UserId, reagents);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Needs no user; it fetches store prices and product ids.
    /// </summary>
    public void GetPrices(Action<object, AsyncTask> callback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod =  () => _shoppingService.GetStorePricesAndProductIds();
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// User is read when the task runs, so someone must be logged in by then.
    /// </summary>
    public void GetNextPageProductId(Store storeType,Action<object, AsyncTask> callback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod =  () => _shoppingService.GetNextPageProductIdAvailable(User.UserId, storeType);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Medium priority; the store type argument is not sent to the service.
    /// </summary>
    public void IsPurchasePossible(string skinDefId, ProductType itemType, Store storeType, Action<object, AsyncTask> callback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod =  () => _shoppingService.IsPurchasePossible(User.UserId, skinDefId, itemType);
        task.Callback = callback;
        task.Priority = AsyncTaksPriorityEnum.Medium;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Sends the receipt text, product id and store to the service for the logged-in user, at
    /// Medium priority.
    /// </summary>
    public void FinishPurchase(string recipe, string productId, Store storeType, Action<object, AsyncTask> callback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _shoppingService.PurchaseProduct(User.UserId, productId, recipe, storeType);
        task.Callback = callback;
        task.Priority = AsyncTaksPriorityEnum.Medium;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Redeems the code for the logged-in user, whose id is read when the task runs.
    /// </summary>
    public void ReedemCode(string code, Action<object, AsyncTask> callback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _shoppingService.PurchaseProductByCode(User.UserId, code);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    public void GetUserReagents(Action<object, AsyncTask> callback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => UserProfileService.GetUserReagents(User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    public void GetUserPendingTransaction(Action<object, AsyncTask> callback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _shoppingService.GetUserPendingTransaction(User.UserId);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Logs and returns without calling back when nobody is logged in; otherwise it buys the item
    /// with reagents.
    /// </summary>
    public void GetForReagents(string gameItemId, ProductType itemType, Action<object, AsyncTask> callback)
    {
        if (User == null)
        {
            Debug.LogError("User == null");
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _shoppingService.PurchaseProductForReagents(User.UserId, gameItemId, itemType);
        task.Callback = callback;
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// The callback replaces the shared rotation only on a non-null result, so a failed fetch keeps
    /// the previous rotation.
    /// </summary>
    public void GetCharacterRotation()
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _characterRotationService.GetCurrentRotation();
        task.Callback = GetCharacterRotationCallback;
        _serviceCallbackManager.AddTask(task);    
    }

    public void GetCharacterRotationCallback(object obj, AsyncTask task)
    {
        if (obj == null)
        {
            Debug.LogError("Unable to get fresh character rotation!");
            return;
        }

        _currentRotation = (CharacterRotation)obj;
    }

    /// <summary>
    /// Pings the service only when a user is set, the session is not marked broken, and the account
    /// is logged in. The action runs only when the ping result is true; a false or null result does
    /// nothing here.
    /// </summary>
    public void CheckSession(System.Action calledWhenSessionIsValid=null)
    {
        if (User == null || IsSessionBroken)
        {
            return;
        }

        if (!PlayerAccount.IsLoggedIn)
        {
            return;
        }

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => _userService.PingUser(User.UserId);
        task.Callback = (o, t) => { if (calledWhenSessionIsValid != null && o != null && (bool)o) { calledWhenSessionIsValid(); } };
        _serviceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Set at the end of InitServices and read by IsInited.
    /// </summary>
    private bool _isInited;

    /// <summary>
    /// Ignored when the account is not logged in. It marks the session broken, which stops
    /// CheckSession and match updates, and shows the session-expired popup except in the after-game
    /// state.
    /// </summary>
    private void OnSessionErrorCallback()
    {
        Debug.LogWarning("Session expired " + GameStateManager.Current.Type);

        if (!PlayerAccount.IsLoggedIn)
        {
            return;
        }

        IsSessionBroken = true;

        if (GameStateManager.Current.Type!= GameStateType.AfterGame)
        {
            _GUI._Daikon.Popup.UIPopup.instance.Show(_GUI._Daikon.Popup.UIPopup.PopupType.SESSION_EXPIRED,
                                                     new[] { new _GUI._Daikon.Popup.UIDialog.OnButtonClick(OnSessionErrorOK) });
        }        
    }

    /// <summary>
    /// Listeners run before the account reconnect starts.
    /// </summary>
    private void OnSessionErrorOK()
    {
        AfterSessionErrorOnReconnectClick();
        PlayerAccount.ReconnectAccount();
    }



    /// <summary>
    /// Uses lastFinishedMatchID, so it applies to the match EndCurrentMatch last recorded; the
    /// bonus type is sent as its int value.
    /// </summary>
    public void AddBonusReagents(BonusType type, Action<object, AsyncTask> addBonusReagentsCallback)
    {
        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => UserMatchService.AddBonusReagents(lastFinishedMatchID, User.UserId, (int)type);
        task.Callback = addBonusReagentsCallback;
        _serviceCallbackManager.AddTask(task);
    }
}
