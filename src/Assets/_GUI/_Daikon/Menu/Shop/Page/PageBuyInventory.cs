/*
 * Shop page for buying an extra inventory page. InventoryPage adapts the expansion to the shop
 * product interface, taking its product ID and cash price from InAppPurchaseManager's current
 * next-page product ID. A purchase runs in two steps: accepting either price sets a flag and asks
 * for the next-page product ID, and when GotNextPageProductId fires the base purchase starts with
 * the chosen payment. Success asks the inventory to add a page, and OnUserItemsRecieve then
 * re-evaluates prices, shows the success dialog and ends purchasing.
 */
using System.Collections.Generic;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using Assets._GUI._Daikon.Menu.Shop.Utilities;
using _GUI._Daikon.Popup;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

/// <summary>
/// The ID and cash price are read from InAppPurchaseManager on each call, so they follow whatever
/// next-page product ID it currently holds.
/// </summary>
public class InventoryPage : IOutGameShopProduct
{
    public string GetProductDefID()
    {
        return InAppPurchaseManager.instance.nextPageProductId;
    }

    public string GetProductName()
    {
        return LanguageManager.GetLocalizedString(LocalizationKey.INVENTORY_EXPANDER);
    }

    /// <summary>
    /// Returns a fixed string rather than going through LanguageManager as the name does.
    /// </summary>
    public string GetProductDescription()
    {
        return "INVENTORY_EXPANDER_DESCRIPTION";
    }

    /// <summary>
    /// An inventory page has no proficiency tier, so the call logs an error and falls back to
    /// Tier0.
    /// </summary>
    public EquipmentItemProficiencyTier GetProficiencyTier()
    {
        UnityEngine.Debug.LogError("Inventory page does not have ProficiencyTier!");
        return EquipmentItemProficiencyTier.Tier0;
    }

    public string GetCashPrice()
    {
        return InAppPurchaseManager.instance.GetPrice(InAppPurchaseManager.instance.nextPageProductId);
    }

    public Vector2 Size { get; private set; }

    private string GetGamePrice()
    {
        return InAppPurchaseManager.instance.GetReagents(InAppPurchaseManager.instance.InventoryPageHardcodedID);
    }

}

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public class PageBuyInventory : PageBuy
    {
        public dfControl MaxLimit;

        /// <summary>
        /// Set while a purchase waits for the next-page product ID and cleared once that purchase
        /// is forwarded. An ID that arrives with no pending purchase only hides the preloaders.
        /// </summary>
        bool buyingNextPage;

        public PageBuyInventory() : base()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            CurrentProduct = new OutGameShopProduct(new InventoryPage());
            purchaseItemType = ProductType.InventoryPage;
        }

        protected override void Start()
        {
            base.Start();

            // Each PurchasingStarted also shows the purchasing indicator; OnDestroy removes this
            // handler.
            PurchasingStarted += ShowPurchasing;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            PurchasingStarted -= ShowPurchasing;
        }

        protected override void BindPurchasingEvents()
        {
            Inventory.OnUserItemsRecieve += OnUserItemsRecieve;
            InAppPurchaseManager.GotNextPageProductId += OnGotNextPageProductId;
        }

        protected override void UnbindPurchasingEvents(bool success)
        {
            Inventory.OnUserItemsRecieve -= OnUserItemsRecieve;
            InAppPurchaseManager.GotNextPageProductId -= OnGotNextPageProductId;
        }

        void OnGotNextPageProductId()
        {
            if (buyingNextPage)
            {
                BuyNextPageProductId();
            }
            else
            {
                DisplayRealMoneyPreloader(false);
                DisplayReagentsPreloader(false);
            }
        }

        public void Init()
        {
            Control.Show();
            SetPrices();
        }

        /// <summary>
        /// The ItemId argument is ignored, because BuyNextPageProductId later uses CurrentProduct
        /// once GetNextPageProductId has answered.
        /// </summary>
        protected override void OnAcceptBuyCash(string ItemId)
        {
            lastBoughtByCash = true;
            buyingNextPage = true;

            PurchasingStarted();

            InAppPurchaseManager.instance.GetNextPageProductId(false);
        }

        protected override void OnAcceptBuyGame(string ItemId)
        {
            lastBoughtByCash = false;
            buyingNextPage = true;

            PurchasingStarted();
            // The game-currency path calls ShowPurchasing directly as well as through the
            // PurchasingStarted handler. It passes true to GetNextPageProductId, where the cash
            // path passes false.
            ShowPurchasing();

            InAppPurchaseManager.instance.GetNextPageProductId(true);
        }


        /// <summary>
        /// Clearing the flag first means a later GotNextPageProductId without a new purchase does
        /// not start another buy.
        /// </summary>
        void BuyNextPageProductId()
        {
            buyingNextPage = false;

            if (lastBoughtByCash)
            {
                base.OnAcceptBuyCash(CurrentProduct.ProductID);
            }
            else
            {
                base.OnAcceptBuyGame(CurrentProduct.GameID);
            }
        }

        protected override void OnPurchaseResultDialogSuccess(string message)
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_REFRESHING),
                                   UIDialog.DialogType.LOADING, true);

            ServiceManager.OutGameUserProfile.Inventory.AddNewPage();
        }

        protected override void OnPurchaseResultDialogFailed(string error)
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_TRANSACTION_FAILED) + " "+error, UIDialog.DialogType.OK, true);
        }

        void OnUserItemsRecieve(List<Item> items, List<Item> list)
        {
            if (!Control.IsVisible)
            {
                return;
            }

            SetPrices();

            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_TRANSACTION_SUCCESS), UIDialog.DialogType.OK, true);

            PurchasingEnded(true);

        }

        /// <summary>
        /// Prices are offered only below the page cap. For example, with a cap of 5 and 5 pages
        /// owned this returns false, and SetPricesHide swaps both pay buttons for the MaxLimit
        /// notice.
        /// </summary>
        protected override bool ShouldShowPrices()
        {
            return ServiceManager.OutGameUserProfile.Inventory.PagesCount < InitDataManager.MaxPageNumber;
        }

        protected override void SetPricesHide()
        {
            PayCash.Hide();
            PayGame.Hide();
            MaxLimit.Show();
        }
    }
}
