/*
 * Loads the menu side of the GUI and then routes the player onward. Entering with a game layout
 * present shows the loading screen and destroys the current layout at the end of the frame. With
 * no menu layout, it checks the game version and starts building one. With a menu layout already
 * present, it jumps straight to the main menu. Once the menu-layout-created event fires, lobby
 * packages start loading, and a polling coroutine waits for them before moving to login, the match
 * summary or the main menu, depending on login state, offline mode and the cached team.
 */
using System.Collections;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Screen;
using Assets._Debug;
using Assets._Others.Tools;
using UnityEngine;

public class LoadingMenuState : GameState
{
    public LoadingMenuState() {}

    public override void EnterLogic()
    {
        base.EnterLogic();
    }

    public override void ExitLogic()
    {
        base.ExitLogic();
    }

    public override void EnterGUI()
    {
        base.EnterGUI();

        //Destroy GameLayout if exists (exit the game)
        if (PersistentSingleton<GUIManager>.instance.GameLayout != null)
        {
            UILoadingScreen.instance.Show(UILoadingScreen.LoadingType.LoadingMenu);
            UILoadingScreen.instance.SetLoadingTargetName(string.Empty, string.Empty);

            StartCoroutine(DestroyGameLayout_Coroutine());
        }
        else if (PersistentSingleton<GUIManager>.instance.MenuLayout == null)
        {
            UpdateManager.instance.CheckGameVersion();

            // The updater layout is removed only when arriving directly from the initializing
            // state.
            if (GameStateManager.Previous.Type == GameStateType.Initializing)
                LayoutManager.DestroyUpdaterLayout();
            UILoadingScreen.instance.Show(UILoadingScreen.LoadingType.LoadingMenu);
            UILoadingScreen.instance.SetLoadingTargetName(string.Empty, string.Empty);

            PersistentSingleton<LayoutManager>.instance.CreateMenuLayout(PersistentSingleton<LayoutManager>.instance.CurrentLayoutType);
        }
        else
        {
            GameStateManager.GoToState(GameStateType.MainMenu);
        }
    }

    private IEnumerator DestroyGameLayout_Coroutine()
    {
        // The current layout is destroyed after the frame that showed the loading screen has
        // finished, not inside EnterGUI itself.
        yield return new WaitForEndOfFrame();
        PersistentSingleton<LayoutManager>.instance.DestroyCurrentLayout();
    }

    public override void ExitGUI()
    {
        base.ExitGUI();

        // Quality level 5 is applied only when the debug option is set and the next state is Login
        // or MainMenu; the loading screen is hidden whatever the next state is.
        if (GameStateManager.incomingStateType == GameStateType.Login || GameStateManager.incomingStateType == GameStateType.MainMenu)
        {
            if (DebugManager.options[DebugOption.hiqlobby]) { QualitySettings.SetQualityLevel(5); }
        }

        UILoadingScreen.instance.Hide();
    }

    protected override void RegisterLogicEvents()
    {

    }

    protected override void UnregisterLogicEvents()
    {
    }

    protected override void RegisterGUIEvents()
    {
        PersistentSingleton<LayoutManager>.instance.onMenuLayoutCreatedEvent += OnMenuLayoutCreated;
    }

    protected override void UnregisterGUIEvents()
    {
        if (PersistentSingleton<LayoutManager>.instance)
        {
            PersistentSingleton<LayoutManager>.instance.onMenuLayoutCreatedEvent -= OnMenuLayoutCreated;
        }
    }


    public void OnMenuLayoutCreated()
    {
        Debug.Log("Menu Layout Created");
        // Package loading starts before the routing below, so the branches that poll CanLoadMain
        // have a load in progress to wait for.
        PersistentSingleton<GUIManager>.instance.StartLoadingRoomLobbyPackages();

        // Reached when neither logged in nor in offline account mode. Online builds go to login
        // once packages load. Offline builds need prefs that allow offline entry; without them a
        // popup appears whose only button closes the application.
        if (!PlayerAccount.IsLoggedIn && !PlayerAccount.IsInOfflineMode)
        {
            if (!NetworkManager.isOfflineMode)
            {
                StartCoroutine(LoadingLobbydataPackages(() => GameStateManager.GoToState(GameStateType.Login)));
            }

            else
            {
                // The preloader is hidden before either offline popup can appear.
                UILoadingScreen.instance.HidePreloader();

                if (!GalmetecPrefs.CanEnterOfflineMode)
                {
                    Debug.Log("Can not enter offline mode\n" + GalmetecPrefs.KeyInfo);
                    UIDialog.OnButtonClick[] onButtonClicks = { OnNoPrefsRefresh };
                    UIPopup.instance.Show(UIPopup.PopupType.NO_PREFS_FOR_ONLINE_PLAY, onButtonClicks); 
     
                    return;
                }
                else
                {
                    Debug.Log("Can enter offline mode");
                    if(NetworkManager.isOfflineMode)
                    {
                        UIDialog.OnButtonClick[] onButtonClicks = { OnOfflineModeOK };
                        // The OFFLINE_MODE popup's button calls OnOfflineModeOK, which marks the
                        // account offline, builds the user profile and waits for packages before
                        // opening the main menu.
                        UIPopup.instance.Show(UIPopup.PopupType.OFFLINE_MODE, onButtonClicks);
                        return;
                    }
                    else {
                        OnOfflineModeOK();
                    }

                }

            }
        }
        else
        {
            // A non-empty cached local team leads to the match summary; a null or empty one leads
            // to the main menu, both only after the packages have loaded.
            if (Assets._Manager.PlayerManager.CachedLocalPlayerTeam != null && Assets._Manager.PlayerManager.CachedLocalPlayerTeam.Count > 0)
            {
                StartCoroutine(LoadingLobbydataPackages(() => GameStateManager.GoToState(GameStateType.MatchSummary)));
            }
            else
            {
                StartCoroutine(LoadingLobbydataPackages(() => GameStateManager.GoToState(GameStateType.MainMenu)));
            }

          

        }
    }

    /// <summary>
    /// True once the GUI manager reports the room lobby packages as loaded.
    /// </summary>
    public static bool CanLoadMain { get { return PersistentSingleton<GUIManager>.instance.RoomLobbyPackagesLoaded; } }

    /// <summary>
    /// Polls every 0.1 seconds with no timeout, and the state returned by the callback is
    /// discarded. If the packages are already loaded, the callback runs on the first step without
    /// any wait.
    /// </summary>
    IEnumerator LoadingLobbydataPackages(System.Func<IGameState> methodToCall)
    {
        while (!CanLoadMain)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log("RoomLobbyPackages loaded");
        methodToCall();
    }

    private void OnNoPrefsRefresh()
    {
        // The no-prefs popup's single button handler closes the application.
        Application.Quit();
    }

    private void OnOfflineModeOK()
    {
        PlayerAccount.SetOffline();
        PersistentSingleton<ServiceManager>.instance.InitUserProfile();
        StartCoroutine(LoadingLobbydataPackages(() => GameStateManager.GoToState(GameStateType.MainMenu)));
    }
}
