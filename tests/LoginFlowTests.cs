using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using _GUI._Daikon.Core;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Screen;
using Assets._Manager;
using Assets.game;
using Backend;
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.Threading;
using MFramework;
using UnityEngine;
using Xunit;

/// <summary>
/// The login as the state machine runs it once the menu layout is loaded: the loading menu hands on
/// to the login state, which goes on to ConnectingDB; that logs the device in on the backend
/// stand-in (adding an account for a new device), downloads the profile, inventory and rotation
/// and goes on to the tutorial for a new player. The scene holds the main scene's managers and the
/// menu layout's login and tutorial menus.
/// </summary>
public class LoginFlowTests : IDisposable
{
    private static readonly FieldInfo dataLoaded = typeof(InitDataManager).GetField("dataLoaded", BindingFlags.NonPublic | BindingFlags.Static);
    private readonly string shippedDataFile = InitDataManager.InitDataJsonFileName;
    private readonly BackendServer backend;
    private readonly UILogin login;
    private readonly UITutorial tutorial;

    public LoginFlowTests()
    {
        PlayerLoop.Reset();
        backend = new BackendServer(BackendStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")), 0);
        backend.Start();
        ServiceSettings.InjectedUrl = backend.Url;
        PlayerPrefs.DeleteKey("TutorialShown");
        PlayerPrefs.DeleteKey(PrefsKeys.PlayerName);

        new GameObject("BuildInfo").AddComponent<BuildInfo>().version = "8";
        GuiScene.Updater();
        // The init data; the heroes' lobby packages are held in the asset bundles, so no hero is
        // marked used in game and the loading menu has none to wait for.
        InitDataManager.InitDataJsonFileName = Path.Combine(AppContext.BaseDirectory, "initData.json");
        new GameObject("LanguageManager").AddComponent<LanguageManager>();
        new GameObject("InitDataManager").AddComponent<InitDataManager>().LoadDataFromJson();
        foreach (HeroInitValues hero in InitDataManager.instance.Heroes)
            hero.isUsedInGame = false;
        new GameObject("DataPackageManager").AddComponent<DataPackageManager>();
        new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
        new GameObject("ServiceManager").AddComponent<ServiceManager>();
        new GameObject("SocialManager").AddComponent<SocialManager>();
        new GameObject("InAppPurchaseManager").AddComponent<InAppPurchaseManager>();
        new GameObject("PlayerManager").AddComponent<PlayerManager>();
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        new GameObject("QualityManager").AddComponent<QualityManager>();
        var audio = new GameObject("AudioManager");
        audio.SetActive(false);
        AudioManager sound = audio.AddComponent<AudioManager>();
        sound.emitterGUI = GuiScene.Child<AudioEmitter>(sound, "GUI");
        sound.emitterMusic = GuiScene.Child<AudioEmitter>(sound, "Music");
        sound.categoryGUI = ScriptableObject.CreateInstance<AudioCategory>();
        sound.categoryMusic = ScriptableObject.CreateInstance<AudioCategory>();
        audio.SetActive(true);

        // The GUI object the layout manager takes the menu layout from, with the login and
        // tutorial menus; the common layout's popup and loading screen.
        var gui = new GameObject("GUI");
        gui.SetActive(false);
        gui.AddComponent<dfInputManager>();
        gui.AddComponent<DontDestroyGUI>();
        UIMenuLayout layout = gui.AddComponent<UIMenuLayout>();
        login = Menu<UILogin>(layout);
        login.panelMobile = GuiScene.Child<dfPanel>(login, "PanelMobile");
        login.textFieldUsernameMobile = GuiScene.Child<dfTextbox>(login.panelMobile, "Username");
        login.buttonOK = GuiScene.Child<dfButton>(login.panelMobile, "ButtonOK");
        tutorial = Menu<UITutorial>(layout);
        layout.menuItems = new[] { new UIMenuItem { Type = UIMenuType.Login, Menu = login }, new UIMenuItem { Type = UIMenuType.Tutorial, Menu = tutorial } };
        gui.SetActive(true);
        new GameObject("GUIManager").AddComponent<GUIManager>();
        new GameObject("LayoutManager").AddComponent<LayoutManager>();
        new GameObject("UIMenuManager").AddComponent<UIMenuManager>();
        GuiScene.Popup();
        new GameObject("LoadingScreen").AddComponent<dfPanel>().gameObject.AddComponent<UILoadingScreen>().preloader = new GameObject("Preloader").AddComponent<dfSprite>();
        // The loading menu's state, whose menu layout is loading.
        GameStates states = GuiScene.States(typeof(LoadingMenuState), typeof(LoginState), typeof(ConnectingDBState), typeof(TutorialState));
        GameStateManager.Current = states.stateItems[0];
        GameStateManager.Current.State.EnterLogic();
        PlayerLoop.RunFrame();
    }

    private static T Menu<T>(UILayout layout) where T : UIMenu
    {
        var menu = GuiScene.Child<dfPanel>(layout, typeof(T).Name);
        return menu.gameObject.AddComponent<T>();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        backend.Dispose();
        ServiceSettings.InjectedUrl = null;
        CommunicationManager.SessionToken = null;
        TaskInspector.ServiceErrorHandler = null;
        ServiceManager.User = null;
        ServiceManager.OutGameUserProfile = null;
        ServiceManager.CurrentRotation = null;
        PlayerAccount.Logout();
        PlayerPrefs.DeleteKey(PrefsKeys.UUID);
        PlayerPrefs.DeleteKey(PrefsKeys.PlayerName);
        PlayerPrefs.DeleteKey("TutorialShown");
        InitDataManager.InitDataJsonFileName = shippedDataFile;
        dataLoaded.SetValue(null, false);
    }

    // The layout manager reports the menu layout created to the loading menu's state.
    private static void MenuLayoutCreated()
    {
        ((LoadingMenuState)GameStateManager.Current.State).OnMenuLayoutCreated();
    }

    // A player's first login on a device the backend knows: the account's profile, inventory and
    // rotation are downloaded, and a level-1 account that has not seen the tutorial goes on to the
    // tutorial state, which brings in the tutorial menu.
    [Fact]
    public void KnownDeviceLogsInAndALevelOnePlayerIsShownTheTutorialMenu()
    {
        PlayerAccount.PlayerUUID = "device-bob";
        MenuLayoutCreated();
        GuiScene.RunUntil(() => GameStateManager.Current.Type == GameStateType.Tutorial, 30);

        Assert.Equal(GameStateType.Tutorial, GameStateManager.Current.Type);
        Assert.True(tutorial.IsVisible);
        Assert.True(PlayerAccount.IsLoggedIn);
        Assert.Equal("Bob", PlayerAccount.PlayerName);
        Assert.Equal(1, ServiceManager.OutGameUserProfile.AccountLevel);
        Assert.True(ServiceManager.OutGameUserProfile.Inventory.IsInited);
        Assert.NotNull(ServiceManager.CurrentRotation);
    }

    // A device the backend does not know is refused; ConnectingDB adds an account and a profile
    // for it, logs in again, and as the account has no name yet, the login menu asks for one.
    [Fact]
    public void NewDeviceGetsAnAccountAndTheLoginMenuAsksForItsName()
    {
        PlayerAccount.PlayerUUID = "device-new";
        MenuLayoutCreated();
        GuiScene.RunUntil(() => login.panelMobile.IsVisible, 30);

        Assert.Equal(GameStateType.Login, GameStateManager.Current.Type);
        Assert.True(login.panelMobile.IsVisible);
        Assert.True(PlayerAccount.IsLoggedIn);
        Assert.True(ServiceManager.User.UserId > 2);
        Assert.Equal(new List<string> { "device-new" }, ServiceManager.User.DevicesList);
    }
}
