using _GUI._Daikon.Core;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Screen;
using UnityEngine;
using Xunit;

/// <summary>
/// The login as the state machine runs it once the menu layout is loaded: the loading menu hands on
/// to the login state, which goes on to ConnectingDB; that logs the device in on the backend
/// stand-in, downloads the profile, inventory and rotation and goes on to the tutorial for a new
/// player. The scene adds the loading screen and the menu layout's login and tutorial menus.
/// </summary>
[Collection("Backend")]
public class LoginFlowTests : AccountScene
{
    private readonly UITutorial tutorial;

    public LoginFlowTests() : base(GameStateType.LoadingMenu)
    {
        PlayerPrefs.DeleteKey("TutorialShown");
        // The heroes' lobby packages are held in the asset bundles, so no hero is marked used in
        // game and the loading menu has none to wait for.
        foreach (HeroInitValues hero in InitDataManager.instance.Heroes)
            hero.isUsedInGame = false;
        UILogin login = Control<UILogin>(null, "Login", menu =>
        {
            menu.panelMobile = GuiScene.Child<dfPanel>(menu, "PanelMobile");
            menu.textFieldUsernameMobile = GuiScene.Child<dfTextbox>(menu.panelMobile, "Username");
            menu.buttonOK = GuiScene.Child<dfButton>(menu.panelMobile, "ButtonOK");
        });
        // Hidden, as the layout's menus are until a state brings them in.
        tutorial = Control<UITutorial>(null, "Tutorial", menu => menu.GetComponent<dfPanel>().IsVisible = false);
        Gui(new UIMenuItem { Type = UIMenuType.Login, Menu = login }, new UIMenuItem { Type = UIMenuType.Tutorial, Menu = tutorial });
        Control<UILoadingScreen>(null, "LoadingScreen", screen => screen.preloader = GuiScene.Child<dfSprite>(screen, "Preloader"));
        // The loading menu's state, whose menu layout is loading.
        GameStateManager.Current.State.EnterLogic();
        PlayerLoop.RunFrame();
    }

    public override void Dispose()
    {
        base.Dispose();
        PlayerPrefs.DeleteKey(PrefsKeys.UUID);
        PlayerPrefs.DeleteKey("TutorialShown");
        GuiScene.ForgetInitData();
    }

    // A player's first login on a device the backend knows, from the loading menu as the layout
    // manager reports the menu layout created: the account's profile, inventory and rotation are
    // downloaded, and a level-1 account that has not seen the tutorial goes on to the tutorial
    // state, which brings in the tutorial menu. The main scene's chat client, once the name is set,
    // connects as the player and the licence check refuses it.
    [Fact]
    public void KnownDeviceLogsInAndALevelOnePlayerIsShownTheTutorialMenu()
    {
        PlayerAccount.PlayerUUID = "device-bob";
        ((LoadingMenuState)GameStateManager.Current.State).OnMenuLayoutCreated();
        GuiScene.RunUntil(() => GameStateManager.Current.Type == GameStateType.Tutorial);

        Assert.True(tutorial.IsVisible);
        Assert.True(PlayerAccount.IsLoggedIn);
        Assert.Equal("Bob", PlayerAccount.PlayerName);
        Assert.Equal(1, ServiceManager.OutGameUserProfile.AccountLevel);
        Assert.True(ServiceManager.OutGameUserProfile.Inventory.IsInited);
        Assert.NotNull(ServiceManager.CurrentRotation);
        Assert.Equal("Bob", PersistentSingleton<XmppClient>.instance.UserName);
        Assert.False(PersistentSingleton<XmppClient>.instance.IsConnected);
    }
}
