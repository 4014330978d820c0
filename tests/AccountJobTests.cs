using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using _GUI._Daikon.Core;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Menu.Profile;
using _GUI._Daikon.Popup;
using Assets._Manager;
using Assets._Others.Tools;
using Backend;
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.Model;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// The account jobs in the start program's main scene, its state machine in the given state; the
/// backend stand-in runs on a free loopback port and the service settings point at it.
/// </summary>
public abstract class AccountScene : IDisposable
{
    protected readonly BackendServer backend;

    protected AccountScene(GameStateType state = GameStateType.MainMenu)
    {
        PlayerLoop.Reset();
        GalmetecPrefs.DeleteAll();
        backend = new BackendServer(BackendStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")), 0);
        backend.Start();
        ServiceSettings.InjectedUrl = backend.Url;
        GuiScene.MainScene();
        GameStateManager.Current = GameStates.instance.GetGameStateItem(state);
    }

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
        backend.Dispose();
        GalmetecPrefs.DeleteAll();
        ServiceSettings.InjectedUrl = null;
        CommunicationManager.SessionToken = null;
        ServiceManager.User = null;
        ServiceManager.OutGameUserProfile = null;
        ServiceManager.CurrentRotation = null;
        ServiceManager.ServiceCrash = false;
        ServiceManager._serviceChecked = false;
        ServiceManager.lastFinishedMatchID = 0;
        NetworkManager.isOfflineMode = false;
        PlayerAccount.Login();
        PlayerAccount.Logout();
        PlayerAccount.IsRecovering = false;
        Prime31.IAP.androidPurchasedItems.Clear();
    }

    /// <summary>
    /// The device login of ConnectingDBState and its download of the profile, the inventory and
    /// the hero rotation.
    /// </summary>
    protected static void LogIn(string device)
    {
        PlayerLoop.RunFrame();
        ServiceManager.instance.LoginByDeviceUUID(device);
        GuiScene.RunUntil(() => ServiceManager.OutGameUserProfile != null);
        PlayerAccount.Login();
        ServiceManager.OutGameUserProfile.Inventory.RefreshInventory(false);
        ServiceManager.instance.GetCharacterRotation();
        GuiScene.RunUntil(() => ServiceManager.OutGameUserProfile.Inventory.IsInited && ServiceManager.CurrentRotation != null);
    }

    /// <summary>
    /// A match the match host records for the user (HeadlessMatchService, as the host runs it).
    /// </summary>
    protected static long FinishedMatch(int userId, bool win, int kills)
    {
        Galmetec.ServerEngine.Client.Service.HeadlessMatchService host = new Galmetec.ServerEngine.Client.Service.HeadlessMatchService();
        DateTime started = DateTime.UtcNow.AddMinutes(-20);
        Match match = host.StartMatch(new Match
        {
            StartedAt = started, Map = "3x3_arena", GameMode = (byte)GameMode.Classic, Region = "eu",
            UserStats = { new UserMatchStat { UserId = userId, Character = "Knight", Team = "West" } }
        });
        match.FinishedAt = started.AddMinutes(15);
        match.WinnerTeam = win ? "West" : "East";
        match.UserStats[0].IsWin = win;
        match.UserStats[0].Kills = kills;
        Assert.NotNull(host.UpdateMatch(match));
        return match.MatchId;
    }

    protected JsonObject Stored(Func<BackendStore, JsonNode> read)
    {
        lock (backend.Store)
        {
            JsonNode node = read(backend.Store);
            return node == null ? null : (JsonObject)node.DeepClone();
        }
    }

    protected int StoredReagent(int userId, string type)
    {
        return BackendStore.Number(Stored(store => store.Profile(userId))["Reagents"].AsArray().OfType<JsonObject>().Single(r => BackendStore.Text(r, "Type") == type), "Quantity");
    }

    /// <summary>
    /// A GUI script on its own control, its fields set before it wakes as the layout holds them.
    /// </summary>
    protected static T Control<T>(Component parent, string name, Action<T> fields) where T : Component
    {
        GameObject control = new GameObject(name);
        control.SetActive(false);
        if (parent != null)
        {
            control.transform.parent = parent.transform;
        }
        control.AddComponent<dfPanel>();
        T script = control.AddComponent<T>();
        fields(script);
        control.SetActive(true);
        return script;
    }

    /// <summary>
    /// The menu layout on the main scene's GUI object, with its input manager and the given menus;
    /// the common layout's popup, on its own.
    /// </summary>
    protected static void Gui(params UIMenuItem[] menus)
    {
        GameObject gui = DontDestroyGUI.instance.gameObject;
        gui.AddComponent<dfInputManager>();
        GameObject common = new GameObject("CommonLayout");
        common.AddComponent<dfGUIManager>();
        common.AddComponent<dfInputManager>();
        GuiScene.Popup().transform.parent = common.transform;
        LayoutManager.instance.currentMenuLayout = gui.AddComponent<UIMenuLayout>();
        LayoutManager.instance.currentMenuLayout.menuItems = menus;
        foreach (UIMenuItem menu in menus)
        {
            menu.Menu.transform.parent = gui.transform;
        }
    }

    /// <summary>
    /// Presses the button the popup's dialog shows (the one of a one-button dialog, else the last).
    /// </summary>
    protected static void AnswerPopup()
    {
        UIDialog dialog = UIPopup.instance.Dialog;
        Assert.True(dfInputManager.ClickControl(new[] { dialog.buttonRight, dialog.buttonCenter, dialog.buttonLeft }.First(b => b.IsVisible)));
    }
}

[Collection("Backend")]
public class PlayerNameTests : AccountScene
{
    private readonly UILogin login;

    public PlayerNameTests() : base(GameStateType.Login)
    {
        login = Control<UILogin>(null, "Login", menu =>
        {
            menu.GameStateType = GameStateType.Login;
            menu.panelMobile = GuiScene.Child<dfPanel>(menu, "PanelMobile");
            menu.textFieldUsernameMobile = GuiScene.Child<dfTextbox>(menu.panelMobile, "Username");
            menu.buttonOK = GuiScene.Child<dfButton>(menu.panelMobile, "OK");
        });
        Gui(new UIMenuItem { Type = UIMenuType.Login, Menu = login });
        PlayerAccount.PlayerUUID = "device-new";
        PlayerLoop.RunFrame();

        // The start: not logged in, so the Login state hands on to ConnectingDB, which creates the
        // device's account; it has no name, so the Login state asks for one.
        GameStateManager.GoToState(GameStateType.Login, true);
        GuiScene.RunUntil(() => GameStateManager.Current.Type == GameStateType.Login && PlayerAccount.IsLoggedIn && login.panelMobile.IsVisible);
    }

    private void ChooseName(string name)
    {
        login.textFieldUsernameMobile.Text = name;
        login.OnOK(login.buttonOK, null);
    }

    // Choosing a name: OK sends the name, which the backend takes, and the new player goes
    // on with the profile loaded to the tutorial.
    [Fact]
    public void NewPlayerChoosesANameAndGoesOnToTheTutorial()
    {
        ChooseName("Newcomer");
        GuiScene.RunUntil(() => GameStateManager.Current.Type == GameStateType.Tutorial);

        int userId = ServiceManager.User.UserId;
        JsonObject user = Stored(store => store.User(userId));
        Assert.Equal("Newcomer", BackendStore.Text(user, "Username"));
        Assert.Equal("device-new", user["DevicesList"].AsArray().Single().ToString());
        Assert.Equal("Newcomer", PlayerAccount.PlayerName);
        Assert.Equal(userId, ServiceManager.OutGameUserProfile.UserId);
        Assert.True(ServiceManager.OutGameUserProfile.Inventory.IsInited);
        Assert.NotNull(ServiceManager.CurrentRotation);
    }

    // A name another player has (in any case) and a name the backend refuses each bring a popup
    // whose OK goes back to the Login state for another name; the account keeps no name.
    [Fact]
    public void TakenOrRefusedNameSendsThePlayerBackForAnother()
    {
        foreach (var attempt in new[] { Tuple.Create("bob", UIPopup.PopupType.PLAYER_NAME_EXISTS), Tuple.Create("Al", UIPopup.PopupType.USERNAME_TOO_SHORT) })
        {
            ChooseName(attempt.Item1);
            GuiScene.RunUntil(() => UIPopup.instance.IsVisible && UIPopup.instance.CurrentPopupType == attempt.Item2);
            Assert.Null(PlayerAccount.PlayerName);
            AnswerPopup();
            GuiScene.RunUntil(() => GameStateManager.Current.Type == GameStateType.Login && login.panelMobile.IsVisible);
        }
        Assert.Null(BackendStore.Text(Stored(store => store.User(ServiceManager.User.UserId)), "Username"));
    }
}

[Collection("Backend")]
public class OfflineProfileTests : AccountScene
{
    public OfflineProfileTests() : base(GameStateType.LoadingMenu)
    {
        Gui();
        Control<_GUI._Daikon.Screen.UILoadingScreen>(null, "LoadingScreen", screen => screen.preloader = GuiScene.Child<dfSprite>(screen, "Preloader"));
        // The state is current: the menu layout it made has just been created.
        GameStateManager.Current.State.gameObject.SetActive(true);
    }

    // Playing offline: a session online left the profile, inventory and rotation in the
    // local files; the next start finds no servers, offers offline mode, and its OK takes the
    // player's data from those files.
    [Fact]
    public void OfflineStartTakesTheProfileTheLastSessionSaved()
    {
        LogIn("device-alice");
        ServiceManager.instance.SaveOutGameDataToLocalFile();
        // The init data as the last session's download left it: packed as the content server sends it.
        var packed = new MemoryStream();
        using (var gzip = new GZipStream(packed, CompressionMode.Compress))
        {
            byte[] json = File.ReadAllBytes(InitDataManager.InitDataJsonFileName);
            gzip.Write(json, 0, json.Length);
        }
        GalmetecPrefs.SetString("init_data", Convert.ToBase64String(packed.ToArray()), ContainerType.FileEncrypted);
        GalmetecPrefs.Save();
        List<string> rotation = ServiceManager.CurrentRotation.Characters;

        backend.Dispose();
        PlayerAccount.Logout();
        ServiceManager.User = null;
        ServiceManager.OutGameUserProfile = null;
        ServiceManager.CurrentRotation = null;
        NetworkManager.isOfflineMode = true;
        ((LoadingMenuState)GameStateManager.Current.State).OnMenuLayoutCreated();
        Assert.Equal(UIPopup.PopupType.OFFLINE_MODE, UIPopup.instance.CurrentPopupType);
        AnswerPopup();

        Assert.True(PlayerAccount.IsInOfflineMode);
        Assert.Equal("Alice", ServiceManager.OutGameUserProfile.Username);
        Assert.Equal(210, ServiceManager.OutGameUserProfile.Reagents.First().Quantity);
        Assert.Equal("Knight", ServiceManager.OutGameUserProfile.Characters.Single().DefId);
        Assert.Equal(new[] { "item-2", "item-3" }, ServiceManager.OutGameUserProfile.Inventory.Pages[0].Items.Select(i => i.Id).ToArray());
        Assert.Equal(rotation, ServiceManager.CurrentRotation.Characters);
    }

    // Without a session's files there is nothing to play offline with: the popup says so and no
    // profile is made up.
    [Fact]
    public void OfflineStartWithoutSavedDataLoadsNothing()
    {
        PlayerLoop.RunFrame();
        NetworkManager.isOfflineMode = true;
        ((LoadingMenuState)GameStateManager.Current.State).OnMenuLayoutCreated();

        Assert.Equal(UIPopup.PopupType.NO_PREFS_FOR_ONLINE_PLAY, UIPopup.instance.CurrentPopupType);
        Assert.False(PlayerAccount.IsInOfflineMode);
        Assert.Null(ServiceManager.OutGameUserProfile);
    }
}

[Collection("Backend")]
public class DailyRewardTests : AccountScene
{
    // The daily reward: the second day in a row the backend grants that day's reward, and
    // the main menu shows the reward row with the second day marked and the reagents before the
    // reward; it shows once, not again after the main menu's next profile refresh.
    [Fact]
    public void SecondDayInARowShowsItsRewardOnce()
    {
        lock (backend.Store)
        {
            backend.Store.Profile(1)["LastLoginDay"] = BackendStore.Date(DateTime.UtcNow.Date.AddDays(-1));
        }
        LogIn("device-alice");
        Gui();
        new GameObject("DailyRewardParent").AddComponent<Assets._GUI._Daikon.Menu.DailyReward.DailyRewardParent>();
        Control<UIHeader>(null, "Header", header => Scenes.Fill(header));
        GameObject item = PlayerLoop.CreatePrefab("DailyRewardItem");
        item.AddComponent<dfPanel>();
        var row = item.AddComponent<Assets._GUI._Daikon.Menu.DailyReward.DailyRewardItem>();
        row.ReagentsValue = GuiScene.Child<dfLabel>(row, "Reagents");
        row.GameBonus = GuiScene.Child<dfLabel>(row, "Bonus");
        row.GameBonusPanel = GuiScene.Child<dfPanel>(row, "BonusPanel");
        row.DayLabel = GuiScene.Child<dfLabel>(row, "Day");
        row.Highlight = GuiScene.Child<dfSprite>(row, "Highlight").gameObject;
        row.RewardAssets = new List<Assets._GUI._Daikon.Menu.DailyReward.RewardItem>();
        var menu = Control<Assets._GUI._Daikon.Menu.DailyReward.DailyRewardMenu>(null, "DailyReward", daily =>
        {
            daily.DailyRewardItem = item;
            daily.ScrollPanel = GuiScene.Child<dfScrollPanel>(daily, "Days");
            daily.ProgressBar = GuiScene.Child<dfPanel>(daily, "Progress").gameObject.AddComponent<Assets._GUI._Daikon.Menu.DailyReward.ProgressBarPanel>();
            daily.ReagentsLabel = GuiScene.Child<dfLabel>(daily, "Reagents");
            daily.ClaimButton = GuiScene.Child<dfButton>(daily, "Claim");
            daily.Tween = daily.gameObject.AddComponent<dfTweenFloat>();
        });
        PlayerLoop.RunFrame();

        GameStateManager.GoToState(GameStateType.MainMenu, true);

        Assert.Equal(215, StoredReagent(1, "Aether"));
        Assert.True(menu.IsVisible);
        var days = menu.ScrollPanel.GetComponentsInChildren<Assets._GUI._Daikon.Menu.DailyReward.DailyRewardItem>();
        Assert.Equal(7, days.Length);
        Assert.Equal(new[] { false, true, false, false, false, false, false }, days.Select(d => d.Highlight.activeSelf).ToArray());
        Assert.Equal("15", days[1].ReagentsValue.Text);
        Assert.Equal("200", menu.ReagentsLabel.Text);

        menu.Hide();
        bool refreshed = false;
        ServiceManager.instance.onUserProfileRecieve += profile => refreshed = true;
        ServiceManager.OutGameUserProfile.RefreshProfile(false);
        GuiScene.RunUntil(() => refreshed);
        menu.Check();
        Assert.False(menu.IsVisible);
    }
}

[Collection("Backend")]
public class StorePurchaseTests : AccountScene
{
    private object result = "none";
    private string message;

    private void Bought(object obj, string text)
    {
        result = obj;
        message = text;
    }

    // Buying with real money: the backend allows the purchase, the store refuses it (this
    // machine pays nothing), the shop is told, and the backend gives nothing. A receipt the store
    // reports for the product (only this test's call makes one) is sent to the backend, which
    // cannot verify the payment: still nothing is given.
    [Fact]
    public void PurchaseForRealMoneyFailsAndGivesNothing()
    {
        LogIn("device-bob");

        InAppPurchaseManager.instance.Buy(Bought, "hero_archer_android", "Archer", ProductType.Hero);
        GuiScene.RunUntil(() => !"none".Equals(result));
        Assert.Null(result);
        Assert.Equal("Item unavailable: hero_archer_android", message);

        result = "none";
        Prime31.IAP.androidPurchasedItems.Add(new Prime31.GooglePurchase { productId = "hero_archer_android", orderId = "order-1", purchaseState = Prime31.GooglePurchase.GooglePurchaseState.Purchased, purchaseToken = "token", signature = "signature" });
        InAppPurchaseManager.instance.Buy(Bought, "hero_archer_android", "Archer", ProductType.Hero);
        GuiScene.RunUntil(() => !"none".Equals(result));
        Assert.Null(result);
        Assert.Equal(LanguageManager.GetLocalizedString(LocalizationKey.PAYMENT_VERIFICATION_FAILED), message);

        Assert.Empty(Stored(store => store.Profile(2))["Characters"].AsArray());
        Assert.Equal(30, StoredReagent(2, "Aether"));
    }
}

[Collection("Backend")]
public class ShopTests : AccountScene
{
    // Redeeming a code: the code typed on the redeem page goes to the backend, which gives
    // its reagents, hero and item; the page then refreshes reagents, heroes and items and says so.
    // The same code a second time is refused as used.
    [Fact]
    public void RedeemedCodeGivesItsRewardsOnce()
    {
        LogIn("device-bob");
        Gui();
        var page = Control<Assets._GUI._Daikon.Menu.Shop.Page.PageReedemCode>(null, "RedeemCode", redeem =>
        {
            redeem.Reedem = GuiScene.Child<dfButton>(redeem, "Redeem");
            redeem.Textbox = GuiScene.Child<dfTextbox>(redeem, "Code");
        });
        PlayerLoop.RunFrame();

        page.Textbox.Text = "welcomegift20150";
        page.OnTextChanged(page.Textbox, page.Textbox.Text);
        Assert.Equal("WELC-OMEG-IFT2-0150", page.Textbox.Text);
        Assert.True(page.Reedem.IsEnabled);
        page.FirstButton_Click(page.Reedem, null);
        GuiScene.RunUntil(() => UIDialog.instance.textMessage.Text == LanguageManager.GetLocalizedString(LocalizationKey.REEDEM_CODE_SUCCESS));

        Assert.Equal(80, ServiceManager.OutGameUserProfile.Reagents.First().Quantity);
        Assert.True(ServiceManager.OutGameUserProfile.OwnsHero("Archer"));
        Assert.Contains(ServiceManager.OutGameUserProfile.Inventory.Items, i => i.DefId == "ring_ruby");

        page.FirstButton_Click(page.Reedem, null);
        GuiScene.RunUntil(() => UIDialog.instance.textMessage.Text.EndsWith(LanguageManager.GetLocalizedString(LocalizationKey.REEDEM_CODE_USED)));
        Assert.Equal(80, StoredReagent(2, "Aether"));
    }

    // Buying for reagents: the shop's purchase takes the price from each reagent and gives
    // the hero, which the next hero refresh shows; a price the player cannot pay gives nothing, and
    // a store product, which has no reagent price, is not sold for reagents.
    [Fact]
    public void HeroBoughtForReagentsIsPaidAndOwned()
    {
        LogIn("device-alice");
        object bought = null;
        ServiceManager.instance.GetForReagents("Archer", ProductType.Hero, (obj, task) => bought = obj);
        GuiScene.RunUntil(() => bought != null);
        Assert.True((bool)bought);
        ServiceManager.OutGameUserProfile.RefreshHeroes();
        GuiScene.RunUntil(() => ServiceManager.OutGameUserProfile.OwnsHero("Archer"));
        Assert.Equal(110, StoredReagent(1, "Vitriol"));

        bought = null;
        lock (backend.Store)
        {
            backend.Store.AddEachReagent(1, -100);
        }
        ServiceManager.instance.GetForReagents("Mage", ProductType.Hero, (obj, task) => bought = obj);
        GuiScene.RunUntil(() => bought != null);
        Assert.False((bool)bought);
        Assert.Equal(10, StoredReagent(1, "Vitriol"));
        Assert.Equal(2, Stored(store => store.Profile(1))["Characters"].AsArray().Count);

        bought = null;
        ServiceManager.instance.GetForReagents("reagents_pack", ProductType.Reagents, (obj, task) => bought = obj);
        GuiScene.RunUntil(() => bought != null);
        Assert.False((bool)bought);
        Assert.Equal(10, StoredReagent(1, "Vitriol"));
    }

    // Buying an inventory page: the shop's page asks the backend for the next page's
    // product, pays its reagent price and, once the profile holds the new page, says so. The last
    // page the backend gives is the last the page offers.
    [Fact]
    public void InventoryPageBoughtForReagentsIsAdded()
    {
        lock (backend.Store)
        {
            backend.Store.Inventory(1)["PagesCount"] = 19;
        }
        LogIn("device-alice");
        Gui();
        Control<UIHeader>(null, "Header", header => Scenes.Fill(header));
        var page = Control<Assets._GUI._Daikon.Menu.Shop.Page.PageBuyInventory>(null, "InventoryPage", buy =>
        {
            // Each price button shows its price on a label.
            buy.PayCash = GuiScene.Child<dfButton>(buy, "PayCash");
            buy.PayGame = GuiScene.Child<dfButton>(buy, "PayGame");
            GuiScene.Child<dfLabel>(buy.PayCash);
            GuiScene.Child<dfLabel>(buy.PayGame);
            Scenes.Fill(buy);
        });
        PlayerLoop.RunFrame();
        GuiScene.RunUntil(() => InAppPurchaseManager.instance.IsReagentPricesDownloaded && InAppPurchaseManager.instance.nextPageProductId != string.Empty);

        page.Init();
        page.BuyForInGameCash();
        // The purchase dialog's yes.
        UIDialog.instance.buttonRight.DoClick();
        GuiScene.RunUntil(() => UIDialog.instance.textMessage.Text == LanguageManager.GetLocalizedString(LocalizationKey.SHOP_TRANSACTION_SUCCESS));

        Assert.Equal(20, ServiceManager.OutGameUserProfile.Inventory.PagesCount);
        Assert.Equal(20, BackendStore.Number(Stored(store => store.Inventory(1)), "PagesCount"));
        Assert.Equal(130, StoredReagent(1, "Aether"));
        Assert.True(page.MaxLimit.IsVisible);
        Assert.False(page.PayGame.IsVisible);
    }

    // Restoring purchases: with no purchase in the store nothing is sent and the restore
    // ends at once; a purchase the store reports (only this test's call makes one) is sent, the
    // backend cannot verify it, and the restore ends as failed with nothing given.
    [Fact]
    public void RestoreSendsStorePurchasesAndGivesNothingUnpaid()
    {
        LogIn("device-bob");
        object restored = "none";
        string message = null;
        Action<object, string> done = (obj, text) => { restored = obj; message = text; };

        InAppPurchaseManager.instance.Restore(done, null);
        Assert.True((bool)restored);
        Assert.Equal(LanguageManager.GetLocalizedString(LocalizationKey.NO_TRANSACTIONS_TO_RESTORE), message);

        restored = "none";
        Prime31.IAP.androidPurchasedItems.Add(new Prime31.GooglePurchase { productId = "skin_knight_red_android", orderId = "order-2", purchaseState = Prime31.GooglePurchase.GooglePurchaseState.Purchased, purchaseToken = "token", signature = "signature" });
        InAppPurchaseManager.instance.Restore(done, null);
        Assert.True(InAppPurchaseManager.instance.IsRestoringItems);
        GuiScene.RunUntil(() => !"none".Equals(restored));
        Assert.Equal(LanguageManager.GetLocalizedString(LocalizationKey.TRANSACTION_RECOVERY_FAILED), message);
        Assert.False(InAppPurchaseManager.instance.IsRestoringItems);
        Assert.Empty(Stored(store => store.Inventory(2))["Items"].AsArray());
    }
}

[Collection("Backend")]
public class HeroRotationTests : AccountScene
{
    // The free hero rotation: the login fetches this week's rotation, a few of the
    // backend's heroes; the heroes in it are free to pick, the others are not.
    [Fact]
    public void RotationOfTheWeekMarksItsHeroesFree()
    {
        LogIn("device-alice");

        List<string> free = ServiceManager.CurrentRotation.Characters;
        Assert.Equal(4, free.Count);
        string[] all = { "Knight", "Archer", "Mage", "Rogue", "Warrior", "Sorceress" };
        Assert.All(free, hero => Assert.True(ServiceManager.IsHeroInRotation(new Assets._OutGame.Hero { HeroDefId = hero })));
        Assert.Equal(2, all.Count(hero => !ServiceManager.IsHeroInRotation(hero)));

        ServiceManager.CurrentRotation = null;
        ServiceManager.instance.GetCharacterRotation();
        GuiScene.RunUntil(() => ServiceManager.CurrentRotation != null);
        Assert.Equal(free, ServiceManager.CurrentRotation.Characters);
    }
}

[Collection("Backend")]
public class HeroMenuTests : AccountScene
{
    private ContentServer content;

    public override void Dispose()
    {
        base.Dispose();
        if (content != null)
        {
            content.Dispose();
        }
        // No language for the next tests.
        new GameObject("GUI").AddComponent<dfLanguageManager>().LoadLanguage(dfLanguageCode.None, string.Empty);
        PlayerLoop.Reset();
    }

    // The hero list, the profile menu as the menu layout holds it, with the rest of its layout.
    private UIProfileMenu HeroList(Action<UIProfileMenu> layout)
    {
        GameObject item = PlayerLoop.CreatePrefab("Character");
        item.AddComponent<dfPanel>();
        Scenes.Fill(item.AddComponent<ProfileCharacterListItem>());
        return Control<UIProfileMenu>(null, "Profile", menu =>
        {
            menu.profileCharacterListItem = item;
            menu.placeholderChars = new List<string>();
            Scenes.Fill(menu);
            layout(menu);
        });
    }

    // The hero list: the profile menu lists each hero of the data.
    [Fact]
    public void HeroListShowsTheHeroesOfTheData()
    {
        LogIn("device-alice");
        var profile = HeroList(menu => { });

        profile.GetAllHeroes();

        Assert.Equal(InitDataManager.instance.Heroes.Select(hero => hero.entityName), profile.ProfileCharacterListItems.Select(hero => hero.name));
    }

    /// <summary>
    /// The player shows the heroes of a role in the hero list (the profile menu) and taps one, which
    /// opens the character menu on him. The hero list, the character menu with its pages and the
    /// hero's preview are as the menu layout holds them; the shipped language is loaded from the
    /// content server as the updater loads it at the start, the init data's texts taken from it.
    /// </summary>
    private UICharacterMenu Tap(Func<FilterPanel, dfCheckbox> role, string hero)
    {
        content = new ContentServer(Path.Combine(AppContext.BaseDirectory, "content"), 0);
        content.Start();
        PlayerLoop.hosts["devserver.example"] = content.Url;
        LanguageManager.instance.LoadLanguages = true;
        LanguageManager.instance.LoadLangauge(false, dfLanguageCode.EN);
        GuiScene.RunUntil(() => DontDestroyGUI.instance.GetComponent<dfLanguageManager>().CurrentLanguage == dfLanguageCode.EN);
        InitDataManager.instance.LoadLocalizationData();
        // No tutorials: their popups are the layouts' art.
        UnityEngine.Object.DestroyImmediate(TutorialManager.instance);

        var preview = new GameObject("Preview");
        preview.SetActive(false);
        OutGameCharacterPreview stage = Scenes.Fill(preview.AddComponent<OutGameCharacterPreview>());
        stage.CurrentCharacterGameObjects = new List<GameObject>();
        stage.neutralHeroView = stage.magicHeroView = stage.rangeHeroView = stage.meleeHeroView = new UICharacterViewSettings();
        stage.DustStorm.gameObject.AddComponent<ParticleSystemRenderer>();
        preview.SetActive(true);
        new GameObject("Drag").AddComponent<dfPanel>().gameObject.AddComponent<InventoryCommonDrag>();
        GameObject icon = PlayerLoop.CreatePrefab("Item");
        icon.AddComponent<dfTextureSprite>();
        icon.AddComponent<dfPropertyBinding>();
        Scenes.Fill(icon.AddComponent<Assets._OutGame.InventoryDragableItem>()).TintMaterial = new Material((Shader)null);
        Func<Component, int, List<dfLabel>> labels = (parent, count) => Enumerable.Range(0, count).Select(i => GuiScene.Child<dfLabel>(parent)).ToList();
        var character = Control<UICharacterMenu>(DontDestroyGUI.instance, "Character", menu =>
        {
            Scenes.Fill(menu);
            menu.characterStats = new List<CharacterStatsItem>();
            menu.magicHeroView = new UICharacterViewSettings { gradientColor = Color.blue };
            menu.rangeHeroView = new UICharacterViewSettings { gradientColor = Color.green };
            menu.meleeHeroView = new UICharacterViewSettings { gradientColor = Color.red };
            menu.skillsPanel = Control<Assets._OutGame.SkillsMenu>(menu, "Skills", skills =>
            {
                Scenes.Fill(skills);
                skills.skillsSplices = Enumerable.Range(0, 4).Select(i => Scenes.Fill(GuiScene.Child<dfButton>(skills).gameObject.AddComponent<Assets._OutGame.SkillSplice>())).ToList();
                skills.skillsCustomizationDescriptions = labels(skills, 3);
                skills.skillCustomization1ContainerValues = labels(skills, 5);
                skills.skillCustomization2ContainerValues = labels(skills, 5);
                skills.skillCustomization3ContainerValues = labels(skills, 5);
                skills.skillSliders = Enumerable.Range(0, 3).Select(i => GuiScene.Child<dfSlider>(skills)).ToList();
                skills.skillBarCovers = skills.padlocks = skills.wolfHeadsSliders = skills.skillHighlights = new List<dfControl>();
            });
            menu.equipmentPanel = Control<Assets._OutGame.EquipmentMenu>(menu, "Equipment", equipment =>
            {
                equipment.InventoryItemPrefab = icon;
                equipment.Slots = new List<Assets._OutGame.EquipmentSlot>();
                equipment.CharacterMenu = menu;
                equipment.CraftingMenu = Control<Assets._OutGame.CraftingMenu>(equipment, "Crafting", crafting => { });
                equipment.InventoryItemTooltip = Control<InventoryItemTooltip>(equipment, "Tooltip", tooltip => tooltip.enabled = false);
                Scenes.Fill(equipment);
            });
            menu.mutuationPanel = Control<UICharacterMenuPage>(menu, "Mutation", page => { });
            menu.proficienciesPanel = Control<Assets._OutGame.ProficienciesMenu>(menu, "Proficiencies", proficiencies =>
            {
                proficiencies.proficiencyItem = Scenes.Fill(GuiScene.Child<ProficiencyItem>(proficiencies, "Items"));
                proficiencies.proficiencySkillItem = Scenes.Fill(GuiScene.Child<ProficiencyItem>(proficiencies, "Skills"));
                proficiencies.tooltipItem = Control<ProficiencyTooltip>(proficiencies, "ItemTip", tip => { });
                proficiencies.tooltipSkill = Control<ProficiencyTooltip>(proficiencies, "SkillTip", tip => { });
                Scenes.Fill(proficiencies);
            });
            menu.filterPanel = Control<CharacterFilterPanel>(menu, "Pages", pages =>
            {
                Scenes.Fill(pages);
                pages.equipmentMenu = menu.equipmentPanel;
            });
        });

        var profile = HeroList(menu =>
        {
            menu.onCharacterClickMenu = character;
            menu.filterPanel = Control<FilterPanel>(menu, "Roles", roles => Scenes.Fill(roles));
            // The page turner's own start (its page art) left out.
            menu.PagesChanger = Scenes.Fill(GuiScene.Child<PageChanger>(menu));
            menu.PagesChanger.enabled = false;
            menu.PagesChanger.ProfileMenu = menu;
        });
        PlayerLoop.RunFrame();
        profile.Show();
        Assert.True(dfInputManager.ClickControl(role(profile.filterPanel)));
        Assert.True(dfInputManager.ClickControl(profile.ProfileCharacterListItems.Single(item => item.name == hero).characterButton));
        return character;
    }

    // A tab of the character menu's pages, a radio group: the tab pressed is checked, the others not.
    private static void Tab(UICharacterMenu menu, Func<CharacterFilterPanel, dfCheckbox> tab)
    {
        foreach (dfCheckbox each in new[] { menu.filterPanel.leftFilter, menu.filterPanel.middleFilter, menu.filterPanel.rightFilter })
        {
            each.IsChecked = each == tab(menu.filterPanel);
        }
    }

    // The character menu: the player shows the melee heroes of the hero list and
    // taps her Knight; the character menu opens on him with the proficiency page, then shows the
    // skills page with the first skill's customizations, the equipment page with the inventory's
    // first page and the proficiency page with the hero's points and the tiers they reach.
    [Fact]
    public void HeroListOpensTheCharacterMenuAndItsPages()
    {
        LogIn("device-alice");
        UICharacterMenu character = Tap(roles => roles.rightFilter, "Knight");
        Assert.True(character.IsVisible);
        Assert.True(character.proficienciesPanel.IsVisible);

        Tab(character, tabs => tabs.leftFilter);
        var skills = character.skillsPanel;
        Assert.True(skills.IsVisible);
        Assert.Equal(new[] { "DAMAGE", "COOLDOWN", "RANGE" }, skills.skillsCustomizationDescriptions.Select(label => label.Text));
        Assert.Equal("-10%", skills.skillCustomization1ContainerValues[0].Text);

        Tab(character, tabs => tabs.rightFilter);
        var equipment = character.equipmentPanel;
        Assert.True(equipment.IsVisible);
        Assert.Equal(new[] { "item-2", "item-3" }, equipment.InventoryDragableItems.Select(i => i.item.Id));

        Tab(character, tabs => tabs.middleFilter);
        var proficiencies = (Assets._OutGame.ProficienciesMenu)character.proficienciesPanel;
        Assert.True(proficiencies.IsVisible);
        Assert.Equal(2, proficiencies.proficiencyItem.itemLevel);
        Assert.Equal(1, proficiencies.proficiencySkillItem.itemLevel);
        Assert.Equal("0", proficiencies.proficiencyPointsLabel.Text);
    }

    // A caster is a magic hero: the player buys the Mage for reagents, shows the casters of the
    // hero list and taps him; the character menu opens in the magic heroes' colours.
    [Fact]
    public void CasterOpensAsAMagicHero()
    {
        LogIn("device-alice");
        object bought = null;
        ServiceManager.instance.GetForReagents("Mage", ProductType.Hero, (obj, task) => bought = obj);
        GuiScene.RunUntil(() => bought != null);
        ServiceManager.OutGameUserProfile.RefreshHeroes();
        GuiScene.RunUntil(() => ServiceManager.OutGameUserProfile.OwnsHero("Mage"));

        UICharacterMenu character = Tap(roles => roles.leftFilter, "Mage");
        Assert.Equal((Color32)character.magicHeroView.gradientColor, character.GradientTexture.Color);
    }

    // A random item bought in the shop is a belt the shop's inventory refresh brings, and
    // it shows on the equipment page of the character menu.
    [Fact]
    public void RandomItemBoughtInTheShopShowsOnTheEquipmentPage()
    {
        LogIn("device-alice");
        object bought = null;
        ServiceManager.instance.GetForReagents("boots_swift", ProductType.RandomItem, (obj, task) => bought = obj);
        GuiScene.RunUntil(() => bought != null);
        ServiceManager.OutGameUserProfile.Inventory.RefreshInventory(false, true);
        GuiScene.RunUntil(() => ServiceManager.OutGameUserProfile.Inventory.Items.Count == 3);

        UICharacterMenu character = Tap(roles => roles.rightFilter, "Knight");
        Tab(character, tabs => tabs.rightFilter);
        Assets._OutGame.InventoryDragableItem random = character.equipmentPanel.InventoryDragableItems.Single(i => i.item.DefId == "amulet_random");
        Assert.Equal(EquipmentItemType.Belt, random.item.ItemType);
    }
}

[Collection("Backend")]
public class EquipmentTests : AccountScene
{
    // Equipment: the hero takes the armour from the inventory into its slot; a move
    // saved while that bind waits is sent once the bind is answered; taking the armour off puts it
    // back on its page spot; a salvaged item goes and pays what the client's salvage table says.
    [Fact]
    public void BindMoveUnbindAndSalvageReachTheBackend()
    {
        LogIn("device-alice");
        Inventory inventory = ServiceManager.OutGameUserProfile.Inventory;
        var knight = new Assets._OutGame.Hero { HeroDefId = "Knight" };
        Item armor = inventory.Items.Single(i => i.Id == "item-2");
        Item ring = inventory.Items.Single(i => i.Id == "item-3");
        Assert.Equal(EquipmentItemType.Armor, armor.ItemType);

        Assert.True(knight.AddEquipmentItem(armor));
        Assert.True(inventory.IsEquipmentBlocked);
        ring.PageNo = 1;
        ring.Position = new Vector2(4, 2);
        inventory.SaveItemsPosition(false);
        Assert.True(inventory.SaveItemsPositionQueued);
        GuiScene.RunUntil(() => !inventory.IsEquipmentBlocked);
        Assert.Contains(knight.EquippedItems, i => i.Id == "item-2");
        Assert.DoesNotContain(inventory.Items, i => i.Id == "item-2");
        Assert.Equal("item-2", BackendStore.Text(Stored(store => store.Character(1, "Knight"))["ItemSlots"].AsArray().OfType<JsonObject>().Single(s => BackendStore.Text(s, "Type") == "Armor")["BindedItem"], "Id"));
        GuiScene.RunUntil(() => BackendStore.Number(Stored(store => store.Inventory(1))["Items"].AsArray().OfType<JsonObject>().Single(i => BackendStore.Text(i, "Id") == "item-3"), "PageNo") == 1);

        knight.RemoveEquipmentItem(armor);
        GuiScene.RunUntil(() => !inventory.IsEquipmentBlocked);
        Assert.Contains(armor, inventory.Pages[0].Items);
        Assert.Equal(Vector2.zero, armor.Position);
        Assert.Contains(Stored(store => store.Inventory(1))["Items"].AsArray(), i => BackendStore.Text(i, "Id") == "item-2");

        List<Reagent> paid = null;
        ServiceManager.instance.SalvageItem((obj, task) => paid = (List<Reagent>)obj, "item-3");
        GuiScene.RunUntil(() => paid != null);
        Assert.All(paid, r => Assert.Equal(Item.SalvagePrive(ring.Tier, ring.ItemType), r.Quantity));
        Assert.Equal(210 + Item.SalvagePrive(ring.Tier, ring.ItemType), StoredReagent(1, "Rebis"));
        Assert.DoesNotContain(Stored(store => store.Inventory(1))["Items"].AsArray(), i => BackendStore.Text(i, "Id") == "item-3");
    }
}

[Collection("Backend")]
public class ProficiencyTests : AccountScene
{
    // Proficiency points and skill upgrades: a point goes to the hero here and on the
    // backend, up to 10 a proficiency; the skill upgrades are saved; a reset gives back the points
    // and the upgrades on both sides.
    [Fact]
    public void PointsAndUpgradesAreSavedAndReset()
    {
        LogIn("device-alice");
        var knight = new Assets._OutGame.Hero { HeroDefId = "Knight" };
        Func<string, int> storedPoints = type => BackendStore.Number(Stored(store => store.Character(1, "Knight"))["Proficiencies"].AsArray().OfType<JsonObject>().Single(p => BackendStore.Text(p, "Type") == type), "Points");

        for (int i = 0; i < 9; i++)
        {
            knight.InsertProficiencyPoint("Item");
        }
        Assert.Equal(10, knight.HeroDataBaseValues.Proficiencies.Single(p => p.Type == "Item").Points);
        knight.InsertProficiencyPoint("Skill");
        GuiScene.RunUntil(() => storedPoints("Skill") == 2 && storedPoints("Item") == 10);

        knight.SkillUpgrades[0].Values[1] = 3;
        object saved = null;
        knight.SaveSkillUpgrades((obj, task) => saved = obj);
        GuiScene.RunUntil(() => saved != null);
        Assert.Equal(3, Stored(store => store.Character(1, "Knight"))["SkillUpgrades"][0]["Values"][1].GetValue<int>());

        knight.ResetProficiencies();
        Assert.All(knight.HeroDataBaseValues.Proficiencies, p => Assert.Equal(0, p.Points));
        GuiScene.RunUntil(() => storedPoints("Item") == 0);
        Assert.Equal(0, storedPoints("Skill"));
        Assert.Equal(2, Stored(store => store.Character(1, "Knight"))["SkillUpgrades"][0]["Values"][1].GetValue<int>());
    }
}

[Collection("Backend")]
public class ProfileStatsTests : AccountScene
{
    // Profile statistics and match history: after a match the host recorded, the profile
    // refresh of the main menu brings the new totals but keeps the inventory the client holds,
    // and the account menu's history download lists the match; a friend's profile is read too.
    [Fact]
    public void RefreshedProfileAndHistoryShowTheLastMatch()
    {
        LogIn("device-alice");
        Inventory inventory = ServiceManager.OutGameUserProfile.Inventory;
        long matchId = FinishedMatch(1, false, 3);

        int profiles = 0;
        ServiceManager.instance.onUserProfileRecieve += profile => profiles++;
        ServiceManager.OutGameUserProfile.RefreshProfile(false);
        GuiScene.RunUntil(() => profiles == 1);
        Assert.Equal(13, ServiceManager.OutGameUserProfile.MatchCount);
        Assert.Equal(43, ServiceManager.OutGameUserProfile.OverallMatchStatistics.TotalKills);
        Assert.Equal(7, ServiceManager.OutGameUserProfile.OverallMatchStatistics.TotalWins);
        Assert.Same(inventory, ServiceManager.OutGameUserProfile.Inventory);

        List<Match> history = null;
        object context = null;
        ServiceManager.instance.Optimal(() => ServiceManager.instance.UserMatchService.ReturnLastUserMatches(1, 0), (obj, task) => { history = (List<Match>)obj; context = task.Context; }, 1);
        GuiScene.RunUntil(() => history != null);
        Assert.Equal(1, context);
        Assert.Equal(matchId, history.Single().MatchId);
        Assert.Equal(3, history.Single().UserStats.Single().Kills);
        Assert.False(history.Single().UserStats.Single().IsWin);

        UserProfile friend = null;
        ServiceManager.instance.Optimal(() => ServiceManager.instance.UserProfileService.GetFriendUserProfileByUserId(2), (obj, task) => friend = (UserProfile)obj);
        GuiScene.RunUntil(() => friend != null);
        Assert.Equal("Bob", friend.Username);
    }

    // The account menu's summary of a friend who has played no hero, then of the player, who has
    // played her Knight: the player's summary has the friend's rows, then a separator and the
    // Knight's matches, wins, losses, kills and deaths before the blank last row; shown again for
    // the same player, the summary lets the tabs switch.
    [Fact]
    public void SummaryListsTheHeroesOfEachProfileShown()
    {
        LogIn("device-alice");
        UserProfile friend = null;
        ServiceManager.instance.Optimal(() => ServiceManager.instance.UserProfileService.GetFriendUserProfileByUserId(2), (obj, task) => friend = (UserProfile)obj);
        GuiScene.RunUntil(() => friend != null);
        GameObject row = PlayerLoop.CreatePrefab("Stat");
        row.AddComponent<dfPanel>();
        Scenes.Fill(row.AddComponent<Assets._GUI._Daikon.Menu.Account.UIAccountStatsItem>());
        GameObject separator = PlayerLoop.CreatePrefab("Separator");
        separator.AddComponent<dfPanel>();
        var menu = Control<Assets._GUI._Daikon.Menu.Account.UIAccountMenu>(null, "Account", account =>
        {
            account.statItemPrefab = row;
            account.statItemSeparatorPrefab = separator;
            Scenes.Fill(account);
        });
        // The menu's own start (it hides itself and the hero preview) long over.
        menu.enabled = false;
        Func<UserProfile, List<string>> summary = profile =>
        {
            // The profile the menu downloaded, its summary tab pressed.
            typeof(Assets._GUI._Daikon.Menu.Account.UIAccountMenu).GetField("cachedUserProfile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, profile);
            menu.SummaryPanel.Hide();
            menu.OnSelectSummaryChanged(null, true);
            PlayerLoop.RunFrame();
            return menu.SummaryPanel.Controls.Select(control => control.GetComponent<Assets._GUI._Daikon.Menu.Account.UIAccountStatsItem>()).Select(item => item == null ? "-" : item.valueLabel.Text).ToList();
        };

        List<string> friends = summary(friend);
        List<string> own = summary(ServiceManager.OutGameUserProfile);
        HeroUserData knight = ServiceManager.OutGameUserProfile.Characters.Single();
        Assert.Equal(friends.Count + 6, own.Count);
        Assert.Equal(new[] { "-", knight.PicksCount.ToString(), knight.TotalWins.ToString(), (knight.PicksCount - knight.TotalWins).ToString(), knight.TotalKills.ToString(), knight.TotalDeaths.ToString(), "" }, own.Skip(friends.Count - 1));

        summary(ServiceManager.OutGameUserProfile);
        var tab = GuiScene.Child<dfCheckbox>(menu);
        tab.IsChecked = true;
        Assert.True((bool)typeof(Assets._GUI._Daikon.Menu.Account.UIAccountMenu).GetMethod("CheckIfCanSwitchPanel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { tab, true }));
    }
}

[Collection("Backend")]
public class AvatarTests : AccountScene
{
    // Changing the avatar: the player picks an avatar the profile has unlocked; the change goes to
    // the backend and the avatar stays after the next profile refresh.
    [Fact]
    public void ChosenAvatarIsKeptOnTheBackendAndAfterARefresh()
    {
        LogIn("device-alice");
        AvatarManager avatars = AvatarManager.instance;
        avatars.syncAvatarChangeDelay = 0;
        Assert.Equal("default", avatars.CurrentAvatar.AvatarId);

        avatars.CurrentAvatar = avatars.GetAvatarByName("s1_bronze");
        GuiScene.RunUntil(() => BackendStore.Text(Stored(store => store.Profile(1)), "Avatar") == "s1_bronze");
        bool refreshed = false;
        ServiceManager.instance.onUserProfileRecieve += profile => refreshed = true;
        ServiceManager.OutGameUserProfile.RefreshProfile(false);
        GuiScene.RunUntil(() => refreshed);
        Assert.Equal("s1_bronze", avatars.CurrentAvatar.AvatarId);
    }
}

[Collection("Backend")]
public class MatchRewardTests : AccountScene
{
    /// <summary>
    /// The summary menu and its reward dialog, as the game layout holds them, showing the reward.
    /// </summary>
    private static Assets._GUI._Daikon.Popup.UIRewardDialog ShowReward(Reward reward)
    {
        Assets._GUI._Daikon.Popup.UIRewardDialog dialog = null;
        var summary = Control<Assets._GUI._Daikon.Menu.Summary.UISummary>(null, "Summary", menu =>
        {
            menu.RewardDialog = dialog = Control<Assets._GUI._Daikon.Popup.UIRewardDialog>(menu, "Reward", rewards =>
            {
                rewards.Summary = menu;
                rewards.RewardCutMaskSupport = GuiScene.Child<GUICutMaskSupport>(rewards);
                Scenes.Fill(rewards);
                // The counters and bars fill with their tweens.
                foreach (dfControl counter in new dfControl[] { rewards.ExperienceLabel, rewards.CashLabel, rewards.AccountLevelProgressBar, rewards.CharacterLevelProgressBar, rewards.RankLevelProgressBar })
                    counter.gameObject.AddComponent<dfTweenFloat>();
                rewards.claimButton.gameObject.AddComponent<ControlNavigation>();
                rewards.PlunderItemTexture.Material = rewards.MysteriousChestItemTexture.Material = new Material((Shader)null);
            });
            Scenes.Fill(menu);
        });
        summary.ShowRewardDialog(reward);
        return dialog;
    }

    // Match rewards: the summary asks for the reward of the match just finished; it holds
    // the experience and the spoils the backend gave, and the summary's reward dialog shows it (no
    // plunder or chest rolled this time); the next profile shows the reward. With no logged-in
    // user there is nothing to ask and the answer is empty at once.
    [Fact]
    public void SummaryGetsTheRewardOfTheFinishedMatch()
    {
        LogIn("device-alice");
        ServiceManager.lastFinishedMatchID = FinishedMatch(1, true, 2);

        Reward reward = null;
        ServiceManager.instance.GetAfterMatchRewards(ServiceManager.lastFinishedMatchID, (obj, task) => reward = (Reward)obj);
        GuiScene.RunUntil(() => reward != null);
        Assert.Equal(ServiceManager.lastFinishedMatchID, reward.MatchId);
        Assert.Equal(160, reward.Experience);
        Assert.All(reward.SpoilsOfWar, r => Assert.Equal(20, r.Quantity));
        Assert.Equal(6, reward.SpoilsOfWar.Count);
        Assert.Equal(2, reward.WinInRow);

        Assets._GUI._Daikon.Popup.UIRewardDialog dialog = ShowReward(reward);
        Assert.True(dialog.IsVisible);
        Assert.True(dialog.RewardRecieved);

        ServiceManager.OutGameUserProfile.RefreshProfile(false);
        GuiScene.RunUntil(() => ServiceManager.OutGameUserProfile.AccountExperience == 1760);
        Assert.Equal(230, ServiceManager.OutGameUserProfile.Reagents.First().Quantity);

        ServiceManager.User = null;
        bool answered = false;
        ServiceManager.instance.GetAfterMatchRewards(ServiceManager.lastFinishedMatchID, (obj, task) => answered = obj == null);
        Assert.True(answered);
    }

    // The reward of alice's won match, with the menu layout in place and the backend's chances
    // named made certain.
    private Reward WonReward(params string[] certainChances)
    {
        lock (backend.Store)
        {
            foreach (string chance in certainChances)
                backend.Store.Data["Settings"][chance] = 100;
        }
        LogIn("device-alice");
        Gui();
        ServiceManager.lastFinishedMatchID = FinishedMatch(1, true, 2);
        Reward reward = null;
        ServiceManager.instance.GetAfterMatchRewards(ServiceManager.lastFinishedMatchID, (obj, task) => reward = (Reward)obj);
        GuiScene.RunUntil(() => reward != null);
        return reward;
    }

    // Plunder and the mysterious chest: with the backend's chances of both made certain,
    // the won match's reward holds an item of each, put in the inventory; the reward dialog shows
    // both to reveal, a tap reveals each, and each is salvaged, which takes it from the inventory.
    [Fact]
    public void PlunderAndChestAreRevealedAndSalvaged()
    {
        Reward reward = WonReward("PlunderChance", "MysteriousChestChance");
        Item[] loot = { reward.Plunder, reward.MysteriousChestRolled.ItemRolled };
        Assert.True(reward.MysteriousChestRolled.IsRolled);
        Assert.All(loot, item => Assert.Contains(Stored(store => store.Inventory(1))["Items"].AsArray(), i => BackendStore.Text(i, "Id") == item.Id));

        Assets._GUI._Daikon.Popup.UIRewardDialog dialog = ShowReward(reward);
        // The dialog's start runs before the taps (its Show has already handed the salvage buttons theirs).
        PlayerLoop.RunFrame();
        Assert.True(dfInputManager.ClickControl(dialog.PlunderTapToRevealPanel));
        Assert.True(dfInputManager.ClickControl(dialog.MysteriousChestTapToRevealPanel));
        Assert.True(dialog.PlunderItemPanel.IsVisible);
        Assert.True(dialog.MysteriousChestPanel.IsVisible);

        // The salvage notice was dismissed for good ("don't show again") in an earlier session.
        GalmetecPrefs.SetInt(PrefsKeys.ArmorSalvagePopup, 1, ContainerType.Prefs);
        GalmetecPrefs.Save();
        Assert.True(dfInputManager.ClickControl(dialog.PlunderSalvageButton));
        Assert.True(dfInputManager.ClickControl(dialog.MysteriousChestSalvageButton));
        // The chest's weapon is salvaged once the player says yes: the salvage dialog's OK.
        UIDialog.instance.buttonRight.DoClick();
        GuiScene.RunUntil(() => !Stored(store => store.Inventory(1))["Items"].AsArray().Any(i => loot.Any(item => item.Id == BackendStore.Text(i, "Id"))));
    }

    // A later reward: once the dialog was closed, the next reward it shows is still
    // salvaged by its button.
    [Fact]
    public void PlunderShownAfterTheDialogWasClosedIsSalvaged()
    {
        Reward reward = WonReward("PlunderChance");

        Assets._GUI._Daikon.Popup.UIRewardDialog dialog = ShowReward(reward);
        PlayerLoop.RunFrame();
        // Closing hides the tutorial popup and offers the watch-ad dialog, which the game layout holds.
        GuiScene.Control<UITutorialPopup>(dialog, popup => popup.Dialog = GuiScene.Control<UITutorialDialog>(popup));
        GuiScene.Control<UIWatchAdDialog>(dialog);
        dialog.Close();
        dialog.Show(reward);
        Assert.True(dfInputManager.ClickControl(dialog.PlunderTapToRevealPanel));
        GalmetecPrefs.SetInt(PrefsKeys.ArmorSalvagePopup, 1, ContainerType.Prefs);
        GalmetecPrefs.Save();
        Assert.True(dfInputManager.ClickControl(dialog.PlunderSalvageButton));
        GuiScene.RunUntil(() => !Stored(store => store.Inventory(1))["Items"].AsArray().Any(i => BackendStore.Text(i, "Id") == reward.Plunder.Id));
    }
}

[Collection("Backend")]
public class WatchAdTests : AccountScene
{
    // Watching an ad for bonus reagents: no ad is ever ready here, so the dialog is not
    // offered; watching anyway fails, the dialog says so and no bonus is asked for, though the
    // finished match would allow one.
    [Fact]
    public void NoAdIsShownAndNoBonusIsGiven()
    {
        LogIn("device-alice");
        ServiceManager.lastFinishedMatchID = FinishedMatch(1, true, 0);
        int before = StoredReagent(1, "Aether");
        UIWatchAdDialog dialog = Control<UIWatchAdDialog>(null, "WatchAd", ad =>
        {
            ad.AdButton = GuiScene.Child<dfButton>(ad, "Ad");
            ad.RewardControl = GuiScene.Child<dfPanel>(ad, "Reward");
            ad.FailedControl = GuiScene.Child<dfPanel>(ad, "Failed");
            ad.BeforeWatchButtons = GuiScene.Child<dfPanel>(ad, "Before");
            ad.AfterWatchButtons = GuiScene.Child<dfPanel>(ad, "After");
            ad.WatchButton = GuiScene.Child<dfButton>(ad.BeforeWatchButtons, "Watch");
            ad.DismissButton = GuiScene.Child<dfButton>(ad.BeforeWatchButtons, "Dismiss");
            ad.CloseButton = GuiScene.Child<dfButton>(ad.AfterWatchButtons, "Close");
        });
        dialog.FailedControl.Hide();
        PlayerLoop.RunFrame();

        Assert.False(dialog.ShowPopup());
        dialog.WatchAd();
        Assert.True(dialog.FailedControl.IsVisible);
        Assert.False(dialog.AdButton.IsVisible);
        for (int i = 0; i < 20; i++)
        {
            PlayerLoop.RunFrame();
            Thread.Sleep(5);
        }
        Assert.Equal(before, StoredReagent(1, "Aether"));
        Assert.Null(Stored(store => store.Data)["BonusesTaken"]);
    }
}

[Collection("Backend")]
public class BackendAdminTests : AccountScene
{
    // Backend administration: the init data goes to the backend as its current setup
    // data; the out-game items it lacks are added to its catalogue (those it has are left); the
    // console's SetDBHeroesLevels sets the player's heroes to a level and AddDBItems gives the
    // player the items of a category.
    [Fact]
    public void InitDataItemsAndHeroLevelsGoToTheBackend()
    {
        LogIn("device-alice");

        InitDataManager.instance.ExportInitToDB();
        GuiScene.RunUntil(() => Stored(store => store.Data)["CurrentInitData"] != null);
        Assert.Contains("boots_swift", Stored(store => store.Data)["CurrentInitData"].ToString());

        ServiceManager.instance.AddItemDefsToDB();
        GuiScene.RunUntil(() => Stored(store => store.ItemDef("boots_swift")) != null);
        JsonObject boots = Stored(store => store.ItemDef("boots_swift"));
        Assert.Equal("Boots", BackendStore.Text(boots, "Type"));
        Assert.Equal(2, BackendStore.Number(boots, "Tier"));
        Assert.Equal(2, BackendStore.Number(boots, "SizeX"));
        Assert.Equal("Common", BackendStore.Text(Stored(store => store.ItemDef("sword_iron")), "Rarity"));

        Assert.Equal("Set 5", ConsoleCommands.SetDBHeroesLevels(new[] { "SetDBHeroesLevels", "5" }));
        GuiScene.RunUntil(() => BackendStore.Number(Stored(store => store.Character(1, "Knight")), "Level") == 5);
        Assert.Equal("Boots", ConsoleCommands.AddDBItems(new[] { "AddDBItems", "boo" }));
        GuiScene.RunUntil(() => Stored(store => store.Inventory(1))["Items"].AsArray().Any(i => BackendStore.Text(i, "DefId") == "boots_swift"));
    }
}
