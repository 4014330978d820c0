/*
 * Connects the player's game account to the device's social service and handles leaderboards,
 * Facebook and Twitter sharing, invites and the rate prompt. Awake chooses Game Center on iPhone
 * and Google Play Games on Android. Login authenticates the local social user, and OnLoginSuccess
 * then either asks to override an account bound to another ID or looks the ID up on the server.
 * Those lookups run as queued AsyncTasks whose callbacks continue into saving the ID, recovering
 * the account, logging in by social ID or UUID, creating a user, or a conflict popup. Sharing
 * captures a screenshot into textureBytes through Share, then ShareScreenshot polls static login
 * flags before posting those bytes.
 */
using Assets._Manager;
using Assets._GUI._Daikon.Popup;
using _GUI._Daikon.Popup;
using System;
using System.Collections;
using System.Collections.Generic;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

// Manages all things social for the game.
public class SocialManager : PersistentSingleton<SocialManager>
{
    // Store current platform.
    [HideInInspector]
    public SocialPlatform CurrentPlatform;

    public static string rewardsScreenshotFilename = "rewards.png";
    public static string scoresScreenshotFilename = "scores.png";

    /// <summary>
    /// Run by OnLoginFailed each time social authentication fails, after the connecting popup is
    /// hidden and UseSocial is cleared.
    /// </summary>
    public Action LoginFailedAction;

    // ID of the local user in social services.
    public string UserID
    {
        // Reads the id from Unity's Social.localUser. On any platform other than the two social
        // services it returns null.
        get
        {
            if (CurrentPlatform == SocialPlatform.GameCenter || 
                CurrentPlatform == SocialPlatform.GooglePlayGameServices)
            {
                return Social.localUser.id;
            }

            return null;
        }
    }

    // Check whether the user is logged in to social services.
    public bool IsLoggedIn
    {
        // Reports Social.localUser's authentication state, and false on other platforms, which
        // makes Login and ReportScore do nothing there.
        get
        {
            if (CurrentPlatform == SocialPlatform.GameCenter || CurrentPlatform == SocialPlatform.GooglePlayGameServices)
            {
                return Social.localUser.authenticated;
            }

            return false;
        }
    }
		
	/// <summary>
	/// If the local user is already authenticated it goes straight to OnLoginSuccess, with no popup
	/// and no authentication call. Otherwise it shows the platform's connecting popup, which
	/// OnLoginSuccess or OnLoginFailed later hide, and authenticates from a coroutine. On other
	/// platforms nothing happens.
	/// </summary>
	public void Login()
	{
        if (IsLoggedIn)
        {
            OnLoginSuccess();
            return;
        }

        if (CurrentPlatform == SocialPlatform.GameCenter || CurrentPlatform == SocialPlatform.GooglePlayGameServices)
		{
            if (CurrentPlatform == SocialPlatform.GameCenter)
            {
                UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_GAMECENTER);
            }
            if (CurrentPlatform == SocialPlatform.GooglePlayGameServices)
            {
                UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_GAMESERVICES);
            }
           
            // The coroutine waits for the end of the current frame before calling Authenticate, so
            // the connecting popup is already on screen.
            StartCoroutine(WaitForLogin_Coroutine());
		}
	}

    private IEnumerator WaitForLogin_Coroutine()
    {
        yield return new WaitForEndOfFrame();

        // The result of the platform sign-in arrives in ProcessAuthentication.
        Social.localUser.Authenticate(ProcessAuthentication);
    }

    /// <summary>
    /// Handler for the first button of the override popup, also called directly by OnLoginSuccess
    /// for players with no account or with social turned off. It turns social use on and starts the
    /// server lookup of the current social ID, whose result arrives in UserSocialIDExistsCallback.
    /// </summary>
    private void OnSocialLoginWarningYes()
    {
        // Activate game services.
        PlayerAccount.UseSocial = true;

        if (CurrentPlatform == SocialPlatform.GameCenter)
        {
            CheckIfUserGameCenterIDExists();
        }
        if (CurrentPlatform == SocialPlatform.GooglePlayGameServices)
        {
            CheckIfUserGameServicesIDExists();
        }
    }


    /// <summary>
    /// Handler for the second button of the override popup: the account and its stored social ID
    /// are left untouched and no server lookup starts.
    /// </summary>
    private void OnSocialLoginWarningNo()
    {
        // Deactivate game services.
        PlayerAccount.UseSocial = false;
    }
	
	/// <summary>
	/// Callback passed to Social.localUser.Authenticate; it only routes the outcome to the success
	/// or failure handler.
	/// </summary>
	public void ProcessAuthentication(bool success) 
	{
		if (success) 
		{
            OnLoginSuccess();
		}
        else
        {
            OnLoginFailed();
        }
	}
	
	private void OnLoginSuccess()
	{
        Debug.Log ("User authenticated in social services");
        // The popup is hidden only while it is still one of the connecting popups, so a popup
        // opened in the meantime stays open.
        if (UIPopup.instance.CurrentPopupType == UIPopup.PopupType.CONNECTING_GAMECENTER || UIPopup.instance.CurrentPopupType == UIPopup.PopupType.CONNECTING_GAMESERVICES)
        {
            UIPopup.instance.Hide();
        }

        // Account handling runs only in the states allowed by IsProperStateForSocial. A logged-in
        // account with a different stored social ID asks whether to override. No account, or
        // social turned off, proceeds as if the player agreed. A logged-in account with a matching
        // ID and social on needs nothing more.
        if (IsProperStateForSocial)
        {
            if (PlayerAccount.IsLoggedIn && PlayerAccount.PlayerSocialID != this.UserID)
            {
                // Account with different social ID
                UIDialog.OnButtonClick[] onButtonClick = new UIDialog.OnButtonClick[2]
                {
                    OnSocialLoginWarningYes,
                    OnSocialLoginWarningNo,
                };

                // The handlers are passed in the order OnSocialLoginWarningYes, then
                // OnSocialLoginWarningNo.
                if (CurrentPlatform == SocialPlatform.GameCenter)
                {   
                    UIPopup.instance.Show(UIPopup.PopupType.GAMECENTER_OVERRIDE, onButtonClick);
                }
                if (CurrentPlatform == SocialPlatform.GooglePlayGameServices)
                {   
                    UIPopup.instance.Show(UIPopup.PopupType.GAMESERVICES_OVERRIDE, onButtonClick);
                }
            }
            else if (!PlayerAccount.IsLoggedIn || !PlayerAccount.UseSocial)
            {
                // Log in normally if player either doesn't have an account yet or his social account is deactivated.
                OnSocialLoginWarningYes();
            }
        }
	}
	
	/// <summary>
	/// Clearing UseSocial also stops OnApplicationPause from retrying Game Center login on resume.
	/// When the game is in a social-ready state and no account is logged in yet, login falls back
	/// to the device UUID so the player still reaches an account.
	/// </summary>
	private void OnLoginFailed()
	{
        Debug.Log ("Failed to authenticate in social services");

        if (UIPopup.instance.CurrentPopupType == UIPopup.PopupType.CONNECTING_GAMECENTER || UIPopup.instance.CurrentPopupType == UIPopup.PopupType.CONNECTING_GAMESERVICES)
        {
            UIPopup.instance.Hide();
        }

        // Deactivate game center in case it fails to connect.
        PlayerAccount.UseSocial = false;

        LoginFailedAction.Invoke();

        if (IsProperStateForSocial && !PlayerAccount.IsLoggedIn)
        {
            ConnectingDBState.instance.LoginByDeviceUUID();
        }
	}

    /// <summary>
    /// Sends the score to the leaderboard for the given type, with separate leaderboard IDs per
    /// platform. Nothing is sent when the user is not authenticated. The null callback means the
    /// result is not observed, and the log line runs even for a type without a case.
    /// </summary>
    public void ReportScore(LeaderboardType type, long score)
	{
        if (!IsLoggedIn)
			return;

		if(CurrentPlatform == SocialPlatform.GameCenter)
		{
            switch(type)
            {
                case LeaderboardType.ExperienceEarned:
                    Social.ReportScore(score, "com.garvemex.twba.leaderboard_exp", null);
				break;
                case LeaderboardType.MatchesWon:
                    Social.ReportScore(score, "com.garvemex.twba.leaderboard_won", null);
				break;
                case LeaderboardType.TotalKills:
                    Social.ReportScore(score, "com.garvemex.twba.leaderboard_kills", null);
				break;
            }

            Debug.Log("Score reported for " + type.ToString() + ": " + score);
		}
		else if(CurrentPlatform == SocialPlatform.GooglePlayGameServices)
		{
			switch(type)
			{
                case LeaderboardType.ExperienceEarned:
					Social.ReportScore(score, "CgkIq4CC0M8SEAIQAg", null);
				break;
                case LeaderboardType.MatchesWon:
					Social.ReportScore(score, "CgkIq4CC0M8SEAIQAQ", null);
				break;
                case LeaderboardType.TotalKills:
					Social.ReportScore(score, "CgkIq4CC0M8SEAIQAA", null);
				break;
			}

            Debug.Log("Score reported for " + type.ToString() + ": " + score);
		}
	}

    /// <summary>
    /// Opens the platform's native leaderboard screen. Unlike ShowAchievementsUI, it does not
    /// require the game account to match the social user.
    /// </summary>
    public void ShowLeaderboardsUI()
    {
        if (CurrentPlatform == SocialPlatform.GameCenter ||
            CurrentPlatform == SocialPlatform.GooglePlayGameServices)
        {
            Social.ShowLeaderboardUI();

            Debug.Log("Leaderboard UI shown!");
        }
    }

    public void ShowAchievementsUI()
    {
        if (CurrentPlatform == SocialPlatform.GameCenter ||
            CurrentPlatform == SocialPlatform.GooglePlayGameServices)
        {
            // Achievements open only when the logged-in account's stored social ID equals the
            // authenticated social user's ID.
            if (PlayerAccount.IsLoggedIn && PlayerAccount.PlayerSocialID == this.UserID)
            {
                Social.ShowAchievementsUI();

                Debug.Log("Achievements UI shown!");
            }
        }
    }

    /// <summary>
    /// Offers social sign-in after a level up. Only the first button gets a handler.
    /// ShowPopupLevelUp is cleared only when a popup was shown, so on other platforms it stays set.
    /// </summary>
    public void ShowOnLevelUpLoginPopup()
    {
        if (CurrentPlatform == SocialPlatform.GameCenter)
        {
            UIDialog.OnButtonClick[] onButtonClick = new UIDialog.OnButtonClick[2]
            {
                OnSocialGotoAfterLevelUp,
                null,
            };
            UIPopup.instance.Show(UIPopup.PopupType.GAMECENTER_LOGIN_LEVELUP, onButtonClick);
            PlayerAccount.ShowPopupLevelUp = false;
        }
        else if (CurrentPlatform == SocialPlatform.GooglePlayGameServices)
        {
            UIDialog.OnButtonClick[] onButtonClick = new UIDialog.OnButtonClick[2]
            {
                OnSocialGotoAfterLevelUp,
                null,
            };
            UIPopup.instance.Show(UIPopup.PopupType.GAMESERVICES_LOGIN_LEVELUP, onButtonClick);
            PlayerAccount.ShowPopupLevelUp = false;
        }
    }

    /// <summary>
    /// Turns social use on first. On Game Center it opens the Game Center app through its URL
    /// scheme, and sign-in then happens on return because OnApplicationPause calls Login for Game
    /// Center on resume while UseSocial is true. On Play Games it logs in directly.
    /// </summary>
    private void OnSocialGotoAfterLevelUp()
    {
        PlayerAccount.UseSocial = true;

        if (CurrentPlatform == SocialPlatform.GameCenter)
        {   
            Application.OpenURL("gamecenter:");
        }
        else if (CurrentPlatform == SocialPlatform.GooglePlayGameServices)
        {   
            this.Login();
        }
    }

    /// <summary>
    /// CurrentPlatform is assigned only on iPhone and Android builds. Twitter is initialised on
    /// every platform, and Facebook only while its SDK reports it is not initialised.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // iOS specific initialization.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            CurrentPlatform = SocialPlatform.GameCenter;
        }

        // Android specific initialization.
        if (Application.platform == RuntimePlatform.Android)
        {
            CurrentPlatform = SocialPlatform.GooglePlayGameServices;
            // Activate installs PlayGamesPlatform as Unity's active social platform, so
            // Social.localUser and Social.ReportScore go through Play Games from then on.
            PlayGamesPlatform.DebugLogEnabled = false;
            PlayGamesPlatform.Activate();
        }

        // Init Twitter SDK
        TwitterAndroid.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET", "twitterplugin");

        // Init Facebook SDK
        if (!FB.IsInitialized)
        {
            FB.Init(OnInitComplete, OnHideUnity);
        }
    }

    /// <summary>
    /// Callback for FB.Init; it only logs whether a Facebook session already exists.
    /// </summary>
    void OnInitComplete()
    {
        Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
    }

    /// <summary>
    /// Called by the Facebook SDK when the game is hidden or shown around its own UI; it only logs
    /// the state.
    /// </summary>
    void OnHideUnity(bool isGameShown)
    {
        Debug.Log("Is game showing? " + isGameShown);
    }

    /// <summary>
    /// UserID is read now and handed to the coroutine, which then shows the connecting popup and
    /// queues the server check.
    /// </summary>
    public void CheckIfUserGameCenterIDExists()
    {
        StartCoroutine(CheckIfUserGameCenterIDExists(UserID));
    }

    public void CheckIfUserGameServicesIDExists()
    {
        StartCoroutine(CheckIfUserGameServicesIDExists(UserID));
    }

    /// <summary>
    /// Links a social ID to the loaded server user for the current platform. An empty stored ID is
    /// filled in and saved. A different stored ID shows the conflict popup. An equal one is only
    /// recorded locally as PlayerSocialID. Without a loaded user nothing happens.
    /// </summary>
    public void SetUserSocialID(string id)
    {
        if (CurrentPlatform == SocialPlatform.GameCenter)
        {
            if (ServiceManager.User != null)
            {
                if (String.IsNullOrEmpty(ServiceManager.User.GameCenterId))
                {
                    this.SetGameCenterID(id);
                }
                else if (ServiceManager.User.GameCenterId != id)
                {
                    this.DisplayConflictPopup();
                }
                else
                {
                    PlayerAccount.PlayerSocialID = SocialManager.instance.UserID;
                }
            }
        }
        else if (CurrentPlatform == SocialPlatform.GooglePlayGameServices)
        {
            if (ServiceManager.User != null)
            {
                if (String.IsNullOrEmpty(ServiceManager.User.GooglePlayId))
                {
                    this.SetGameServicesID(id);
                }
                else if (ServiceManager.User.GooglePlayId != id)
                {
                    this.DisplayConflictPopup();
                }
                else
                {
                    PlayerAccount.PlayerSocialID = SocialManager.instance.UserID;
                }
            }
        }
    }

    /// <summary>
    /// Side-effect-free version of the conflict test in SetUserSocialID. For example, a stored ID
    /// "A" with id "B" gives true, while an empty stored ID or no loaded user gives false.
    /// </summary>
    public bool IsSocialIDConflicting(string id)
    {
        if (CurrentPlatform == SocialPlatform.GameCenter)
        {
            return ServiceManager.User != null && !String.IsNullOrEmpty(ServiceManager.User.GameCenterId) && ServiceManager.User.GameCenterId != id;
        }
        else if (CurrentPlatform == SocialPlatform.GooglePlayGameServices)
        {
            return ServiceManager.User != null && !String.IsNullOrEmpty(ServiceManager.User.GooglePlayId) && ServiceManager.User.GooglePlayId != id;
        }
        return false;
    }

    /// <summary>
    /// The local user model is updated first, and the queued server call reads the ID back from
    /// that model when it runs. The result arrives in SetSocialIDCallback. ServiceManager.User must
    /// be non-null.
    /// </summary>
    public void SetGameCenterID(string id)
    {
        Debug.Log("Updating player's GameCenter ID");
        ServiceManager.User.GameCenterId = id;

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => { return ServiceManager.instance.UserService.SetGameCenterId(ServiceManager.User.UserId, ServiceManager.User.GameCenterId); };
        task.Callback = SetSocialIDCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Same two steps as SetGameCenterID, for the Play Games ID.
    /// </summary>
    public void SetGameServicesID(string id)
    {
        Debug.Log("Updating player's GameServices ID");
        ServiceManager.User.GooglePlayId = id;

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => { return ServiceManager.instance.UserService.SetGooglePlayId(ServiceManager.User.UserId, ServiceManager.User.GooglePlayId); };
        task.Callback = SetSocialIDCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// A User result counts as success and records the current social ID locally. Any other result,
    /// null included, only logs. Both cases hide the current popup, which on the lookup path is the
    /// connecting popup shown by the ID check.
    /// </summary>
    public void SetSocialIDCallback(object obj, AsyncTask task)
    {
        User user = obj as User;
        if (user != null)
        {
            PlayerAccount.PlayerSocialID = SocialManager.instance.UserID;
            Debug.Log("Updated player's social ID");
        }
        else
        {
            Debug.Log("Couldn't update player's social ID!");
        }
        UIPopup.instance.Hide();
    }

    /// <summary>
    /// Shows the connecting popup, waits 0.1 seconds, then queues the server check of whether this
    /// Game Center ID belongs to any user.
    /// </summary>
    private IEnumerator CheckIfUserGameCenterIDExists(string gameCenterId)
    {
        Debug.Log("Checking if GameCenter ID exists...");

        // Select popup type to show "Connecting"
        UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_DB);

        yield return new WaitForSeconds(0.1f);

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => { return ServiceManager.instance.UserService.IsGameCenterIDExist(gameCenterId); };
        task.Callback = UserSocialIDExistsCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Same sequence as the Game Center check, for a Play Games ID.
    /// </summary>
    private IEnumerator CheckIfUserGameServicesIDExists(string gameServicesId)
    {
        Debug.Log("Checking if GameServices ID exists...");

        // Select popup type to show "Connecting"
        UIPopup.instance.Show(UIPopup.PopupType.CONNECTING_DB);

        yield return new WaitForSeconds(0.1f);

        AsyncTask task = new AsyncTask();
        task.TaskMethod = () => { return ServiceManager.instance.UserService.IsGooglePlayIdExist(gameServicesId); };
        task.Callback = UserSocialIDExistsCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);
    }
	
	/// <summary>
	/// The result is a boxed bool, or null when the request failed.
	/// </summary>
	private void UserSocialIDExistsCallback(object obj, AsyncTask task)
    {
        // On a failed request the popup closes, and the connection failure is reported only when
        // no account is logged in yet.
        if (obj == null)
        {
            UIPopup.instance.Hide();

            if (!PlayerAccount.IsLoggedIn)
            {
                ConnectingDBState.instance.ConnectionFailed();
            }
        }
        else if ((bool)obj == false)
        {
            // The ID is unknown on the server. A logged-in account gets it saved through
            // SetUserSocialID. Without an account, in an allowed state, the device UUID is checked
            // next to choose between UUID login and creating a user.
            if (PlayerAccount.IsLoggedIn)
            {
                Debug.Log("Social ID not found in DB, saving...");
                this.SetUserSocialID(UserID);
            }
            else if (IsProperStateForSocial)
            {
                Debug.Log("Social ID not found in DB!");
                StartCoroutine(CheckIfUserUUIDExists(PlayerAccount.PlayerUUID));
            }
        }
        else if ((bool)obj == true)
        {
            // The ID is known. A logged-in account with a different stored ID is recovered from
            // the server, no account logs in by social ID, and a matching account just closes the
            // popup.
            if (IsProperStateForSocial) 
            {
                if (PlayerAccount.IsLoggedIn && PlayerAccount.PlayerSocialID != this.UserID)
                {
                    Debug.Log("Recovering account by social ID...");
                    PlayerAccount.RecoverAccount();
                }
                else if (!PlayerAccount.IsLoggedIn)
                {
                    Debug.Log("Social ID found in DB, logging in...");
                    ConnectingDBState.instance.LoginBySocialID();
                }
                else
                {
                    UIPopup.instance.Hide();
                }
            }
        }
    }

    /// <summary>
    /// Shown when the server user already holds a different ID for this platform. The first handler
    /// resets the local account, and the second logs out and restarts the connection.
    /// </summary>
    public void DisplayConflictPopup()
    {
        UIDialog.OnButtonClick[] onButtonClick = new UIDialog.OnButtonClick[2]
        {
            OnConflictPopupOK,
            OnConflictPopupRetry,
        };

        if (CurrentPlatform == SocialPlatform.GameCenter)
        {
            UIPopup.instance.Show(UIPopup.PopupType.GAMECENTER_ACCOUNT_CONFLICT, onButtonClick);
        }
        else if (CurrentPlatform == SocialPlatform.GooglePlayGameServices)
        {
            UIPopup.instance.Show(UIPopup.PopupType.GAMESERVICES_ACCOUNT_CONFLICT, onButtonClick);
        }
    }

    private void OnConflictPopupOK()
    {
        PlayerAccount.ResetAccount();
    }

    private void OnConflictPopupRetry()
    {
        // The account and the Play Games session are both cleared before the ConnectingDB state is
        // entered again.
        PlayerAccount.Logout();
        PlayGamesPlatform.Instance.SignOut();
        GameStateManager.GoToState(GameStateType.ConnectingDB, true);
    }

    /// <summary>
    /// The service takes a list of device IDs, so the single UUID is wrapped in a one-element list.
    /// </summary>
    private IEnumerator CheckIfUserUUIDExists(string uuid)
    {
        Debug.Log("Checking if UUID exists...");

        yield return new WaitForSeconds(0.1f);

        AsyncTask task = new AsyncTask();
        List<string> uuidList = new List<string>();
        uuidList.Add(uuid);
        task.TaskMethod = () => { return ServiceManager.instance.UserService.IsUserDeviceIDExist(uuidList); };
        task.Callback = UserUUIDExistsCallback;
        ServiceManager.instance.ServiceCallbackManager.AddTask(task);
    }

    /// <summary>
    /// Last step of a first login with an unknown social ID. A failed request reports connection
    /// failure, an unknown UUID creates a new user carrying the social ID, and a known UUID logs in
    /// by device UUID.
    /// </summary>
    private void UserUUIDExistsCallback(object obj, AsyncTask task)
    {
        if (obj == null)
        {
            ConnectingDBState.instance.ConnectionFailed();
        }
        else if ((bool)obj == false)
        {
            Debug.Log("UUID not found in DB, creating user with social ID...");
            ConnectingDBState.instance.CreateUserWithSocialID();
        }
        else if ((bool)obj == true)
        {
            Debug.Log("UUID found in DB, logging in by UUID...");
            ConnectingDBState.instance.LoginByDeviceUUID();
        }
    }

    #region Rate

    /// <summary>
    /// Only resume (pause false) is handled. On Game Center with social use on, outside the
    /// editors, each resume calls Login. A resume during a share ends it and hides the sharing
    /// dialog.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (CurrentPlatform == SocialPlatform.GameCenter && !pause)
        {
            if (PlayerAccount.UseSocial && Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
            {
                this.Login();
            }
        }

        if (!pause && isSharing)
        {
            isSharing = false;
            UIDialog.instance.Hide();
        }
    }

    /// <summary>
    /// Social account handling is allowed only in the ConnectingDB, Login or MainMenu game states
    /// and only outside offline mode. Elsewhere, login results and ID lookups leave the account
    /// alone.
    /// </summary>
    public bool IsProperStateForSocial 
    { 
        get
        {
            return (GameStateManager.Current.Type == GameStateType.ConnectingDB || 
                GameStateManager.Current.Type == GameStateType.Login || 
                GameStateManager.Current.Type == GameStateType.MainMenu) &&
                !NetworkManager.isOfflineMode;
        }
    }

	public void ShowRateAppPopup()
	{
        // The earlier review-request state is reset before the prompt is requested with a
        // localized title and message.
        EtceteraAndroid.resetAskForReview();
        EtceteraAndroid.askForReview(2, 0, 96, LanguageManager.GetLocalizedString(LocalizationKey.DO_YOU_LIKE_GAME), LanguageManager.GetLocalizedString(LocalizationKey.PLEASE_REVIEW), false);
    }

    #endregion

    #region Share

    /// <summary>
    /// Set when a Facebook or Twitter post is sent. It is cleared by the Twitter result handlers
    /// and by OnApplicationPause on resume.
    /// </summary>
    private bool isSharing = false;
    /// <summary>
    /// Kept for the result callbacks so they show the success message for what was shared.
    /// </summary>
    private SharingSubject sharingSubject;
    /// <summary>
    /// JPEG bytes of the last screenshot taken by Share_Coroutine. ShareScreenshot_Coroutine posts
    /// them, and the post result handlers set the field back to null.
    /// </summary>
    private byte[] textureBytes;

    public void Share(SharingPlatform platform, SharingSubject subject)
    {
        StartCoroutine(Share_Coroutine(platform, subject));
    }

    private IEnumerator Share_Coroutine(SharingPlatform platform, SharingSubject subject)
    {
        // Rewards are revealed before the capture so they appear in the image.
        if (subject == SharingSubject.Rewards)
        {
            UIRewardDialog.instance.RevealItems();
        }

        // Wait a frame, so the screenshot doesn't include the share buttons
        yield return new WaitForEndOfFrame();

        // ReadPixels copies the full screen from the finished frame into an RGB24 texture, and
        // Apply uploads it.
        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();

        // Yields one frame between the capture and the scaling and encoding.
        yield return 0;
 
        // Wider screens are scaled to 1000 pixels wide with the aspect kept. For example,
        // 1920x1080 gives a height of (int)(1000*1080/1920) = 562. Narrower screens keep their
        // size.
        if (Screen.width > 1000)
        {
            TextureScale.Bilinear(texture, 1000, (int)(1000f * (float)(float)Screen.height / (float)Screen.width));
        }
        // The bytes stay in textureBytes for a later ShareScreenshot call, and the dialog receives
        // them by reference.
        textureBytes = texture.EncodeToJPG();

        // Show share popup
        UIShareDialog.instance.ShowPopup(platform, subject, ref textureBytes, texture);
    }

    public void ShareScreenshot(SharingPlatform platform, SharingSubject subject, string message)
    {
        StartCoroutine(ShareScreenshot_Coroutine(platform, subject, message));
    }

    private IEnumerator ShareScreenshot_Coroutine(SharingPlatform platform, SharingSubject subject, string message)
    {
        // When the service is already logged in, or already authorized for Facebook, the loading
        // dialog opens before any login starts.
        if ((platform == SharingPlatform.Facebook && IsFacebookLoggedIn() && authorizedForPublish) ||
            (platform == SharingPlatform.Twitter && IsTwitterLoggedIn()))
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHARING), UIDialog.DialogType.LOADING, default(UIDialog.OnButtonClick[]), true);
        }

        sharingSubject = subject;

        // Publish permission is requested, then the loop polls every 0.1 seconds until
        // ReauthorizeCallback sets authorizedForPublish. After that the screenshot and message go
        // to the user's photos as a form upload, with the result in OnFacebookShared.
        if (platform == SharingPlatform.Facebook)
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHARING), UIDialog.DialogType.LOADING, default(UIDialog.OnButtonClick[]), true);

            FacebookLoginWithPublish();

            while (!authorizedForPublish)
            {
                yield return new WaitForSeconds(0.1f);
            }

            isSharing = true;

            WWWForm wwwForm = new WWWForm();
            wwwForm.AddBinaryData("image", textureBytes, "Screenshot.png");
            wwwForm.AddField("message", message);
            FB.API("me/photos", Facebook.HttpMethod.POST, OnFacebookShared, wwwForm);
        }
        else if (platform == SharingPlatform.Twitter)
        {
            // TwitterLogin resets twitterLocalLoggedIn, so the loop waits until the current login
            // completes before posting.
            TwitterLogin();

            while (!twitterLocalLoggedIn)
            {
                yield return new WaitForSeconds(0.1f);
            }

            isSharing = true;

            // Both handlers are subscribed just before the post and removed by whichever one runs,
            // so each share is answered once.
            TwitterManager.requestDidFinishEvent += OnTwitterShareSuccess;
            TwitterManager.requestDidFailEvent += OnTwitterShareFailed;
            TwitterAndroid.postStatusUpdate(message, textureBytes);
        }
    }

    #region Facebook

    /// <summary>
    /// An error shows a retry message. A non-empty response counts as success unless it contains a
    /// cancelled flag, in which case the dialog just closes. An empty response is handled like an
    /// error. The success text depends on sharingSubject.
    /// </summary>
    protected void OnFacebookShared(FBResult result)
    {
        textureBytes = null;

        if (!String.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Error Response:\n" + result.Error);
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.ERROR_TRYAGAIN), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
        }
        else if (!String.IsNullOrEmpty(result.Text))
        {
            Debug.Log("Success Response:\n" + result.Text);
            
            if (!result.Text.Contains("\"cancelled\":true"))
            {
                switch (sharingSubject)
                {
                    case SharingSubject.Rewards:
                        UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.REWARDS_SHARED), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
                        break;
                    case SharingSubject.Scores:
                        UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SCORES_SHARED), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
                        break;
                    case SharingSubject.Profile:
                        UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.PROFILE_SHARED), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
                        break;
                }
            }
            else
            {
                UIDialog.instance.Hide();
            }
        }
        else
        {
            Debug.Log("Empty Response");
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.ERROR_TRYAGAIN), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
        }
    }

    #endregion

    #region Invite

    public void FacebookInviteFriends()
    {
        StartCoroutine(FacebookInviteFriends_Coroutine());
    }

    /// <summary>
    /// Starts a read-permission login and polls every 0.1 seconds until the SDK reports a session,
    /// then opens the app request dialog with the localized title as both message and title.
    /// </summary>
    private IEnumerator FacebookInviteFriends_Coroutine()
    {
        FacebookLogin();

        while (!IsFacebookLoggedIn())
        {
            yield return new WaitForSeconds(0.1f);
        }

        FB.AppRequest(LanguageManager.GetLocalizedString(LocalizationKey.FACEBOOK_INVITE_TITLE),
            null, 
            null, 
            null, 
            10, 
            "{}", 
            LanguageManager.GetLocalizedString(LocalizationKey.FACEBOOK_INVITE_TITLE), 
            OnFacebookInviteFriends);
    }

    /// <summary>
    /// Same response handling as OnFacebookShared, with a single success message.
    /// </summary>
    protected void OnFacebookInviteFriends(FBResult result)
    {
        if (!String.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Error Response:\n" + result.Error);
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.ERROR_TRYAGAIN), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
        }
        else if (!String.IsNullOrEmpty(result.Text))
        {
            Debug.Log("Success Response:\n" + result.Text);
            
            if (!result.Text.Contains("\"cancelled\":true"))
            {
                UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.FRIENDS_INVITED), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
            }
            else
            {
                UIDialog.instance.Hide();
            }
        }
        else
        {
            Debug.Log("Empty Response");
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.ERROR_TRYAGAIN), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
        }
    }

    #endregion

    public bool IsFacebookLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// Requests read permissions only, and does nothing with an existing session. LoginCallback
    /// handles the result.
    /// </summary>
    public void FacebookLogin()
    {
        if (IsFacebookLoggedIn())
            return;
        
        FB.Login("public_profile,email,user_friends", LoginCallback);
    }

    /// <summary>
    /// Publishing needs a separate permission request. With a session it goes straight to
    /// reauthorization. Otherwise it logs in with read permissions, and LoginWithPublishCallback
    /// then asks for publish_actions. Once authorized it does nothing.
    /// </summary>
    public void FacebookLoginWithPublish()
    {
        if (authorizedForPublish)
            return;

        if (IsFacebookLoggedIn())
        {
            FacebookLogin_reauthorizeWithPublishPermissions();
        }
        else
        {
            FacebookLogin_loginWithPublishPermissions();
        }
    }
    
    private void FacebookLogin_loginWithPublishPermissions()
    {
        if (authorizedForPublish)
            return;

        FB.Login("public_profile,email,user_friends", LoginWithPublishCallback);
    }

    private void FacebookLogin_reauthorizeWithPublishPermissions()
    {
        if (authorizedForPublish)
            return;

        FB.Login("publish_actions", ReauthorizeCallback);
    }

    /// <summary>
    /// Static flags that outlive this object. Twitter shares poll twitterLocalLoggedIn. The two
    /// Facebook login flags make their callbacks act only until a first success. Facebook shares
    /// poll authorizedForPublish, and once it is set, no further permission requests are made.
    /// </summary>
    private static bool twitterLocalLoggedIn = false;
    private static bool facebookLocalLoggedIn = false;
    private static bool facebookWithPublishLocalLoggedIn = false;
    private static bool authorizedForPublish = false;
    
    /// <summary>
    /// After a first successful read login, later results are ignored. An error shows a retry
    /// message, and no session after the call counts as cancelled and closes the dialog.
    /// </summary>
    private void LoginCallback(FBResult result)
    {
        if (facebookLocalLoggedIn)
            return;
        
        if (result.Error != null)
        {
            Debug.Log("Error Response:\n" + result.Error);
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.ERROR_TRYAGAIN), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
        }
        else if (!FB.IsLoggedIn)
        {
            Debug.Log("Login cancelled by Player");
            UIDialog.instance.Hide();
        }
        else
        {
            Debug.Log("Login was successful!");
            facebookLocalLoggedIn = true;
        }
    }
    
    /// <summary>
    /// Same checks as LoginCallback, but success chains into the publish-permission request, the
    /// second step of FacebookLoginWithPublish.
    /// </summary>
    private void LoginWithPublishCallback(FBResult result)
    {
        if (facebookWithPublishLocalLoggedIn)
            return;
        
        if (result.Error != null)
        {
            Debug.Log("Error Response:\n" + result.Error);
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.ERROR_TRYAGAIN), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
        }
        else if (!FB.IsLoggedIn)
        {
            Debug.Log("Login cancelled by Player");
            UIDialog.instance.Hide();
        }
        else
        {
            Debug.Log("Login was successful!");
            facebookWithPublishLocalLoggedIn = true;
            FacebookLogin_reauthorizeWithPublishPermissions();
        }
    }

    /// <summary>
    /// Success sets authorizedForPublish, which releases the wait loop in
    /// ShareScreenshot_Coroutine. Results after that are ignored.
    /// </summary>
    void ReauthorizeCallback(FBResult result)
    {
        if (authorizedForPublish)
            return;
        
        if (result.Error != null)
        {
            Debug.Log("Error Response:\n" + result.Error);
        }
        else if (!FB.IsLoggedIn)
        {
            Debug.Log("Reauthorize cancelled by Player");
            UIDialog.instance.Hide();
        }
        else
        {
            Debug.Log("Reauthorize was successful!");
            authorizedForPublish = true;
        }
    }

    /// <summary>
    /// Removes both handlers so later Twitter events don't reach this share, ends the share, drops
    /// the screenshot bytes and shows the success message for the subject.
    /// </summary>
    private void OnTwitterShareSuccess(object result)
    {
        TwitterManager.requestDidFinishEvent -= OnTwitterShareSuccess;
        TwitterManager.requestDidFailEvent -= OnTwitterShareFailed;

        isSharing = false;
        textureBytes = null;

        Debug.Log(result);
        switch (sharingSubject)
        {
            case SharingSubject.Rewards:
                UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.REWARDS_SHARED), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
                break;
            case SharingSubject.Scores:
                UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SCORES_SHARED), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
                break;
            case SharingSubject.Profile:
                UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.PROFILE_SHARED), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
                break;
        }
    }

    /// <summary>
    /// Same cleanup as the success handler. A null error ends the share with no message.
    /// </summary>
    private void OnTwitterShareFailed(string error)
    {
        TwitterManager.requestDidFinishEvent -= OnTwitterShareSuccess;
        TwitterManager.requestDidFailEvent -= OnTwitterShareFailed;

        isSharing = false;
        textureBytes = null;

        if (error != null)
        {
            Debug.LogError(error);
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.ERROR_TRYAGAIN), UIDialog.DialogType.OK, default(UIDialog.OnButtonClick[]), true);
        }
    }

    public bool IsTwitterLoggedIn()
    {
        return TwitterAndroid.isLoggedIn();
    }

    /// <summary>
    /// An existing session sets the flag at once. Otherwise the login dialog opens and
    /// OnTwitterLoggedIn sets it.
    /// </summary>
    public void TwitterLogin()
    {
        twitterLocalLoggedIn = false;
        
        if (!IsTwitterLoggedIn())
        {
            TwitterLogin_login();
        }
        else
        {
            twitterLocalLoggedIn = true;
        }
    }

    private void TwitterLogin_login()
    {
        // The handler is added before the dialog opens so the success event reaches it, and it
        // removes itself when called.
        TwitterManager.loginSucceededEvent += OnTwitterLoggedIn;
        TwitterAndroid.showLoginDialog(false);
    }

    private void OnTwitterLoggedIn(string username)
    {
        TwitterManager.loginSucceededEvent -= OnTwitterLoggedIn;

        twitterLocalLoggedIn = true;
    }

    #endregion
}
