/*
 * Drives a shop page's two purchase buttons, one for real money and one for the in-game reagent
 * currency. SetPrices shows or hides the price buttons and their loading spinners from the
 * purchase manager's state, and re-runs when price downloads finish while the page is visible. A
 * button click opens a confirmation dialog. Accepting it calls StartBuying, which either goes
 * through the in-app purchase manager or asks the service for a reagent purchase. Both paths
 * report to ShowPurchaseResultDialog. The base class's PurchasingStarted and PurchasingEnded
 * events show a loading dialog and send analytics through the static callbacks.
 */
using System;
using Assets._GUI._Daikon.Menu.Shop.Utilities;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu.Champion;

namespace Assets._GUI._Daikon.Menu.Shop.Page {
  /// <summary>
  /// Subclasses decide through ShouldShowPrices whether the price buttons appear, and SetPricesHide
  /// handles the page when they do not.
  /// </summary>
  public abstract class PageBuy : PageOneButton
  {
    /// <summary>
    /// PayCash may be left unassigned, and every use checks it for null. PayGame and Owned are used
    /// without a check, so they must be set.
    /// </summary>
    public dfButton PayCash;
    public dfButton PayGame;
    public dfControl Owned;
    public GameObject PreloaderCircleRealMoney;
    public GameObject PreloaderCircleReagents;

    /// <summary>
    /// These static callbacks are shared by every buy page. SendAnalytics raises one of them after
    /// a successful, non-restored purchase.
    /// </summary>
    public static ShopOnBuy onBoughtByCash;
    public static ShopOnBuy onBoughtByReagents;

    /// <summary>
    /// This value is sent with both kinds of purchase request and prefixed onto lastBuyInfo.
    /// </summary>
    protected ProductType purchaseItemType;
    UIShopMenu _shopMenu;
    /// <summary>
    /// The first read walks up the control's parents to the nearest UIShopMenu and caches it; later
    /// reads reuse the cached value.
    /// </summary>
    protected UIShopMenu shopMenu {
      get {
        return _shopMenu ?? (_shopMenu = GetShopMenu(GetComponent<dfControl>()));
      }
    }

    protected abstract void SetPricesHide();
    protected abstract bool ShouldShowPrices();

    private string questionMark = "?";
    private string questionMarkSpain = "¿";
    private static string SpriteIngameCurrency = "[sprite \"ingame-currency\"]";

    /// <summary>
    /// The product starts as one built from null, and its Price and Reagents strings feed the
    /// buttons and the dialogs.
    /// </summary>
    public OutGameShopProduct CurrentProduct { get; protected set; }

    /// <summary>
    /// GameCost is set only when the reagent price string parses in SetButtonState. It is the
    /// amount checked by CheckReagents and subtracted from the header after a successful purchase.
    /// </summary>
    protected int GameCost;

    /// <summary>
    /// Because this field is static, the latest "type:id" purchase string is shared across all buy
    /// pages and is what LastBuyInfo and the analytics callbacks see.
    /// </summary>
    protected static string lastBuyInfo;
    
    protected virtual void Awake()
    {
      CurrentProduct = new OutGameShopProduct(null);
    }

    /// <summary>
    /// Every purchase start opens the loading dialog, and every purchase end is handed to
    /// SendAnalytics.
    /// </summary>
    protected override void Start() {
      base.Start();
      PurchasingStarted += ShowPurchasing;
      PurchasingEnded += SendAnalytics;
    }

    /// <summary>
    /// The null check covers the case where the persistent purchase manager is already gone when
    /// this page is destroyed.
    /// </summary>
    protected override void OnDestroy() {
      base.OnDestroy();
      InAppPurchaseManager.ProductsDownloaded -= DownloadedReagentPirces;
      if (PersistentSingleton<InAppPurchaseManager>.instance != null) {
        PersistentSingleton<InAppPurchaseManager>.instance.OnInAppManagerInited -= DownloadedIStorePirces;
      }
      PurchasingStarted -= ShowPurchasing;
      PurchasingEnded -= SendAnalytics;
    }

    /// <summary>
    /// When reagent prices are already known or the game is offline, the spinner is hidden.
    /// Otherwise it spins until ProductsDownloaded calls DownloadedReagentPirces.
    /// </summary>
    private void CheckPreloadersReagents() {
      if (PersistentSingleton<InAppPurchaseManager>.instance.IsReagentPricesDownloaded || NetworkManager.isOfflineMode) {
        DisplayReagentsPreloader(false);
      }
      else {
        DisplayReagentsPreloader(true);
        InAppPurchaseManager.ProductsDownloaded += DownloadedReagentPirces;
      }
    }

    /// <summary>
    /// This mirrors the reagent check, but it waits for the purchase manager to finish initialising
    /// instead of for the price list.
    /// </summary>
    private void CheckPreloadersRealMoney()
    {
        if (PersistentSingleton<InAppPurchaseManager>.instance.Inited || NetworkManager.isOfflineMode)
        {
            DisplayRealMoneyPreloader(false);
        }
        else {
            DisplayRealMoneyPreloader(true);
            PersistentSingleton<InAppPurchaseManager>.instance.OnInAppManagerInited += DownloadedIStorePirces;
        }
    }
        
    /// <summary>
    /// The spinner is hidden only for a non-empty price list. The buttons are refreshed only while
    /// this page is visible.
    /// </summary>
    private void DownloadedReagentPirces(System.Collections.Generic.List<ItemPriceDTO> obj) {
      if (obj != null && obj.Count > 0) {
        DisplayReagentsPreloader(false);
      }
      if (!Control.IsVisible) {
        return;
      }
      SetPrices();
    }

    private void DownloadedIStorePirces()
    {
        DisplayRealMoneyPreloader(false);
        if (!Control.IsVisible)
        {
            return;
        }
        SetPrices();
    }

    /// <summary>
    /// Offline mode always hides the spinner. Otherwise it shows when asked to or when the service
    /// has crashed, but never when billing is unsupported.
    /// </summary>
    protected void DisplayRealMoneyPreloader(bool display) {
      if (PreloaderCircleRealMoney != null) {
          if (NetworkManager.isOfflineMode)
          {
              PreloaderCircleRealMoney.SetActive(false);
              return;
          }
          PreloaderCircleRealMoney.SetActive((ServiceManager.ServiceCrash || display) && !PersistentSingleton<InAppPurchaseManager>.instance.BillingNotSupported);
      }
    }

    /// <summary>
    /// This works like the real-money spinner, except that billing support plays no part.
    /// </summary>
    protected void DisplayReagentsPreloader(bool display) {
      if (PreloaderCircleReagents != null) {
          if (NetworkManager.isOfflineMode)
          {
              PreloaderCircleReagents.SetActive(false);
              return;
          }
          PreloaderCircleReagents.SetActive(ServiceManager.ServiceCrash || display);
      }
    }

    /// <summary>
    /// The preloader checks run first, so that a page opened before prices arrive subscribes to the
    /// download events and refreshes itself later.
    /// </summary>
    protected void SetPrices()
    {
      CheckPreloadersReagents();
      CheckPreloadersRealMoney();
      if (ShouldShowPrices())
      {
          if (PayCash != null)
          {
              PayCash.Show();
          }
        PayGame.Show();
        string cashCost = CurrentProduct.Price;
        string gameCost = CurrentProduct.Reagents;
        Owned.Hide();
        SetButtonState(cashCost, gameCost);
      }
      else
      {
        SetPricesHide();
      }
    }

    /// <summary>
    /// Both buttons are set from the price strings: an empty string or offline mode leaves a button
    /// with a blank label and no interaction.
    /// </summary>
    protected void SetButtonState(string cash, string game)
    {
        if (PayCash != null)
        {
            if (cash == string.Empty || NetworkManager.isOfflineMode)
            {
                PayCash.GetComponentInChildren<dfLabel>().Text = string.Empty;
                // An initialised manager, unsupported billing or offline mode disables the cash
                // button outright. While the manager is still starting up, the button is only made
                // non-interactive.
                if (PersistentSingleton<InAppPurchaseManager>.instance.Inited ||
                    PersistentSingleton<InAppPurchaseManager>.instance.BillingNotSupported || NetworkManager.isOfflineMode)
                {
                    PayCash.Disable();
                }
                else
                {
                    PayCash.IsInteractive = false;
                }
            }
            else
            {
                PayCash.Enable();
                PayCash.IsInteractive = true;
                PayCash.GetComponentInChildren<dfLabel>().Text = cash;
                PayCash.GetComponentInChildren<dfLabel>().PerformLayout();
            }
        }

      // The reagent button stays inert until reagent prices have been downloaded, and also when
      // offline or when there is no reagent price.
      if (!PersistentSingleton<InAppPurchaseManager>.instance.IsReagentPricesDownloaded || NetworkManager.isOfflineMode || game == string.Empty) {        
        PayGame.IsInteractive = false;
        PayGame.GetComponentInChildren<dfLabel>().Text = string.Empty;
      }
      else {
        PayGame.Enable();
        PayGame.IsInteractive = true;
        try {
          // For example, "150" sets GameCost to 150 and labels the button "150 " plus the currency
          // sprite. A non-numeric string throws, and the catch blanks the button instead.
          GameCost = Convert.ToInt32(game);
          PayGame.GetComponentInChildren<dfLabel>().Text = game + " "+ SpriteIngameCurrency + " ";
          PayGame.GetComponentInChildren<dfLabel>().PerformLayout();
        }
        catch (Exception exc) {
          PayGame.IsInteractive = false;
          PayGame.GetComponentInChildren<dfLabel>().Text = string.Empty;
          Debug.LogError("ErrorInShop:" + exc);
        }
      }
    }

    /// <summary>
    /// The second button buys with reagents, using the product's game ID.
    /// </summary>
    public virtual void SecondButton_Click(dfControl control, dfMouseEventArgs mouseEvent) {
      ShowDialogBuyGame(CurrentProduct.GameID, CurrentProduct.Name);
    }

    /// <summary>
    /// The first button buys with real money, using the product's store product ID.
    /// </summary>
    public override void FirstButton_Click(dfControl control, dfMouseEventArgs mouseEvent) {
      ShowDialogBuyCash(CurrentProduct.ProductID, CurrentProduct.Name);
    }

    /// <summary>
    /// The first dialog button does nothing and only closes the dialog; the second confirms the
    /// purchase.
    /// </summary>
    protected void ShowDialogBuyCash(string ItemId, string displayName) {
      UIDialog.instance.Show(PurchaseCashMessage(displayName),
                             UIDialog.DialogType.PURCHASE,
                             new UIDialog.OnButtonClick[] {
                             new UIDialog.OnButtonClick(
                               delegate {
                               }
                             ),
                             new UIDialog.OnButtonClick(
                               delegate {
                                 OnAcceptBuyCash(ItemId);
                               }
                             )
                             }
                            );
    }

    protected void ShowDialogBuyGame(string ItemId, string displayName) {
      // When the player lacks reagents, a different dialog replaces the confirmation and the
      // purchase stops here.
      if (PayIfNoReagents(CurrentProduct.ProductID, displayName)) {
        return;
      }
      UIDialog.instance.Show(PurchaseGameMessage(displayName),
                             UIDialog.DialogType.PURCHASE,
                             new UIDialog.OnButtonClick[] {
                             new UIDialog.OnButtonClick(
                               delegate {
                               }
                             ),
                             new UIDialog.OnButtonClick(
                               delegate {
                                 OnAcceptBuyGame(ItemId);
                               }
                             )
                             }
                            );
    }
   
    /// <summary>
    /// The flag records which currency was used, so that SendAnalytics later reports the matching
    /// callback.
    /// </summary>
    protected virtual void OnAcceptBuyCash(string ItemId) {
      lastBoughtByCash = true;
      StartBuying(ItemId, true);
    }

    protected virtual void OnAcceptBuyGame(string ItemId) {
      lastBoughtByCash = false;
      StartBuying(ItemId, false);
    }

    /// <summary>
    /// Both purchase paths call back into ShowPurchaseResultDialog. PurchasingStarted fires right
    /// after the request is sent, not after it completes.
    /// </summary>
    void StartBuying(string ItemId, bool cashTransaction) {
      lastBuyInfo = purchaseItemType + ":"+ItemId;
      if (cashTransaction)
      {
          PersistentSingleton<InAppPurchaseManager>.instance.Buy(ShowPurchaseResultDialog, ItemId, CurrentProduct.GameID,
          purchaseItemType);
      }
      else {
        PersistentSingleton<ServiceManager>.instance.GetForReagents(ItemId,
        purchaseItemType,
        ShowPurchaseResultDialog);
      }
      PurchasingStarted();
    }

    /// <summary>
    /// The wording is built as "purchase X for N?". Spanish adds a leading inverted question mark,
    /// and German places the purchase word after the price. The reagent amount is followed by the
    /// currency sprite markup.
    /// </summary>
    protected string PurchaseGameMessage(string displayName) {
        if (PersistentSingleton<LanguageManager>.instance.LanguageCode == dfLanguageCode.ES) {
            return questionMarkSpain + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_PURCHASE) + " " + displayName + " " + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_FOR) + " " + CurrentProduct.Reagents + SpriteIngameCurrency + questionMark;
        }
        if (PersistentSingleton<LanguageManager>.instance.LanguageCode == dfLanguageCode.DE) {
            return displayName + " " + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_FOR) + " " + CurrentProduct.Reagents + SpriteIngameCurrency + " " + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_PURCHASE) + questionMark;
        }
        return LanguageManager.GetLocalizedString(LocalizationKey.SHOP_PURCHASE) + " " + displayName + " " + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_FOR) + " " + CurrentProduct.Reagents + SpriteIngameCurrency + questionMark;
    }

    /// <summary>
    /// This is the same pattern as PurchaseGameMessage, with the store price string and no sprite.
    /// </summary>
    protected string PurchaseCashMessage(string displayName) {
        if (PersistentSingleton<LanguageManager>.instance.LanguageCode == dfLanguageCode.ES) {
            return questionMarkSpain + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_PURCHASE) + " " + displayName + " " + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_FOR) + " " + CurrentProduct.Price + questionMark;
        }
        if (PersistentSingleton<LanguageManager>.instance.LanguageCode == dfLanguageCode.DE) {
            return displayName + " " + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_FOR) + " " + CurrentProduct.Price + " " + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_PURCHASE) + questionMark;
        }
        return LanguageManager.GetLocalizedString(LocalizationKey.SHOP_PURCHASE) + " " + displayName + " " + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_FOR) + " " + CurrentProduct.Price + questionMark;
    }
    
    /// <summary>
    /// A boxed true counts as success, and any other result, null included, shows the "couldn't
    /// complete" message. On success the header's reagent count drops by GameCost before the
    /// overload is called.
    /// </summary>
    void ShowPurchaseResultDialog(object obj, AsyncTask task) {
      if (obj != null && (bool)obj) {
        UIHeader.instance.SubstractReagents(Convert.ToInt32(GameCost));
        ShowPurchaseResultDialog((bool)obj, string.Empty);
      }
      else {
        ShowPurchaseResultDialog(null, LanguageManager.GetLocalizedString(LocalizationKey.SHOP_COULDNT_COMPLETE_PURCHASE));
      }
    }

    protected override void OnPurchaseResultDialogSuccess(string message) {
    }

    /// <summary>
    /// The error dialog appears only if this page or a dialog is visible, and
    /// PurchasingEnded(false) fires only on that path.
    /// </summary>
    protected override void OnPurchaseResultDialogFailed(string error) {
      if (!Control.IsVisible && !UIDialog.instance.IsVisible) {
        return;
      }
      UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_TRANSACTION_FAILED) + " " + error, UIDialog.DialogType.OK);
      PurchasingEnded(false);
    }

    /// <summary>
    /// The method returns true whenever the player lacks reagents, meaning a dialog was shown
    /// instead of the purchase. If the cash button is usable, the dialog offers a path to the cash
    /// confirmation.
    /// </summary>
    bool PayIfNoReagents(string ItemId, string displayName) {
      if (!CheckReagents(GameCost)) {
        if (PayCash != null && PayCash.IsInteractive && PayCash.IsEnabled) {
          UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_NOT_ENOUGH_REAGENTS_CASH), UIDialog.DialogType.PURCHASE,
             new UIDialog.OnButtonClick[] {
             new UIDialog.OnButtonClick(
               delegate {
               }
             ),
             new UIDialog.OnButtonClick(
               delegate {
                 ShowDialogBuyCash(ItemId, displayName);
               }
             )
             }
            );
          return true;
        }
        else {
          UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_NOT_ENOUGH_REAGENTS),
                                            UIDialog.DialogType.OK);
        }
        return true;
      }
      return false;
    }
    
    protected void ShowPurchasing() {
      UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_PURCHASING), UIDialog.DialogType.LOADING);
    }

    /// <summary>
    /// The method compares against the first reagent entry in the profile. Any exception, such as a
    /// missing profile or an empty list, counts as having enough.
    /// </summary>
    bool CheckReagents(int cost) {
      try {
        return ServiceManager.OutGameUserProfile.Reagents[0].Quantity >= cost;
      }
      catch (Exception) {
        return true;
      }
    }

    /// <summary>
    /// The search recurses up the parent chain until a parent carries UIShopMenu.
    /// </summary>
    UIShopMenu GetShopMenu(dfControl control) {
        if (control.Parent.GetComponent<UIShopMenu>() != null) {
            return control.Parent.GetComponent<UIShopMenu>();
        }
        return GetShopMenu(control.Parent);
    }

    public static string LastBuyInfo
    {
        get
        {
            return lastBuyInfo;
        }
    }

    /// <summary>
    /// These two methods simulate a button click with null arguments, but only when the matching
    /// button is both interactive and enabled.
    /// </summary>
    public void BuyForInGameCash() {
            if(PayGame.IsInteractive && PayGame.IsEnabled)
              SecondButton_Click(null, null);
    }

    public void BuyForMoney() {
        if (PayCash != null && PayCash.IsInteractive && PayCash.IsEnabled)
          FirstButton_Click(null, null);
    }

    /// <summary>
    /// Commas become dots, and the first number is extracted. For example, "1,99 €" gives 1.99 with
    /// the remainder " €". With no digits the method returns 0 and the string after comma
    /// replacement.
    /// </summary>
    public static float ParseFloatFromCashString(string cashString, out string leftPartOfCashString) {
      cashString = cashString.Replace(",", ".");
      System.Text.RegularExpressions.Regex regEx = new System.Text.RegularExpressions.Regex(@"[0-9]+\.*[0-9]*");
      System.Text.RegularExpressions.Match match = regEx.Match(cashString);
      float res = 0;
      float.TryParse(match.Value, out res);
      leftPartOfCashString = match.Success ? cashString.Replace(match.Value, string.Empty) : cashString;
      return res;
    }

    protected bool lastBoughtByCash;    
    
    /// <summary>
    /// Failed purchases and restored purchases are skipped. Cash values are parsed with the
    /// invariant culture, so a string like "4.99" yields 4.99, and a parse error is logged rather
    /// than thrown.
    /// </summary>
    protected void SendAnalytics(bool success) {
      if (!success || PersistentSingleton<InAppPurchaseManager>.instance.LastPurchaseRestored) {
        return;
      }
      if (lastBoughtByCash) {
        try {
          string currency = CurrentProduct.Currency;
          float cash = float.Parse(CurrentProduct.CashValue, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
          if (onBoughtByCash != null) {
            onBoughtByCash(lastBuyInfo, cash, currency, false);
          }
        }
        catch (Exception error) {
          Debug.LogError(error);
        }
      }
      else {
        if (onBoughtByReagents != null) {
          int gameCash = Convert.ToInt32(CurrentProduct.Reagents);
          onBoughtByReagents(lastBuyInfo, gameCash, "Reagents", true);
        }
      }
    }
  }  
}
