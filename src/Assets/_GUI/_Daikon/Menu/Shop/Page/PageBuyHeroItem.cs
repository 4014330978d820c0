/*
 * Shop page for buying one hero item. It loads the product, sizes its picture to fit a square box,
 * and guards both buy buttons. A click only reaches the base purchase flow when the inventory has
 * room for the item and the user owns the hero it belongs to. When the hero is missing, a
 * confirmation dialog is shown. During a purchase the page listens to the inventory's item event,
 * and that event completes the purchase. A successful result also shows a loading dialog and
 * refreshes the inventory.
 */
using System.Collections.Generic;
using System.Linq;
using _GUI._Daikon.Popup;
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using Assets._Manager;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;
using Item = Galmetec.ServerEngine.Client.Model.Item;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public abstract class PageBuyHeroItem : PageBuyHero
    {

        public dfSprite TierCircleSprite;
        public dfTextureSprite ItemTextureSprite;

        /// <summary>
        /// Longest side, in pixels, of the item picture. Subclasses set it in Awake, and it stays 0
        /// until then.
        /// </summary>
        protected int maxItemSize;
        

        protected PageBuyHeroItem() {}

        protected override void BindPurchasingEvents() {
            // Called through PurchasingStarted, so the inventory listener exists only while a
            // purchase is running. UnbindPurchasingEvents removes it again.
            Inventory.OnUserItemsRecieve += OnUserItemsRecieve;
        }
        protected override void UnbindPurchasingEvents(bool success) {
            Inventory.OnUserItemsRecieve -= OnUserItemsRecieve;
        }

        public override void Initialize(IOutGameShopProduct product, string tierCircleSpriteName) {
            Init(product);

            if (TierCircleSprite != null)
                TierCircleSprite.Show();

            // The cast assumes every product given to this page also implements IOutGameShopItem.
            InitGfx(tierCircleSpriteName, (IOutGameShopItem)product);
        }

        protected void InitGfx(string tierCircleSpriteName, IOutGameShopItem item)
        {
            if (TierCircleSprite != null)
                TierCircleSprite.SpriteName = tierCircleSpriteName;

            // Keeps the previous texture when the item has none.
            if (item.GetTexture() != null)
                ItemTextureSprite.Texture = item.GetTexture();

            SetItemTextureSize();
        }
        /// <summary>
        /// Fits the item's Size into a maxItemSize square and keeps its aspect ratio. With
        /// maxItemSize 160, a size of (2,1) gives ratio 2, which becomes (160, 80). A size of (1,2)
        /// gives ratio 0.5, which becomes (80, 160). Equal sides become (160, 160).
        /// </summary>
        protected void SetItemTextureSize()
        {
            float sideRatio = CurrentProduct.Size.x / CurrentProduct.Size.y;
            if (CurrentProduct.Size.x != CurrentProduct.Size.y)
            {
                if (CurrentProduct.Size.x > CurrentProduct.Size.y)
                    ItemTextureSprite.Size = new Vector2(maxItemSize, maxItemSize / sideRatio);
                else
                    ItemTextureSprite.Size = new Vector2(maxItemSize * sideRatio, maxItemSize);
            }
            else
            {
                ItemTextureSprite.Size = new Vector2(maxItemSize, maxItemSize);
            }
        }

        public override void FirstButton_Click(dfControl control, dfMouseEventArgs mouseEvent) {
            // The && order matters: inventory space is checked first. When there is no room, only
            // the space dialog appears and the hero-ownership dialog is never shown.
            if (HaveSpaceInInventory() && HaveChampion(ShowDialogBuyCash, true))
                base.FirstButton_Click(control, mouseEvent);
        }
        public override void SecondButton_Click(dfControl control, dfMouseEventArgs mouseEvent) {
            if (HaveSpaceInInventory() && HaveChampion(ShowDialogBuyGame, false))
                base.SecondButton_Click(control, mouseEvent);
        }


        /// <summary>
        /// Prices are hidden once the item's game ID is already in the user's profile.
        /// </summary>
        protected override bool ShouldShowPrices()
        {
            return !ServiceManager.OutGameUserProfile.IsItemInUserProfile(CurrentProduct.GameID);
        }


        protected override void OnPurchaseResultDialogSuccess(string message)
        {
            base.OnPurchaseResultDialogSuccess(message);
            // Reports success through the base first, then covers the screen with a loading dialog
            // while the inventory is reloaded.
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_REFRESHING), UIDialog.DialogType.LOADING, true);
            ServiceManager.OutGameUserProfile.Inventory.RefreshInventory(false, true);
        }


        private bool HaveSpaceInInventory()
        {
            if(!ServiceManager.OutGameUserProfile.Inventory.CanPlaceItemInInventory(CurrentProduct.Size))
            {
                ShowDialogDontHaveSpaceInInventory();
                return false;
            }
            return true;
        }


        /// <summary>
        /// On a missing hero, finds that hero in OutGameHeroes by def ID to get its display name
        /// for the dialog. It returns false so the caller stops the normal click.
        /// </summary>
        private bool HaveChampion(System.Action<string, string> callback, bool isCash)
        {
            if(!ServiceManager.OutGameUserProfile.OwnsHero(((IOutGameShopItem)CurrentProduct.Product).GetHeroDefId())) {
                var itemHero = InitDataManager.instance.OutGameHeroes.First(a => a.HeroDefId == ((IOutGameShopItem)CurrentProduct.Product).GetHeroDefId());
                var localizedHeroName = itemHero.GetProductName();
                ShowDialogDontOwnHero(localizedHeroName, callback, isCash);
                return false;
            }
            return true;
        }


        /// <summary>
        /// The first dialog button does nothing and acts as cancel. The second calls showDialog
        /// directly, skipping the base click. It passes the store product ID for a cash purchase
        /// and the game ID for an in-game purchase, plus the product name.
        /// </summary>
        protected void ShowDialogDontOwnHero(string localizedEntityName, System.Action<string, string> showDialog, bool isCash)
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.YOU_DONT_OWN) + " " + localizedEntityName + ". " + LanguageManager.GetLocalizedString(LocalizationKey.STILL_WANT_TO_CONTINUE), UIDialog.DialogType.PURCHASE,
                new UIDialog.OnButtonClick[]
                {
                    new UIDialog.OnButtonClick(() => { }),
                    new UIDialog.OnButtonClick(() =>
                    {
                        showDialog.Invoke(isCash ? CurrentProduct.ProductID : CurrentProduct.GameID, CurrentProduct.Name);
                    })
                }, true);
        }

        protected void ShowDialogDontHaveSpaceInInventory()
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.NOT_ENOUGH_SPACE_INVENTORY));
        }

        /// <summary>
        /// Ignored while this page is hidden. Otherwise it refreshes prices (which can switch to
        /// the owned state), shows the success message, and ends the purchase with true, which also
        /// unbinds this handler.
        /// </summary>
        private void OnUserItemsRecieve(List<Item> items, List<Item> list)
        {
            if (!Control.IsVisible)
                return;
            SetPrices();
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_TRANSACTION_SUCCESS));
            PurchasingEnded(true);
        }
    }
}
