/*
 * Drives startup asset updating for a Unity game: it reads build info, fetches the asset version
 * table and the list of bundles for the chosen quality, downloads every bundle not yet in Unity's
 * cache, shows progress, then loads the required bundles, shows server messages and opens the main
 * scene. Awake and Start set things up, and UpdateBuildVersions, Init, UpdateFilesToUpdateUrl and
 * UpdateAssetVersions then run in order as chained coroutines. Update watches the shared fields
 * buildDir, assetVersions, filesToUpdateQueue and updateListDownloadState, starts
 * CheckFilesToUpdate once, and then hands over to Reportprogress. Downloads run as up to five
 * chains that each pull the next name from the queue. Failures end in a popup whose button calls
 * Restart or OnErrorRetry, and both reload the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._Manager;

using UnityEngine;
using Galmetec.ServerEngine.Client.Communication;
using _GUI._Daikon.Popup;

public class UpdateManager : MonoBehaviour
{
	public const string WebDir = "Web/";
	public const string AndroidDir = "Android/";
	public const string IOSDir = "IOS/";
	public const string WindowsDir = "Windows/";
	public const string WP8Dir = "WP8/"; 

    public static Quality AssetsQuality = Quality.Hi;
    public static string assetsTextureCompressionDir = string.Empty;

	public static string DataDir = "gamedata/";

    /// <summary>
    /// Seconds FailingBaseDownloadCheck waits before logging the downloads that are still
    /// unfinished.
    /// </summary>
    public const float acceptableFirstDownloadTime = 300.0f;

	/// <summary>
	/// If the BuildInfo singleton is missing, the getter instantiates the BuildInfo prefab from
	/// Resources and copies its fields into the live instance before choosing the base by stage:
	/// the production host when the stage is PRODUCTION, otherwise the development host.
	/// </summary>
	public static string baseDataUrl
	{
		get
		{
			if(Singleton<BuildInfo>.instance == null)
			{
				GameObject buildInfoGo = Instantiate(Resources.Load("BuildInfo")) as GameObject;
                instance.workingVersion = buildInfoGo.GetComponent<BuildInfo>().version;
                instance.workingBranch = buildInfoGo.GetComponent<BuildInfo>().branch;
                instance.workingTime = buildInfoGo.GetComponent<BuildInfo>().time;
                instance.stage = buildInfoGo.GetComponent<BuildInfo>().stage;
			}				
			return (Singleton<BuildInfo>.instance.stage == Stage.PRODUCTION) ? "http://static.game-cdn.example/" : "http://devserver.example/moba/";
		}
	}
	
	/// <summary>
	/// Unlike baseDataUrl, this getter needs the BuildInfo singleton to exist already, because it
	/// reads the stage directly.
	/// </summary>
	public static string baseAssetsDataUrl
	{
		get
		{
			return (Singleton<BuildInfo>.instance.stage == Stage.PRODUCTION) ? "http://static.game-cdn.example/" : "http://devserver.example/moba/";
		}
	}
    public static UpdateManager instance;
    /// <summary>
    /// Holds only the base file name until UpdateFilesToUpdateUrl replaces it with the full URL
    /// built from it, so that method runs once per instance.
    /// </summary>
    string filesToUpdateFileUrl = "filesToUpdate";
    string workingBranch = null;
    string workingVersion = null;
    int workingTime = 0;
    Stage stage = Stage.DEV;
    private bool isForTV = false;

    public delegate void OnFileSave(string pathToFile, System.Object objectInfo);
    public delegate void OnBundleLoaded(AssetBundle bundle, string fileName);


	private static string buildDir = string.Empty;
	/// <summary>
	/// Static so that the user's consent to download over mobile data survives OnErrorRetry, which
	/// destroys this object and reloads the scene.
	/// </summary>
	static bool downloadBy3G = false;

	public string WorkingBranch { get { return workingBranch;}} 
	public string WorkingVersion { get { return workingVersion;}} 
	public int WorkingTime { get { return workingTime;}} 
	public Stage Stage { get {return stage;} } 
    public bool IsForTV { get {return isForTV;}}

    /// <summary>
    /// A pad is supported on devices whose model name contains "SHIELD", and in the editor.
    /// </summary>
    public bool IsPadSupported { get { return SystemInfo.deviceModel.Contains("SHIELD") || Application.isEditor; } }

    /// <summary>
    /// Every bundle name from the update list, including ones already cached; GetNeededBundles
    /// picks from it.
    /// </summary>
    public List<string> AllCachedBundles { get { return allBundles; } }

    public GameObject labelIncompatible;
    public dfLabel labelDownloading;
    public dfLabel labelSize;
    public dfLabel labelLoading;
    public dfLabel progressLabel;
    public dfProgressBar progressBar;
    public dfPanel progressBarPanel;
    public float prog;


    
    int alreadyDownloadedFiles;
    float alreadyDownloadedFilesSize;
    float updateSize;


    public List<GameObject> guiContainers;


    /// <summary>
    /// Version table keyed by bundle file name; it stays null until UpdateAssetVersions fills it,
    /// and Update waits for it before building the download queue.
    /// </summary>
    Dictionary<string, BundleVersionManager.AssetVersionData> assetVersions;
    Dictionary<string, AssetBundle> bundleLoaded = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Downloads in flight, keyed by file name; UpdateProgress adds their partial megabytes to the
    /// total, and an entry is removed once its bundle is stored or the attempt fails.
    /// </summary>
    Dictionary<string, WWWwraper> filesDownloading = new Dictionary<string, WWWwraper>();
    Queue<string> filesToUpdateQueue;
    List<string> allBundles = new List<string>();

    int downloadErrors = 0;
    /// <summary>
    /// Stays -1 until OnCheckGameVersionDone parses the first line of the messages file, and
    /// LoadMainCorutine waits on it.
    /// </summary>
    static int serverGameVersion = -1;
    static float lastCheckGameVersionTime = -1;

    DownloadState versionListDownloadState;
    DownloadState updateListDownloadState;

    /// <summary>
    /// Set by CancelDownloading and Restart; it stops Update and keeps StartNextDownload from
    /// dequeuing more files.
    /// </summary>
    bool stopped = false;

    LanguageManager _languageManager;

	
	/// <summary>
	/// Reads build data from the BuildInfo singleton, or from a freshly instantiated prefab when
	/// none exists, then keeps a single UpdateManager across scene loads. A duplicate destroys its
	/// own GameObject at once. The GUI containers stay hidden until Init has worked out the asset
	/// quality.
	/// </summary>
	void Awake ()
    {
        Screen.fullScreen = true;
        _languageManager = FindObjectOfType<LanguageManager>();

        if (Singleton<BuildInfo>.instance == null)
        {
            GameObject buildInfoGo = Instantiate(Resources.Load("BuildInfo")) as GameObject;
            workingVersion = buildInfoGo.GetComponent<BuildInfo>().version;
            workingBranch = buildInfoGo.GetComponent<BuildInfo>().branch;
            workingTime = buildInfoGo.GetComponent<BuildInfo>().time;
            stage = buildInfoGo.GetComponent<BuildInfo>().stage;
            isForTV = buildInfoGo.GetComponent<BuildInfo>().isForTV;
        }
        else
        {
            workingVersion = Singleton<BuildInfo>.instance.version;
            workingBranch = Singleton<BuildInfo>.instance.branch;
            workingTime = Singleton<BuildInfo>.instance.time;
            stage = Singleton<BuildInfo>.instance.stage;
            isForTV = Singleton<BuildInfo>.instance.isForTV;
        }

	    // Pad input is selected only on TV builds or supported devices, and only when a pad is
	    // actually detected.
	    if (IsForTV || IsPadSupported) 
		{
	        if (PadController.IsPadFound())
	        {
	            InputManager.InputType = InputType.Pad;
	        }
	    }

        Debug.Log("Working revision: " + workingVersion + ":" + workingBranch);

		if(instance != null && instance != this)
		{
			DestroyImmediate(this.gameObject);
		}
		else
		{
			instance = this;
			DontDestroyOnLoad(this.gameObject);			
		}

        foreach (GameObject go in guiContainers)
        {
            go.SetActive(false);
        }

	}
	
	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}
	
	/// <summary>
	/// CheckGameVersion runs first so that lastCheckGameVersionTime starts the 10 second window
	/// LoadMainCorutine later waits in. FailingBaseDownloadCheck runs alongside the whole update as
	/// a watchdog.
	/// </summary>
	void Start () 
	{
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;

        if (!Caching.enabled)
        {
            Debug.LogError("Unable to Cache data! Please enable caching.");
        }

        CheckGameVersion();
        LoadLanguageFile();
		
		StartCoroutine(UpdateBuildVersions());
        StartCoroutine(FailingBaseDownloadCheck());
	}

    private void LoadLanguageFile()
    {
        _languageManager.LoadLangauge(false, dfLanguageCode.EN);
    }

	/// <summary>
	/// Waits until the bundle list URL for the current quality is built, then shows the GUI and
	/// starts fetching the version table.
	/// </summary>
	IEnumerator Init()
	{
        yield return StartCoroutine(UpdateFilesToUpdateUrl());
        foreach (GameObject go in guiContainers)
        {
            go.SetActive(true);
        }
	    StartCoroutine(UpdateAssetVersions());
	}

    bool ArePreinitializeConditionsMet()
    {
        return LanguageManager.IsLanguageFileLoaded;
    }

	// Update is called once per frame
	void Update () 
	{
        // Update does nothing until UpdateBuildVersions has set the static buildDir.
        if (stopped)
            return;
        if (buildDir == string.Empty)
            return; 
		if(updateListDownloadState == DownloadState.BeforeDownload)
		{
            // CheckFilesToUpdate sets the state to Started and creates the queue before its first
            // yield, so this condition fails on the next frame and the coroutine starts only once.
            if (assetVersions != null && filesToUpdateQueue == null)
			{
				StartCoroutine(CheckFilesToUpdate());
			}
		}
		else if(updateListDownloadState != DownloadState.Started)
		{

            // Any state other than BeforeDownload or Started gets here; the component disables
            // itself so Reportprogress starts once.
            enabled = false;
			
			StartCoroutine(Reportprogress());
		}

	}

    /// <summary>
    /// Polls once a second until the update list is processed, then every half second until no file
    /// is queued or in flight. It then checks the cache again: if every listed bundle is cached it
    /// loads the game, otherwise it treats the update as failed.
    /// </summary>
    IEnumerator Reportprogress()
    {
        while (updateListDownloadState != DownloadState.Finished)
        {
            yield return new WaitForSeconds(1);
        }

        while (!UpdateProgress())
        {
            yield return new WaitForSeconds(0.5f);
        }
        prog = 1;
        if (CheckIfHasDownloadedAllFiles())
        {
			LoadMain();
        }
        else
        {
            OnDownloadFail();
        }
     }

    /// <summary>
    /// Progress is finished megabytes plus the partial megabytes of files in flight, divided by the
    /// total update size. For example, 40 MB done plus 10 MB in flight out of 100 MB gives prog
    /// 0.5, showing "50%" and "50 MB / 100 MB". With a zero update size the bar stays at 0 and the
    /// "loading" label shows instead of the size labels. It returns true only when both the
    /// in-flight map and the queue are empty.
    /// </summary>
    bool UpdateProgress()
    {
        float downloadedSize = alreadyDownloadedFilesSize;
        foreach (KeyValuePair<string, WWWwraper> p in filesDownloading)
        {

            downloadedSize += p.Value.downloadedMB;
        }
        if (updateSize == 0)
        {
            prog = 0;
        }
        else
        {
            prog = downloadedSize / updateSize;
        }
         
        if (progressBar && progressLabel)
        {
            progressBar.Value = prog;
            // Once the label reads "100%" it is not rewritten, even if prog later falls.
            if (progressLabel.Text != "100%")
            {
                progressLabel.Text = ((int)(prog * 100)).ToString() + "%";
            }
        }

        if (labelSize && updateSize > 0)
        {
            var newText = ((int)((progressBar.Value) * updateSize)).ToString() + " MB / " + ((int)updateSize).ToString() + " MB";
            if (labelSize.Text != newText) 
            {
                labelSize.Text = newText;
            }
            if (!progressBarPanel.IsVisible)
            {
                progressBarPanel.Show();
            }
            if (!labelDownloading.IsVisible)
            {
                labelDownloading.Show();
            }
            if (!labelSize.IsVisible)
            {
                labelSize.Show();
            }
            if (labelLoading.IsVisible)
            {
                labelLoading.Hide();
            }
        }
        else
        {
            if (progressBarPanel.IsVisible)
            {
                progressBarPanel.Hide();
            }
            if (labelDownloading.IsVisible)
            {
                labelDownloading.Hide();
            }
            if (labelSize.IsVisible)
            {
                labelSize.Hide();
            }
            if (!labelLoading.IsVisible)
            {
                labelLoading.Show();
            }
        }
    
        return (filesDownloading.Count == 0) && (filesToUpdateQueue.Count == 0);
    }
    public void CancelDownloading()
    {
        stopped = true;
        progressBarPanel.Hide();
        labelDownloading.Hide();
        labelLoading.Hide();
        labelSize.Hide();
    }

    /// <summary>
    /// Returns true, after cancelling the download and asking the user, only on a mobile data
    /// connection with more than 10 MB to fetch and no earlier consent in downloadBy3G.
    /// </summary>
    public bool CheckCarrierConnection()
    {
        if (!downloadBy3G && 
            Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork &&
            updateSize > 10)
        {
            OnDownloadCarrier();
            return true;
        }
        return false;
    }
	/// <summary>
	/// Static so that popup buttons can call it. It stops and disables the updater, unloads every
	/// loaded bundle, destroys the updater and clears the offline flags. It then reloads the
	/// updater scene when called from the logo scene, or the current scene otherwise. With no
	/// instance it quits the application.
	/// </summary>
	public static void Restart()
	{
        if (instance != null)
        {


            Debug.LogWarning("Restarting updater!");
            instance.stopped = true;
            instance.enabled = false;

            // The keys are copied to a list first because UnLoadBundle removes entries from
            // bundleLoaded while the loop runs.
            List<string> bundles = instance.bundleLoaded.Select(s => s.Key).ToList();
            foreach (string b in bundles)
            {
                instance.UnLoadBundle(b, true);
            }


            DestroyImmediate(instance.gameObject);
            NetworkManager.isOfflineMode = ServiceManager.ServiceCrash = false;
            if (Application.loadedLevelName == LoadSceneController.logoScene)
            {
                Application.LoadLevel(LoadSceneController.updaterScene);
            }
            else
            {
                Application.LoadLevel(Application.loadedLevel);
            }
        }
        else
        {
            Debug.LogError("Restarting updater failed!");
            Application.Quit();
        }
	}

    /// <summary>
    /// A mobile data connection takes priority: the 3G consent popup is shown instead of the
    /// failure popup.
    /// </summary>
    public void OnDownloadFail()
    {
        if (CheckCarrierConnection()){
            return;
        }
        Debug.LogWarning("Network connection failed!");

        RunDownloadFailMessage();

    }

    public void OnDownloadCarrier()
    {
        Debug.LogWarning("Network connection changed to 3G!");
        CancelDownloading();

        UIDialog.OnButtonClick[] delegates = new UIDialog.OnButtonClick[]{
                new UIDialog.OnButtonClick(OnCarrierRetry)
            };
        UIPopup.instance.Show(UIPopup.PopupType.UPDATE_BY_3G, delegates, false, false);
    }

    /// <summary>
    /// Records consent before retrying, so the CheckCarrierConnection call inside OnErrorRetry
    /// returns false and the reload goes ahead.
    /// </summary>
    private void OnCarrierRetry()
    {
        downloadBy3G = true;
        OnErrorRetry();
    }
    /// <summary>
    /// Reloads the current scene with a fresh updater after unloading every bundle. The static
    /// downloadBy3G and buildDir values carry over to the new instance.
    /// </summary>
    private void OnErrorRetry()
    {
        if (CheckCarrierConnection())
        {
            return;
        }
        enabled = false;
        labelSize.Hide();
        
        List<string> bundles = bundleLoaded.Select(s => s.Key).ToList();
        foreach (string b in bundles)
        {
            UnLoadBundle(b, true);
        }
        DestroyImmediate(gameObject);
        NetworkManager.isOfflineMode = ServiceManager.ServiceCrash = false;
        Application.LoadLevel(Application.loadedLevel);


    }

    private void ExitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Polls once a second until the QualityManager singleton exists and is initialised, and starts
    /// warning after the third second. The quality is then reduced to two levels: anything at or
    /// above Hi becomes Hi and the rest becomes Lo. The list URL ends in "_hi" or "_lo", which is
    /// the lower-cased enum name.
    /// </summary>
    IEnumerator UpdateFilesToUpdateUrl()
    { 
        int counter = 0;
        while (Singleton<QualityManager>.instance == null || !Singleton<QualityManager>.instance.Inited)
        {
            yield return new WaitForSeconds(1);

            counter++;

            if (counter > 2)
            {
                Debug.LogWarning("Still waiting for quality manager update");
            }
        }

        AssetsQuality = Singleton<QualityManager>.instance.GameQuality;

        Debug.Log("GameQuality: " + AssetsQuality);

        if (AssetsQuality >= Quality.Hi)
            AssetsQuality = Quality.Hi;
        else
            AssetsQuality = Quality.Lo;

        Debug.Log("AssetQuality: " + AssetsQuality);

        filesToUpdateFileUrl = baseAssetsDataUrl + UpdateManager.DataDir + buildDir + filesToUpdateFileUrl + "_" + System.Enum.GetName(typeof(Quality), AssetsQuality).ToLower();
    }
	
	/// <summary>
	/// The buildDir parameter should end in "/". The platform folder is AndroidDir whatever the
	/// device, so "123/" gives the assets base, then "gamedata/123/Android/".
	/// </summary>
	string GetDataUrl(string buildDir)
	{
        string platform = string.Empty;
		platform = AndroidDir;
		return baseAssetsDataUrl + UpdateManager.DataDir + buildDir + platform;
	}

    /// <summary>
    /// Adds the slash the build version lacks and then the texture compression subfolder, e.g.
    /// build "123" and compression dir "c/" give ".../gamedata/123/Android/c/".
    /// </summary>
    string GetAssetsUrl(string buildDir)
    {
        return GetDataUrl(buildDir + "/") + assetsTextureCompressionDir;
    }
	
	/// <summary>
	/// The version query makes each asset version its own URL, which is the key
	/// Caching.IsVersionCached and LoadFromCacheOrDownload look up.
	/// </summary>
	string GetFullUrl(string fileName, BundleVersionManager.AssetVersionData data)
	{
        return (GetAssetsUrl(data.buildVersion) + fileName + "?version=" + data.assetVersion);
    }

    /// <summary>
    /// A file with no version data counts as cached, so CheckFilesToUpdate never queues a file it
    /// could not build a URL for.
    /// </summary>
    bool IsAssetCached(string fileName)
    {
        BundleVersionManager.AssetVersionData data = GetAssetVersionData(fileName);
        if (data == null)
        {
            return true;
        }
        string fullUrl = GetFullUrl(fileName, data);
        bool result = Caching.IsVersionCached(fullUrl, data.assetVersion);
        return result;
    }
	/// <summary>
	/// Any target not listed falls back to DataDir.
	/// </summary>
	public static string GetTargetDir(UpdateTarget target)
	{
		if(target == UpdateTarget.Android)
			return UpdateManager.AndroidDir;
		else if(target == UpdateTarget.iPhone)
			return UpdateManager.IOSDir;
		else if (target == UpdateTarget.WP8)
			return UpdateManager.WP8Dir;
		else if (target == UpdateTarget.WebPlayer)
			return UpdateManager.WebDir;
		else if (target == UpdateTarget.Windows)
			return UpdateManager.WindowsDir;
		return UpdateManager.DataDir;
	}
    /// <summary>
    /// Sekcja pobrania plików do updatee'u przez internet
    /// </summary>
	public IEnumerator UpdateBuildVersions()
    {
		// Waits frame by frame until the language file is loaded, so any failure popup can show
		// localised text.
		while(!ArePreinitializeConditionsMet())
		{
			yield return new WaitForEndOfFrame();
		}
        // Outside DEV the asset folder is just the working version plus a slash, with no network
        // request.
        if (Singleton<BuildInfo>.instance.stage != Stage.DEV)
        { 
            buildDir = workingVersion + "/";
            StartCoroutine(Init());
        }
        else
        { 
            string platform = string.Empty;




            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    platform = "Android";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    platform = "IOS";
                    break;
                case RuntimePlatform.WP8Player:
                    platform = "WP8";
                    break;
                case RuntimePlatform.WindowsPlayer:
                    platform = "Windows";
                    break;
                case RuntimePlatform.WindowsEditor:
                    platform = "Android";
                    break;
                default:
                    platform = "Web";
                    break;
            }

            // The "?p=" value joins the current time and a random number so that no cached HTTP
            // response is returned.
            string url = baseAssetsDataUrl + UpdateManager.DataDir + "buildVersions" + "_" + platform +
                      "?p=" + UnityEngine.Time.time + UnityEngine.Random.Range(0, 999999999);
            Debug.Log(url);

            string versions = string.Empty;

            if (!NetworkManager.isOfflineMode)
            {


                WWW www = new WWW(url);
                yield return www;

                if (www.error == null)
                {
                    PlayerPrefs.SetString("BuildVersions", www.text);
                    versions = www.text;
                }
                else
                {
                    string errStr = "Unable to download fresh build versions file: " + baseAssetsDataUrl +
                        UpdateManager.DataDir + "buildVersions" + "_" + platform + "  " + www.error;
                    Debug.LogWarning(errStr);

                }
            }
            // A failed or offline request falls back to the copy saved in PlayerPrefs by the last
            // successful download. With neither, the first launch cannot continue and the failure
            // popup is shown.
            if (string.IsNullOrEmpty(versions) && PlayerPrefs.HasKey("BuildVersions"))
            {
                Debug.Log("Retrieving old build versions...");
                versions = PlayerPrefs.GetString("BuildVersions");
            }

            if (string.IsNullOrEmpty(versions) == false)
            {
                string versionLog = versions;
                if (versionLog.Length > 1000)
                {
                    Debug.Log(versionLog.Substring(0, 1000));
                }
                else
                {
                    Debug.Log(versionLog);
                }

                // The downloaded text is only logged and stored; the asset folder still comes from
                // the working version.
                buildDir = workingVersion + "/";
                Debug.Log("Using assets from build: " + buildDir);
				
                StartCoroutine(Init());
            }
            else
            {
                Debug.Log("First app launch must download or update all files - quitting...");
                RunDownloadFailMessage();
            }
            
        }
      

    }
    /// <summary>
    /// Sekcja pobrania plików do updatee'u przez internet
    /// </summary>
    public IEnumerator UpdateAssetVersions()
    {

		string versions = string.Empty;
		string error = string.Empty;
		
		if (string.IsNullOrEmpty(versions))
        {
			string platformFileUrl = GetDataUrl(buildDir) +  BundleVersionManager.GetAndroidAssetVersionFileName() +
            		"?p=" + UnityEngine.Time.time + UnityEngine.Random.Range(0, 999999999);

			Debug.LogWarning("Trying download platform specific assets from : " + platformFileUrl);

            if (!NetworkManager.isOfflineMode)
            {
				WWW www = null;
				int retries = 2;
				// Two attempts, with a half-second pause only between them and not after the last
				// one.
				while (retries > 0)
				{
					www = new WWW(platformFileUrl);
					yield return www; 
					
					if (www.error == null)
					{
		                PlayerPrefs.SetString("Versions", www.text);
		            
		            	versions = www.text;
						
                        string compression = BundleVersionManager.GetAndroidAssetCompression();
                        
                        if (compression != string.Empty)
                        {
                            compression += "/";
                        }

                        assetsTextureCompressionDir = compression;
                        // Saved so that an offline start, which reads the cached version table,
                        // can also restore the matching subfolder.
                        PlayerPrefs.SetString("compresionDir", assetsTextureCompressionDir);
						break;                    
					}
					else
					{
						if (retries != 1)
						{
							yield return new WaitForSeconds(0.5f);
						}
					}
					--retries;
				}
				
				if (www.error != null)
				{
					error = "Unable to download fresh platfrom specific versions file: " + GetDataUrl(buildDir) +  "versions" + "  " + www.error;
					Debug.LogWarning(error);
				}
			}
		}

        if (string.IsNullOrEmpty(versions))
        {
			string url = GetDataUrl(buildDir) +  "versions" +
            		"?p=" + UnityEngine.Time.time + UnityEngine.Random.Range(0, 999999999);

            if (!NetworkManager.isOfflineMode)
            {
                WWW www = null;
				// Three attempts with half-second pauses; on success assetsTextureCompressionDir
				// keeps its earlier value.
				int retries = 3;
				while (retries > 0)
				{
					www = new WWW(url);
					yield return www; 
					
					if (www.error == null)
					{
		                PlayerPrefs.SetString("Versions", www.text);
		            
		            	versions = www.text;
						break;                    
					}
					else
					{
						if (retries != 1)
						{
							yield return new WaitForSeconds(0.5f);
						}
					}
					--retries;
				}
				
				if (www.error != null)
				{
					error = "Unable to download fresh versions file: " + GetDataUrl(buildDir) +  "versions" + "  " + www.error;
					Debug.LogWarning(error);
				}
			}
		}

        if (string.IsNullOrEmpty(versions) && PlayerPrefs.HasKey("Versions"))
        {
            Debug.Log("Retrieving old versions...");
            versions = PlayerPrefs.GetString("Versions");
            // Using a stale table means the server could not be reached, so the game also runs
            // offline.
            NetworkManager.isOfflineMode = ServiceManager.ServiceCrash = true;
            assetsTextureCompressionDir = PlayerPrefs.GetString("compresionDir", string.Empty);
        }

        if (string.IsNullOrEmpty(versions) == false)
        {
            string versionLog = versions;

            assetVersions = BundleVersionManager.LoadAssetVersions(versions);
        }
        else
        {
            Debug.Log("First app launch must download or update all files - quitting...");
            RunDownloadFailMessage();
        }
    }
	
	/// <summary>
	/// Fetches the list of bundles for this quality, with three attempts three seconds apart, and
	/// falls back to the cached list, which forces offline mode. Each listed name of more than 8
	/// characters that is not cached is queued with its size added to updateSize. The method then
	/// checks disk space, marks the list Finished and starts the download chains. On a disk space
	/// failure it leaves the state at Started, so Reportprogress never runs.
	/// </summary>
	IEnumerator CheckFilesToUpdate()
	{
        updateListDownloadState = DownloadState.Started;
        filesToUpdateQueue = new Queue<string>();


        string filesList = string.Empty;
        string error = string.Empty;
        
        if (!NetworkManager.isOfflineMode)
        {
		    Debug.Log(filesToUpdateFileUrl);
            WWW www = null;
		    int retries = 3;
		    while (retries > 0)
		    {
			    www = new WWW(filesToUpdateFileUrl + "?p=" + UnityEngine.Time.time + UnityEngine.Random.Range(0, 999999999));
			    yield return www;
			    if (www.error == null)
			    {
				    PlayerPrefs.SetString("FilesToUpdate", www.text);
				    filesList = www.text;
				    break;
			    }
			    else
			    {
				    if (retries != 1)
				    {
					    yield return new WaitForSeconds(3.0f);
				    }
			    }
			    --retries;
		    }
			
		    if (www.error != null)
		    {
			    error = "Unable to download fresh update list file: " + filesToUpdateFileUrl + "  " + www.error;
			    Debug.LogWarning(error);
		    }
        }


        if (string.IsNullOrEmpty(filesList) && PlayerPrefs.HasKey("FilesToUpdate"))
        {
            Debug.Log("Retrieving old files to update list...");
            filesList = PlayerPrefs.GetString("FilesToUpdate");
			NetworkManager.isOfflineMode = ServiceManager.ServiceCrash = true;
        }
		
		
		// Downloads wait while the shared Android asset copy reports that it is running.
		while(SharedAndroidAssets.FilesAreCopied)
		{
			yield return new WaitForSeconds(1);
		}

        int filesCount = 0;
        
		if(string.IsNullOrEmpty(filesList) == false)
		{
            
            updateSize = 0;
			foreach(string fileName in filesList.Split('\n'))
			{
                // Lines of 8 characters or fewer, such as blank lines or a trailing "\r", are
                // skipped.
                if (fileName.Length > 8)
                {
                    filesCount++;
                    allBundles.Add(fileName);
                    if (!IsAssetCached(fileName))
                    {
                        string trimmedName = fileName.Trim();
                        filesToUpdateQueue.Enqueue(trimmedName);
                        updateSize += GetAssetVersionData(trimmedName).fileSize;
                    }


                }
                
			}
            // If every listed file needs downloading, nothing useful is cached, so the whole cache
            // is cleared to free space first.
            if (filesToUpdateQueue.Count == filesCount)
            {
                Caching.CleanCache();
                Debug.LogWarning("Clean cache successful !!!");
            }
            Debug.LogWarning("Downloading " + filesCount + " files " + updateSize.ToString("0.00") + " MB");


            float freeSpace = (float)CheckDriveSpace.getPersistentFreeSpaceInMB();
            Debug.LogWarning("FreeDiskSpace " + freeSpace + " MB");
            // The update needs three times its size free, e.g. a 200 MB update needs more than 600
            // MB. A reading of 1 MB or less skips the check.
            if (updateSize * 3 > freeSpace && freeSpace > 1)
            {

                _GUI._Daikon.Popup.UIDialog.OnButtonClick[] delegates = new _GUI._Daikon.Popup.UIDialog.OnButtonClick[]{
                        new _GUI._Daikon.Popup.UIDialog.OnButtonClick(ExitGame)
                    };
                _GUI._Daikon.Popup.UIPopup.instance.Show(_GUI._Daikon.Popup.UIPopup.PopupType.NOT_ENOUGH_DISK_SPACE, delegates, false, false);

                yield break;
            }
            updateListDownloadState = DownloadState.Finished;
            DownloadFiles();
		}
		else
		{
			Debug.Log("First app launch must download or update all files - quitting...");
            RunDownloadFailMessage();
		}
    }

    /// <summary>
    /// Starts maxDownloadsCount chains. Each one calls StartNextDownload again when its file is
    /// saved, so at most five files download at once until the queue is empty.
    /// </summary>
    private void DownloadFiles()
    {
        for (int i = 0; i < maxDownloadsCount; i++)
        {
            StartNextDownload(null, null);
        }
    }

	
	/// <summary>
	/// Its signature matches OnFileSave so it can serve as the completion callback that keeps a
	/// chain going; the arguments are ignored.
	/// </summary>
	void StartNextDownload(
		string pathToFile, 
		System.Object objectInfo
		)
	{
		if(filesToUpdateQueue.Count > 0 && !stopped)
		{
            DownloadFile(filesToUpdateQueue.Dequeue(), new OnFileSave(StartNextDownload));
		}

	}
    /// <summary>
    /// Pobieranie pliku przez internet, z url'a w DownloadFileCoroutine
    /// </summary>
	void DownloadFile(
		string fileName,
		 OnFileSave onFileSave = null, 
		 System.Object objectInfo = null
		 )
	{

        // A retry count of 3 allows up to four attempts per file.
        StartCoroutine(DownloadFileCoroutine(fileName, onFileSave, objectInfo,3 ));
	}

    /// <summary>
    /// Registers the download in filesDownloading so progress counts it while it runs. A failure
    /// removes the entry and starts a new attempt with one retry fewer. Once none are left it calls
    /// OnDownloadFail and does not call onFileSave, which ends that chain. A success stores the
    /// bundle and moves its megabytes into the finished total, or unloads it at once if the update
    /// was stopped. onFileSave is called even when storing the bundle throws.
    /// </summary>
    public IEnumerator DownloadFileCoroutine(
		string fileName,
         OnFileSave onFileSave = null,
		 System.Object objectInfo = null, 
         int retryLeft = 3
		 )
    {

        CheckCarrierConnection();
        BundleVersionManager.AssetVersionData versionData = GetAssetVersionData(fileName);
        if (versionData != null)
        {
            string url = GetAssetsUrl(versionData.buildVersion) + fileName + "?version=" + versionData.assetVersion;
			
			
			WWWwraper assetWww = new WWWwraper(url, versionData.assetVersion, versionData.fileSize);


            filesDownloading[fileName] = assetWww;

            yield return assetWww.WWW;

            if (assetWww.error != null)
            {
                // Errors containing "Cannot load cached" are not logged as warnings here; they are
                // still retried like any other error.
                if (assetWww.error != null && !assetWww.error.Contains("Cannot load cached"))
                {
                    Debug.LogWarning(assetWww.error + url);
                }
                filesDownloading.Remove(fileName);
                string error = assetWww.error;
                if (retryLeft > 0)
                {
                    CheckCarrierConnection();
                    Debug.Log("Filed " + fileName + " failed, retry left " + (retryLeft - 1));

                    StartCoroutine(DownloadFileCoroutine(fileName, onFileSave, objectInfo, retryLeft - 1));
                }
                else
                {
                    CheckCarrierConnection();
                    Debug.LogError("[" + fileName + "]" + error);
                    OnDownloadFail();
                }
            }
            else
            {

                try
                {
					if (stopped)
					{
						AssetBundle bundle_ = assetWww.assetBundle;
						bundle_.Unload(true);
					}
					else
					{
	                    bundleLoaded[fileName] = assetWww.assetBundle;
                    
	                    alreadyDownloadedFilesSize += assetWww.downloadedMB;
	                    filesDownloading.Remove(fileName);
	                    alreadyDownloadedFiles++;
                    } 
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Unable to load/save file: " + fileName + "\nbecause:  " + e);
                }

                if (onFileSave != null)
                {
                    onFileSave(url, objectInfo);
                }
            }
        }
        else
        {
            Debug.Log("no version data");
        }
    }

    /// <summary>
    /// Appends ".unity3d" when missing. With force false the bundle is unloaded but keeps its entry
    /// in bundleLoaded; only a forced unload removes it.
    /// </summary>
    public void UnLoadBundle(string name, bool force = true)
    {
        if (!name.EndsWith(".unity3d"))
        {
            name += ".unity3d";
        }
        if (bundleLoaded == null)
        {
            Debug.LogWarning("bundleLoaded is null");
            return;
        }
        AssetBundle b = null;
        if (bundleLoaded.TryGetValue(name, out b))
        {
            if (b != null)
            {
                b.Unload(force);
            }
            if (force)
            {
                if (bundleLoaded.ContainsKey(name))
                {
                    bundleLoaded.Remove(name);
                }
            }
        }
                    
            
    }

    /// <summary>
    /// Unlike UnLoadBundle, the name gets the extension only if ".unity3d" appears nowhere in it.
    /// With showLog set, a miss logs every loaded bundle name.
    /// </summary>
    public AssetBundle FindBundle(string name, bool showLog = true)
    {
        if (!name.Contains(".unity3d"))
        {
            name += ".unity3d";
        }
        
        AssetBundle bundle = null;
        if (bundleLoaded.TryGetValue(name, out bundle))
        {
            return bundle;
        }

        if (showLog)
        {
            string bundles = string.Empty;
            foreach (string k in bundleLoaded.Keys)
            {
                bundles += k + "\n";
            }
            Debug.LogWarning("No bundle for: " + name + "\nOnly possible bundles for: " + bundles);
        }
        return null;
    }

    public void FindBundleOrLoad(string name, OnBundleLoaded onLoaded)
    {
        StartCoroutine(LoadBundleCorutine(name, onLoaded));
    }
    /// <summary>
    /// Calls back at once with an already loaded bundle, and otherwise waits for
    /// LoadBundleOnDemand, which also calls back.
    /// </summary>
    public IEnumerator LoadBundleCorutine(string name, OnBundleLoaded onLoaded = null)
    {
        if (!name.Contains(".unity3d"))
        {
            name += ".unity3d";
        }
        AssetBundle bundle = null;
        if (bundleLoaded.TryGetValue(name, out bundle))
        {
            if (onLoaded != null)
            {
                onLoaded(bundle, name);
            }
            yield break;
        }
        yield return StartCoroutine(LoadBundleOnDemand(name, onLoaded));
    }
    /// <summary>
    /// Loads the bundle from Unity's cache, or downloads it, under the same versioned URL used for
    /// the update. On error it calls back with any bundle already registered under the name, which
    /// may be null. The WWW is disposed once the bundle has been handed over.
    /// </summary>
    private IEnumerator LoadBundleOnDemand(string fileName, OnBundleLoaded onLoaded)
    {
        BundleVersionManager.AssetVersionData versionData = GetAssetVersionData(fileName);
        if (versionData == null)
        {
            Debug.LogError("no version for " + fileName);
            yield break;
        }
        string url = GetAssetsUrl(versionData.buildVersion )+ fileName + "?version=" + versionData.assetVersion;
        WWW assetWWW = WWW.LoadFromCacheOrDownload(url, versionData.assetVersion);
        yield return assetWWW;
        if (assetWWW.error != null)
        {
            AssetBundle bundle = FindBundle(fileName, true);
            if (bundle != null)
            {
                Debug.Log("Err " + fileName + assetWWW.error);
            }
            if (onLoaded != null)
            {
                onLoaded(bundle, fileName);
            }
        }
        else
        {
            // Dictionary.Add throws if the name is already present, so callers check FindBundle or
            // bundleLoaded first.
            bundleLoaded.Add(fileName, assetWWW.assetBundle);
            if (onLoaded != null)
            {
                onLoaded(assetWWW.assetBundle, fileName);
            }
        }
        assetWWW.Dispose();
    }

    public static int ServerGameVersion
    {
        get
        {
            return serverGameVersion;
        }
    }


    public const int maxDownloadsCount = 5;
    /// <summary>
    /// Looks up an exact key first, then takes the first key the name contains, in dictionary
    /// order. This lets a name with extra characters, such as a trailing line break, still find its
    /// entry. Returns null with a warning when nothing matches.
    /// </summary>
    public BundleVersionManager.AssetVersionData GetAssetVersionData(string fileName)
    {
        BundleVersionManager.AssetVersionData result;
        if (!assetVersions.TryGetValue(fileName, out result))
        {
            bool found = false;
            foreach (var x in assetVersions)
            {
                if (fileName.Contains(x.Key))
                {
                    found = true;
                    result = x.Value;
                    break;
                }
            }
            if (!found)
            {
                result = null;
                Debug.LogWarning("Unable to find version data of " + fileName);
            }
        }
        return result;
    }

    /// <summary>
    /// Runs once, after acceptableFirstDownloadTime seconds. If progress is still below 1 it logs
    /// every unfinished download, listing those with zero progress separately. Finished downloads
    /// are left out.
    /// </summary>
    IEnumerator FailingBaseDownloadCheck()
    {
        Debug.Log("FailingBaseDownloadCheck");
        yield return new WaitForSeconds(acceptableFirstDownloadTime);

        if (prog < 1)
        {
            string info = string.Empty;
            string zeroProgressInfo = string.Empty;
            foreach (var file in filesDownloading)
            {
                WWWwraper www = file.Value;
                if (www != null)
                {
                    try
                    {
                        if (www.progress >= 1)
                        {
                            continue;
                        }
                        if (www.progress == 0)
                        {
                            zeroProgressInfo += file.Key + " progress:" + www.progress + " " + www.error + "\n";
                            continue;
                        }
                        info += file.Key + " progress:" + www.progress + " " + www.error;
                    }
                    catch (System.Exception e)
                    {
                        info += file.Key + " get info err: " + e;
                    }
                }
                else
                {
                    info += file.Key + " NULL WWW!";
                }
                info += "\n";
            }
            Debug.LogError("Still waiting for:\n" + info + "Zeros:\n" + zeroProgressInfo);
        }
    }

    private bool alreadyloadingmain = false;
	/// <summary>
	/// Disables Update, and the alreadyloadingmain guard lets the rest run only once even if it is
	/// called again. The OBB copy is started only when more than 10 MB was downloaded.
	/// </summary>
	void LoadMain()
	{
        enabled = false;
        
        if (alreadyloadingmain)
        {
            return;
        }
        alreadyloadingmain = true;
        if(updateSize > 10)
        {
		    SharedAndroidAssets.CopyFilesToOBBDirectory();
        }
        StartCoroutine(LoadMainCorutine());
	}

    /// <summary>
    /// Unloads all but the needed bundles, waits a few frames, then loads any needed bundle that is
    /// missing. If one still cannot be found it goes to the failure path. It waits up to 10 seconds
    /// from the version request for the server game version, unless offline, and then shows the
    /// messages that lead into the main scene.
    /// </summary>
    IEnumerator LoadMainCorutine()
    {
        yield return 0;
        Debug.Log("LoadMainCorutine " + Time.time);
        UnloadUnneededBundles();
        yield return 0;
        yield return 0;
        yield return 0;
        yield return 0;
        yield return 0;

        List<string> neededBundles = GetNeededBundles();

        foreach (string bundle in neededBundles)
        {
            if (FindBundle(bundle, false) == null)
            {
                yield return StartCoroutine(LoadBundleOnDemand(bundle, null));
            }
        }

        foreach (string bundle in neededBundles)
        {
            if (FindBundle(bundle) == null)
            {
                OnDownloadFail();
                yield break;
            }
        }

        while (ServerGameVersion < 0 && !NetworkManager.isOfflineMode && Time.time < lastCheckGameVersionTime + 10)
        {
            yield return new WaitForSeconds(0.5f);
        }

        // A server game version of 9 or more forces offline mode and shows the new-version popup,
        // whose button continues to the messages; a version still at -1 skips this.
        if (ServerGameVersion >= 0 && ServerGameVersion > 8 && !ServiceManager.ServiceCrash)
        {
            ServiceManager.ServiceCrash = true;
            NetworkManager.isOfflineMode = true;
            PlayerAccount.ShowPopupOffline = false;
            UIPopup.instance.Show(
            UIPopup.PopupType.NEW_VERSION_AVAILABLE, new UIDialog.OnButtonClick[]{
	                new UIDialog.OnButtonClick(ShowMessages)
	            }, false, false);
            yield break;
        }

        
        ShowMessages();
    }

	void LoadMainFinal()
	{
		StartCoroutine(LoadLevelInNextFrame());
	}

	/// <summary>
	/// A TV build with no saved "GUIScale" opens the calibration scene first. Otherwise the
	/// persistent managers object is destroyed before "main" loads.
	/// </summary>
	IEnumerator LoadLevelInNextFrame()
	{
		yield return 0;
		
		if(IsForTV && !PlayerPrefs.HasKey("GUIScale"))
		{
			Application.LoadLevel("calibration");
		}
		else
		{
			if (Singleton<DontDestroyManagers>.instance != null)
			{
				Destroy(Singleton<DontDestroyManagers>.instance.gameObject);
			}
			Application.LoadLevel("main");
		}
	}


    /// <summary>
    /// The icons bundle and every listed bundle whose name contains "Layout"; UnloadUnneededBundles
    /// keeps the same set.
    /// </summary>
    List<string> GetNeededBundles()
    {
        List<string> result = new List<string>();
        result.Add("Icons.unity3d");
        result.AddRange(allBundles.Where(s => s.Contains("Layout")));
        return result;
    }


    void UnloadUnneededBundles()
    {
        List<string> fileNames = bundleLoaded.Select(s => s.Key).Where(s =>!s.StartsWith("Icons.") && !s.Contains("Layout")).ToList();

        foreach (string name in fileNames)
        {
            UnLoadBundle(name);
        }
    }

    public void PrintLoadedBundles()
    {
        Debug.Log("Loaded bundles:");
        foreach (var v in bundleLoaded)
        {
            Debug.Log(v.Key);
        }
    }
    /// <summary>
    /// Unloads, with force, every loaded bundle whose name contains the skill data type name
    /// followed by "Package".
    /// </summary>
    public void UnloadSkillDataPackage()
    {
        string packageName = LoadDataType.SkillData + "Package";

        List<string> packages = bundleLoaded.Where(s => s.Key.Contains(packageName)).Select(p => p.Key).ToList();
        foreach (string p in packages)
        {
            UnLoadBundle(p, true);
            
        }
    }

    
    /// <summary>
    /// Checks again against the cached list in PlayerPrefs rather than the queue, using the same
    /// length filter. Any uncached file, or no saved list, returns false, which leads
    /// Reportprogress into OnDownloadFail.
    /// </summary>
    bool CheckIfHasDownloadedAllFiles()
    {
        string filesList = null;
        if (PlayerPrefs.HasKey("FilesToUpdate"))
        {
            filesList = PlayerPrefs.GetString("FilesToUpdate");
        }
        else
        {
            return false;
        }

        int fileCount = 0;
        foreach (string file in filesList.Split('\n'))
        {
            if (file.Length > 8)
            {
                if (!IsAssetCached(file))
                {
                    Debug.Log(file + " not in cache, download restarting ...");
                    return false;
                }
                ++fileCount;

            }
        }

        Debug.Log(fileCount.ToString() + " files in cache, loading main");
        
        return true;
    }


    public DownloadState UpdateListDownloadState
    {
        get
        {
            return updateListDownloadState;
        }
    }

    /// <summary>
    /// Clears the message queue and records the request time, then asks the file downloader for the
    /// messages file; OnCheckGameVersionDone fills the queue. Offline, an empty queue is created
    /// instead, so ShowMessages goes straight to the main scene.
    /// </summary>
    public void CheckGameVersion()
    {
        if (!NetworkManager.isOfflineMode)
        {
            string path = string.Empty;
            path = "messagesAndroid";

            MessagesToDisplay = null;
            lastCheckGameVersionTime = Time.time;
            Singleton<FileDownloader>.instance.DownloadFile(baseDataUrl + UpdateManager.DataDir + path, OnCheckGameVersionDone,3 );
        }
        else
        {
            if (MessagesToDisplay == null)
            {
                MessagesToDisplay = new Queue<UpdateMessage>();
            }
        }
    }

    public class UpdateMessage
    {
        public override string ToString()
        {
            return " NOW " + DateTime.UtcNow + "   " + StartTime + "  " + ExpirationTime + "  " + Text;
        }
        
        public DateTime StartTime { get; set; }

        public DateTime ExpirationTime { get; set; }

        public string Text { get; set; }

        public string ID { get; set; }

        public bool ForceOffline
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The first line holds the server game version. Below 8 it may also carry up to three
    /// replacement addresses for the service, matchmaking and chat server. Each later line of at
    /// least 10 characters is "ID start expiry text", split into at most four parts on spaces, with
    /// "&lt;br&gt;" turned into line breaks. Only messages active now are kept, and those already
    /// read are left out of the queue. Any error leaves an empty queue, so loading continues
    /// without messages.
    /// </summary>
    private void OnCheckGameVersionDone(string url, WWW www)
    {
        try
        {
            if (www.error == null)
            {
                DateTime now = DateTime.UtcNow;

                List<UpdateMessage> newMessages = new List<UpdateMessage>();
                HashSet<string> alreadyRead = PrefsKeys.GetAllDisplayedMessages();
                string[] lines = www.text.Split('\n');

                // Empty entries are dropped so repeated spaces between fields do not shift the
                // values.
                string[] vers = lines[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                serverGameVersion = int.Parse(vers[0]);
                if (serverGameVersion < 8 && vers.Length > 1)
                {
                    ServiceSettings.InjectedUrl = vers[1];

                    if (vers.Length > 2)
                    {
                        NetworkManager.InjectedMatchmakingAdress = vers[2];
                    }

                    if (vers.Length > 3)
                    {
                        XmppClient.InjectedServerAdress = vers[3].Trim();
                    }
                }

                for (int i = 1; i < lines.Length; ++i)
                {
                    if (lines[i].Length < 10)
                    {
                        continue;
                    }
                    string[] parts = lines[i].Split(new char[] { ' ' }, 4);



                    UpdateMessage mes = new UpdateMessage
                    {
                        ID = parts[0],
                        StartTime = DateTime.Parse(parts[1]),
                        ExpirationTime = DateTime.Parse(parts[2]),
                        Text = parts[3].Replace("<br>", "\n")
                    };
                    if (mes.StartTime < now && mes.ExpirationTime > now)
                    {
                        // An "<offline>" tag forces offline mode. When the game was online, the ID
                        // is removed from the read set so the message shows even if it was read
                        // before.
                        if (mes.Text.Contains("<offline>"))
                        {
                            mes.Text = mes.Text.Replace("<offline>", string.Empty);
                            mes.ForceOffline = true;
                            if (!NetworkManager.isOfflineMode)
                            {
                                alreadyRead.Remove(mes.ID);
                            }
							ServiceManager.ServiceCrash = true;
                            NetworkManager.isOfflineMode = true;
                        }

                        newMessages.Add(mes);
                    }
                    else
                    {
                        // IDs of messages that are not active are removed from the read set, so
                        // the stored set only holds messages currently running.
                        alreadyRead.Remove(mes.ID);
                    }
                }

                PrefsKeys.UpdateMasseges(alreadyRead);
                MessagesToDisplay = new Queue<UpdateMessage>(newMessages.Where(p => !alreadyRead.Contains(p.ID)));
            }
            else
            {
                Debug.LogError(www.error);
                MessagesToDisplay = new Queue<UpdateMessage>();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            MessagesToDisplay = new Queue<UpdateMessage>();
        }
    }

    /// <summary>
    /// Shows the front message without removing it; MessageOK removes it and calls back here, so
    /// messages appear one at a time until the queue is empty and the main scene loads.
    /// </summary>
    private void ShowMessages()
    {
        if (MessagesToDisplay != null && MessagesToDisplay.Count > 0)
        {
            UIPopup.instance.ShowCustom(
                UIDialog.DialogType.OK, new UIDialog.OnButtonClick[]{
	                new UIDialog.OnButtonClick(MessageOK)
	            }, MessagesToDisplay.Peek().Text, false);
        }
        else
        {
            LoadMainFinal();
        }
    }

    private void MessageOK()
    {
        UpdateMessage p = MessagesToDisplay.Dequeue();
        if (p.ForceOffline)
        {
            PlayerAccount.ShowPopupOffline = false;
        }
        PrefsKeys.MarkMessageRead(p.ID);
        ShowMessages();
    }


    public Queue<UpdateMessage> MessagesToDisplay;
    private void RunDownloadFailMessage()
    {
        StartCoroutine(RunDownloadFailMessageCoroutine());
    }

    /// <summary>
    /// Waits one frame before showing the failure popup, then stops all downloads and hides the
    /// progress labels; the popup's button calls Restart.
    /// </summary>
    IEnumerator RunDownloadFailMessageCoroutine()
    {
        yield return null;

        UIDialog.OnButtonClick[] delegates = new UIDialog.OnButtonClick[]{
                new UIDialog.OnButtonClick(Restart)
            };
        UIPopup.instance.Show(UIPopup.PopupType.DOWNLOAD_FAIL, delegates, false, false);
        CancelDownloading();
    }

    public void ShowIncompatibleMessage()
    {
        labelIncompatible.SetActive(true);
        CancelDownloading();
    }
}
