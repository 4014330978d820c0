/*
 * Shop page for buying ownership of a hero. After a successful purchase it shows a loading dialog
 * and asks the profile to refresh heroes. The refreshed hero list arrives in OnHeroesRecieve,
 * which re-evaluates the prices, shows the success dialog and ends purchasing. Prices stay visible
 * only while the hero is not yet owned.
 */
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using _GUI._Daikon.Popup;
using Assets._Manager;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    using System.Collections.Generic;
    using Galmetec.ServerEngine.Client.Model;


    public class PageBuyHeroOwnership : PageBuyHero
    {
        public PageBuyHeroOwnership()
            : base()
        {
        }

        /// <summary>
        /// The tier sprite name argument is not used. Init sets up the product first, and then the
        /// purchase type is set to hero.
        /// </summary>
        public override void Initialize(IOutGameShopProduct product, string tierCircleSpriteName)
        {
            Init(product);
            purchaseItemType = ProductType.Hero;
        }

        /// <summary>
        /// The cast assumes the current product is a hero; any other product type throws
        /// InvalidCastException here.
        /// </summary>
        protected override bool ShouldShowPrices()
        {
            return !ServiceManager.OutGameUserProfile.OwnsHero(((IOutGameShopHero) CurrentProduct.Product).GetEntityName());
        }

        protected override void OnPurchaseResultDialogSuccess(string message)
        {
            base.OnPurchaseResultDialogSuccess(message);

            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_REFRESHING),
                                                                UIDialog.DialogType.LOADING, true);

            ServiceManager.OutGameUserProfile.RefreshHeroes();
        }

        /// <summary>
        /// Base subscriptions are replaced rather than extended: only the hero refresh event is
        /// attached, and UnbindPurchasingEvents mirrors this.
        /// </summary>
        protected override void BindPurchasingEvents()
        {
            UserProfile.OnHeroesRecieve += OnHeroesRecieve;
        }

        protected override void UnbindPurchasingEvents(bool success)
        {
            UserProfile.OnHeroesRecieve -= OnHeroesRecieve;
        }

        void OnHeroesRecieve(List<HeroUserData> heroUserDatas)
        {
            if (heroUserDatas == null)
            {
                UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_TRANSACTION_FAILED), UIDialog.DialogType.OK_RETRY,
                                       new UIDialog.OnButtonClick[] { null
                                       , () =>
                                           {
                                               UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_REFRESHING),
                                                                                                   UIDialog.DialogType.LOADING, true);
                                               ServiceManager.OutGameUserProfile.RefreshHeroes();
                                           } }, true);
                return;
            }
            
            if (!Control.IsVisible)
            {
                return;
            }
            // Running SetPrices again after the refresh lets ShouldShowPrices see the new
            // ownership before the success dialog appears.
            SetPrices();

            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_TRANSACTION_SUCCESS), UIDialog.DialogType.OK, true);

            PurchasingEnded(true);

        }
    }
}
