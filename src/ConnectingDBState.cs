/*
 * Runs the account-connection phase of startup. Once the service check finishes, it either falls
 * back to a local user when services crashed, or logs in by social ID or device UUID, or first
 * checks a typed player name; then it downloads profile, inventory and rotation data and moves to
 * the main menu or the tutorial. Server calls are queued as AsyncTask objects on
 * ServiceCallbackManager and resume through callbacks, while login results arrive via
 * LoginCallback only while GUI events are registered. An unknown account is created, given a
 * profile and logged in again. Failures go through ConnectionFailed, which offers retry and
 * sometimes offline mode.
 */
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Popup;
using Assets._Manager;
using Assets._Others;
using Assets._Others.Tools;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using System;
using System.Collections;
using UnityEngine;

public class ConnectingDBState : GameState
{
    /// <summary>
    /// Seconds each download step in SetupOutGameData may take, measured in Time.time from
    /// startedTaskTime.
    /// </summary>
    private const float maxTaskTime = 30;

    /// <summary>
    /// Set in Awake, so it points at the most recently awakened instance.
    /// </summary>
    public static ConnectingDBState instance;

    /// <summary>
    /// Filled in EnterLogic and read in PostEnterGUI and UserNameExistsCallback, which would throw
    /// if it were still null there.
    /// </summary>
    private LoginState loginState = null;
    /// <summary>
    /// Shared by every timed wait; each wait must call StartTask first or it inherits the previous
    /// step's start time.
    /// </summary>
    private float startedTaskTime = 0.0f;

    #region Own Methods

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public override void EnterLogic()
    {
        base.EnterLogic();

        loginState = GameStates.instance.GetGameStateItem(GameStateType.Login).State as LoginState;
    }

    public override void ExitLogic()
    {
        base.ExitLogic();
    }

    public override void EnterGUI()
    {
        base.EnterGUI();

        // The cast result is used without a null check, so the menu registered for
        // UIMenuType.Login must be a UILogin.
        UILogin login = UIMenuManager.GoToMenu(UIMenuType.Login) as UILogin;
        login.Hide();

        StartCoroutine(PostEnterGUI());
    }

    public override void ExitGUI()
    {
        base.ExitGUI();

        StopCoroutine(PostEnterGUI());
    }

    /// <summary>
    /// Waits for ServiceManager's service check, then picks one login path, for example not logged
    /// in, recovering and social logged in leads to LoginBySocialID, while not recovering on an
    /// editor platform leads to LoginByDeviceUUID.
    /// </summary>
    private IEnumerator PostEnterGUI()
    {
        UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_DB);
        while (!ServiceManager._serviceChecked) yield return null;
        UIPopup.instance.Hide();

        // With services crashed no server login happens; a local User gets the stored player name,
        // or a random bot name when that is empty.
        if (ServiceManager.ServiceCrash)
        {
            ServiceManager.User = new Galmetec.ServerEngine.Client.Model.User();
            ServiceManager.User.Username = (PlayerAccount.PlayerName.IsEmptyOrNull()) ? Names.botNames.RandomName : PlayerAccount.PlayerName;
            GoToNextState();
            yield break;
        }

        Debug.Log("UUID: " + PlayerAccount.PlayerUUID + " PlayerName: " + PlayerAccount.PlayerName +
            "\nAccountLoginState: " + PlayerAccount.IsLoggedIn);

        if (PlayerAccount.IsLoggedIn == false)
        {
            if (PlayerAccount.IsRecovering == true)
            {
                if (SocialManager.instance.IsLoggedIn == true)
                {
                    LoginBySocialID();
                }
                else
                {
                    LoginByDeviceUUID();
                }
            }
            else
            {
                // The social login result is not handled in this method, and editor platforms
                // always take the device UUID path instead.
                if (PlayerAccount.UseSocial == true && Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
                {
                    SocialManager.instance.Login(); //Works only for not Editors
                }
                else
                {
                    LoginByDeviceUUID();
                }
            }
        }
        else
        {
            // An already logged-in player who typed a name must have it checked on the server
            // before data is downloaded.
            if (loginState.PlayerNameWasEntered == true)
            {
                CheckIfUserNameExists();
            }
            else
            {
                OnLoginSuccess();
            }
        }

        yield break;
    }

    public void CheckIfUserNameExists()
    {
        StartCoroutine(CheckIfUserNameExists(PlayerAccount.PlayerName));
    }

    public void LoginByDeviceUUID()
    {
        UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_DB);
        ServiceManager.instance.LoginByDeviceUUID(PlayerAccount.PlayerUUID);
    }

    /// <summary>
    /// If CurrentPlatform is neither platform, nothing is sent and no popup is shown.
    /// </summary>
    public void LoginBySocialID()
    {
        if (SocialManager.instance.CurrentPlatform == SocialPlatform.GameCenter)
            LoginByGameCenterID();
        else if (SocialManager.instance.CurrentPlatform == SocialPlatform.GooglePlayGameServices)
            LoginByGameServicesID();
    }

    public void LoginByGameCenterID()
    {
        UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_DB);
        ServiceManager.instance.LoginByGameCenterID(SocialManager.instance.UserID);
    }

    public void LoginByGameServicesID()
    {
        UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_DB);
        ServiceManager.instance.LoginByGameServicesID(SocialManager.instance.UserID);
    }

    /// <summary>
    /// Subscribed in RegisterGUIEvents; result codes other than these two are ignored and leave the
    /// connecting popup showing.
    /// </summary>
    public void OnLoginResult(ResultCodes result)
    {
        switch (result)
        {
            case ResultCodes.LoginSuccess:
                OnLoginSuccess();
                break;
            case ResultCodes.WrongLogin:

                OnLoginFailed();
                break;
        }
    }

    /// <summary>
    /// Marks the account logged in, and when a social login and a server user both exist it stores
    /// the social ID and stops here if that ID conflicts, so no data download starts in that case.
    /// </summary>
    public void OnLoginSuccess()
    {
        Debug.Log("Login success");
        PlayerAccount.Login();  //device login -> login for every device | social login -> login for social account

        if (SocialManager.instance.IsLoggedIn && ServiceManager.User != null)
        {
            SocialManager.instance.SetUserSocialID(SocialManager.instance.UserID);

            if (SocialManager.instance.IsSocialIDConflicting(SocialManager.instance.UserID))
                return;          

            //else all ok, continue
        }

        StartCoroutine(RetrievePlayerAccount());
    }

    /// <summary>
    /// A wrong login is treated as an account that does not exist yet, so a new one is created.
    /// </summary>
    public void OnLoginFailed()
    {
        Debug.Log("UUID not found in DB");

        CreateUser();
    }

    public void OnLoginWrongOK()
    {
        GameStateManager.GoToState(GameStateType.Login);
    }

    #region Outgame data

    /// <summary>
    /// Polls each frame with no time limit until ServiceManager and its User exist; a user without
    /// a username is sent back to the Login state instead of downloading data.
    /// </summary>
    public IEnumerator RetrievePlayerAccount()
    {
        UIPopup.instance.Show(UIPopup.PopupType.RETRIEVING_DATA);
        while (PersistentSingleton<ServiceManager>.instance == null || ServiceManager.User == null)
        {
            yield return new WaitForEndOfFrame();
        }

        if (ServiceManager.User.Username.IsEmptyOrNull())
        {
            GameStateManager.GoToState(GameStateType.Login);
            yield break;
        }
        else
            StartCoroutine(SetupOutGameData());
    }

    /// <summary>
    /// Downloads data in a fixed order: profile, then inventory, then character rotation, then the
    /// in-app purchase refresh. The first three waits use CheckTaskTime, which aborts everything
    /// after maxTaskTime; for example StartTask at Time.time 10 fails once Time.time passes 40. The
    /// purchase wait only logs and carries on.
    /// </summary>
    public IEnumerator SetupOutGameData()
    {
        UIPopup.instance.Show(UIPopup.PopupType.RETRIEVING_DATA);

        //initial data download
        Debug.Log("Downloading ServiceManager.OutGameUserProfile");

        StartTask();
        // The local player name is replaced by the server username before the profile wait.
        PlayerAccount.PlayerName = ServiceManager.User.Username;
        while (ServiceManager.OutGameUserProfile == null)
        {
            yield return new WaitForEndOfFrame();
            CheckTaskTime();
        }

        Debug.Log("Downloading ServiceManager.OutGameUserProfile.Inventory");

        StartTask();
        // The inventory belongs to the profile, so this step must come after the profile wait
        // above.
        ServiceManager.OutGameUserProfile.Inventory.RefreshInventory(false);
        while (!ServiceManager.OutGameUserProfile.Inventory.IsInited)
        {
            yield return new WaitForEndOfFrame();
            CheckTaskTime();
        }

        Debug.Log("Downloading CharacterRotationService.CurrentRotation");

        StartTask();
        ServiceManager.instance.GetCharacterRotation();
        while (ServiceManager.CurrentRotation == null)
        {
            yield return new WaitForEndOfFrame();
            CheckTaskTime();
        }

        ServiceManager.instance.SaveOutGameDataToLocalFile();

        // Waits until no blocking popup is open before the purchase check starts its timer.
        while (UIPopup.IsCurrentPopupBlocking)
        {
            yield return null;
        }

        StartTask();
        while (InAppPurchaseManager.instance.Refreshed == false && InAppPurchaseManager.instance.BillingNotSupported == false)
        {
            yield return null;
            if (CheckIfTaskTimeExpired())
            {
                Debug.LogError("InAppPurchaseManager refresh failed");
                break;
            }
        }

        // Recovery ends only after all downloads, so a failure earlier keeps the recovering path
        // for the next attempt.
        PlayerAccount.IsRecovering = false;

        UIPopup.instance.Hide();

        GoToNextState();

        yield break;
    }

    #endregion

    #region Create Account

    /// <summary>
    /// Shows the popup, waits briefly, then queues the existence check with the escaped name; the
    /// answer arrives in UserNameExistsCallback.
    /// </summary>
    private IEnumerator CheckIfUserNameExists(string username)
    {
        Debug.Log("Checking if player name exists...");

        UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_DB);

        yield return new WaitForSeconds(0.1f);

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () =>
        {
            return ServiceManager.instance.UserService.IsUsernameExist(ConnectingDBState.EscapeUsername(username));
        };
        task.Callback = UserNameExistsCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);

        yield break;
    }

    /// <summary>
    /// A null result means the request failed, and retry returns to Login; false means the name is
    /// free, so it is saved; true clears the name and shows the name-taken popup.
    /// </summary>
    void UserNameExistsCallback(object obj, AsyncTask task)
    {
        if (obj == null)
        {
            ConnectionFailed(OnLoginWrongOK);
            return;
        }

        if ((bool)obj == false)
        {
            Debug.Log("Player name not found in DB");
            SetUserName();
            // Cleared so a later PostEnterGUI run goes straight to OnLoginSuccess instead of
            // checking the name again.
            loginState.PlayerNameWasEntered = false;
        }
        else
        {
            Debug.Log("Player name found in DB!!!");
            PlayerAccount.PlayerName = null;
            UIPopup.instance.Show(UIPopup.PopupType.PLAYER_NAME_EXISTS, new UIDialog.OnButtonClick[] { OnPlayerNameExistsOK }, false);
        }
    }

    public void OnPlayerNameExistsOK()
    {
        GameStateManager.GoToState(GameStateType.Login);
    }

    #region Login by Social ID

    public void CreateUserWithSocialID()
    {
        CreateUser();
    }

    #endregion

    /// <summary>
    /// Builds a new User with the social ID for the current platform. When a social ID is already
    /// stored the device UUID is cleared, and the device list holds PlayerUUID as its single entry.
    /// </summary>
    void CreateUser()
    {
        Debug.Log("Creating user..");

        User user = new User();
        if (SocialManager.instance.IsLoggedIn == true)
        {
            if (SocialManager.instance.CurrentPlatform == SocialPlatform.GameCenter)
            {
                user.GameCenterId = SocialManager.instance.UserID;
            }
            if (SocialManager.instance.CurrentPlatform == SocialPlatform.GooglePlayGameServices)
            {
                user.GooglePlayId = SocialManager.instance.UserID;
            }

            if (!PlayerAccount.PlayerSocialID.IsEmptyOrNull())
            {
                Debug.Log("Clearing UUID...");
                //reset the UUID in the case user tries to log in with new device ID
                PlayerAccount.PlayerUUID = null;
            }
        }

        var deviceList = new System.Collections.Generic.List<string>();
        deviceList.Add(PlayerAccount.PlayerUUID);
        user.DevicesList = deviceList;

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () =>
        {
            return ServiceManager.instance.UserService.AddUser(user);
        };
        task.Callback = CreateUserCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Queues profile creation for the new user ID; the reply goes to CreateUserProfileCallback.
    /// </summary>
    void CreateUserProfile(int userId)
    {
        Debug.Log("Creating user profile..");

        UserProfile userprofile = new UserProfile();

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () =>
        {
            return ServiceManager.instance.UserProfileService.AddUserProfile(userId);
        };
        task.Callback = CreateUserProfileCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Writes the name into the local User before the request, then sends the escaped name; the
    /// reply's Username may be an error marker checked in SetUserNameCallback.
    /// </summary>
    void SetUserName()
    {
        Debug.Log("Updating player name..");
        ServiceManager.User.Username = PlayerAccount.PlayerName;

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () =>
        {
            return ServiceManager.instance.UserService.SetUsername(ServiceManager.User.UserId, ConnectingDBState.EscapeUsername(ServiceManager.User.Username));
        };
        task.Callback = SetUserNameCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// On success the chain continues with profile creation; on failure the player is sent back to
    /// Login through a popup.
    /// </summary>
    void CreateUserCallback(object obj, AsyncTask task)
    {
        User user = obj as User;

        if (user != null)
        {
            Debug.Log("User registered");
            CreateUserProfile(user.UserId);
        }
        else    //back to login
        {
            Debug.Log("Couldn't create user!");
            UIPopup.instance.Show(UIPopup.PopupType.CANT_CREATE_ACCOUNT, new UIDialog.OnButtonClick[] { OnInvalidUsernameOK }, false);
        }
    }

    /// <summary>
    /// After the profile exists the same login path runs again, so LoginCallback leads to
    /// OnLoginSuccess and the data download.
    /// </summary>
    void CreateUserProfileCallback(object obj, AsyncTask task)
    {
        UserProfile userprofile = obj as UserProfile;

        if (userprofile != null)
        {
            Debug.Log("User profile created");

            //login again
            if (SocialManager.instance.IsLoggedIn)
                LoginBySocialID();
            else
                LoginByDeviceUUID();
        }
        else
        {
            ConnectionFailed(OnCrtiticalErrorClick);
        }
    }

    /// <summary>
    /// Known marker strings in Username map to their popups, and each clears the player name and
    /// returns to Login; any other name continues to the data download.
    /// </summary>
    void SetUserNameCallback(object obj, AsyncTask task)
    {
        User user = obj as User;

        if (user != null)
        {
            if (user.Username == "INVALID_NAME_WRONG_CHARACTERS")
            {
                Debug.Log("SetUserNameCallback: " + user.Username);
                PlayerAccount.PlayerName = null;
                UIPopup.instance.Show(UIPopup.PopupType.INVALID_USERNAME, new UIDialog.OnButtonClick[] { OnInvalidUsernameOK }, false);
            }
            else if (user.Username == "INVALID_NAME_NULL_OR_EMPTY")
            {
                Debug.Log("SetUserNameCallback: " + user.Username);
                PlayerAccount.PlayerName = null;
                UIPopup.instance.Show(UIPopup.PopupType.USERNAME_NULL_OR_EMPTY, new UIDialog.OnButtonClick[] { OnInvalidUsernameOK }, false);
            }
            else if (user.Username == "INVALID_NAME_TOO_LONG")
            {
                Debug.Log("SetUserNameCallback: " + user.Username);
                PlayerAccount.PlayerName = null;
                UIPopup.instance.Show(UIPopup.PopupType.USERNAME_TOO_LONG, new UIDialog.OnButtonClick[] { OnInvalidUsernameOK }, false);
            }
            else if (user.Username == "INVALID_NAME_TOO_SHORT")
            {
                Debug.Log("SetUserNameCallback: " + user.Username);
                PlayerAccount.PlayerName = null;
                UIPopup.instance.Show(UIPopup.PopupType.USERNAME_TOO_SHORT, new UIDialog.OnButtonClick[] { OnInvalidUsernameOK }, false);
            }
            else
            {
                StartCoroutine(SetupOutGameData());
            }
        }
        else
        {
            ConnectionFailed(OnCrtiticalErrorClick);
        }
    }

    public void OnInvalidUsernameOK()
    {
        GameStateManager.GoToState(GameStateType.Login);
    }

    #endregion

    /// <summary>
    /// Resets the shared timer for the next timed wait.
    /// </summary>
    private void StartTask()
    {
        startedTaskTime = Time.time;
    }

    /// <summary>
    /// StopAllCoroutines also ends the SetupOutGameData coroutine that called this, so the error
    /// popup becomes the only way forward.
    /// </summary>
    private void CheckTaskTime()
    {
        if (startedTaskTime + maxTaskTime < Time.time)
        {
            StopAllCoroutines();
            ConnectionFailed(OnCrtiticalErrorClick);
        }
    }

    /// <summary>
    /// Same test as CheckTaskTime but without stopping anything, so the caller decides what to do.
    /// </summary>
    private bool CheckIfTaskTimeExpired()
    {
        return startedTaskTime + maxTaskTime < Time.time;
    }

    public void ConnectionFailed()
    {
        ConnectionFailed(OnCrtiticalErrorClick);
    }

    /// <summary>
    /// The offline button appears only when both offline flags allow it; RetryAction is always the
    /// first button.
    /// </summary>
    private void ConnectionFailed(UIDialog.OnButtonClick RetryAction)
    {
        if (GalmetecPrefs.CanEnterOfflineMode && LoadingMenuState.CanLoadMain == true)
        {
            UIPopup.instance.Show(UIPopup.PopupType.CRITICAL_SERVER_ERROR_OFFLINE, new UIDialog.OnButtonClick[] { RetryAction, OnOfflineOK }, false);
        }
        else
        {
            UIPopup.instance.Show(UIPopup.PopupType.CRITICAL_SERVER_ERROR, new UIDialog.OnButtonClick[] { RetryAction }, false);
        }
    }

    /// <summary>
    /// While still in the ConnectingDB state the flow is restarted in place rather than by
    /// re-entering the state. A known user with no profile gets a new profile request so the
    /// profile wait can finish.
    /// </summary>
    void OnCrtiticalErrorClick()
    {
        if (GameStateManager.Current.Type == GameStateType.ConnectingDB)
        {
            //we are still in Loging state traveling back
            UILogin login = UIMenuManager.GoToMenu(UIMenuType.Login) as UILogin;
            login.Hide();

            StartCoroutine(PostEnterGUI());

            if (ServiceManager.OutGameUserProfile == null && ServiceManager.User != null)
            {
                ServiceManager.instance.InitialGetUserProfile(ServiceManager.User.UserId);
            }
        }
        else
        {
            GameStateManager.GoToState(GameStateType.ConnectingDB);
        }
    }

    /// <summary>
    /// Marks networking and services as offline, builds a local profile and continues without the
    /// server.
    /// </summary>
    private void OnOfflineOK()
    {
        NetworkManager.isOfflineMode = ServiceManager.ServiceCrash = true;
        PlayerAccount.SetOffline();
        ServiceManager.instance.InitUserProfile();
        GoToNextState();
    }
    #endregion

    #region Destroy - Events Management

    protected override void RegisterLogicEvents()
    {
    }

    protected override void UnregisterLogicEvents()
    {
    }

    /// <summary>
    /// Ties the login result subscription to the GUI lifetime, so results outside it are not
    /// handled here.
    /// </summary>
    protected override void RegisterGUIEvents()
    {
        ServiceManager.instance.LoginCallback += OnLoginResult;
    }

    protected override void UnregisterGUIEvents()
    {
        // Unity's object test skips the unsubscribe when ServiceManager is already destroyed.
        if (ServiceManager.instance)
        {
            ServiceManager.instance.LoginCallback -= OnLoginResult;
        }
    }

    #endregion

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the main menu is chosen for AccountLevel above 1, a
    /// stored flag, or pad input on TV or pad-supported devices; for example level 1, no flag and
    /// pad input on TV still skips the tutorial and stores the flag.
    /// </summary>
    private IGameState GoToNextState()
    {
        PlayerManager.instance.PlayerName = PlayerAccount.PlayerName;

        if (PlayerPrefs.HasKey("TutorialShown"))
        {
            UITutorialPopup.ClearTutorialReference();
            return GameStateManager.GoToState(GameStateType.MainMenu);
        }
        else if (ServiceManager.OutGameUserProfile != null && ServiceManager.OutGameUserProfile.AccountLevel > 1 || (GalmetecPrefs.HasKey("TutorialShown") || ((UpdateManager.instance.IsForTV || UpdateManager.instance.IsPadSupported) && InputManager.InputType == InputType.Pad)))
        {
            PlayerPrefs.SetString("TutorialShown", bool.TrueString);
            return GameStateManager.GoToState(GameStateType.MainMenu);
        }
        else
        {
            return GameStateManager.GoToState(GameStateType.Tutorial);
        }
    }

    /// <summary>
    /// Escapes slash, backslash and double quote with a backslash, so a"b becomes a\"b; a null
    /// value throws at value.Length.
    /// </summary>
    public static string EscapeUsername(string value)
    {
        var sb = new System.Text.StringBuilder(value.Length);
        foreach (char c in value)
        {
            switch (c)
            {
                case '/':
                    sb.AppendFormat("{0}{1}", '\\', '/');
                    break;
                case '\\':
                    sb.AppendFormat("{0}{0}", '\\');
                    break;
                case '"':
                    sb.AppendFormat("{0}{1}", '\\', '"');
                    break;
                default:
                    sb.Append(c);
                    break;
            }
        }
        return sb.ToString();
    }
}
