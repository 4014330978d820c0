/*
 * Shop page for buying a hero item. It keeps the base hero item purchase flow and adds a listener
 * on the hero refresh that reports the outcome. Awake sets purchases to the skin product type with
 * a max item size of 250. The hero listener is attached and removed together with the base
 * purchase events.
 */
using Assets._GUI._Daikon.Menu.Shop.Interfaces;
using Assets._GUI._Daikon.Menu.Shop.Utilities;
using _GUI._Daikon.Popup;
using Assets._Manager;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    using System.Collections.Generic;
    using Galmetec.ServerEngine.Client.Model;


    public class PageBuyHeroItemWeapon : PageBuyHeroItem
    {
        public PageBuyHeroItemWeapon()
            : base()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            purchaseItemType = ProductType.Skin;
            maxItemSize = 250;
        }

        protected override void BindPurchasingEvents()
        {
            base.BindPurchasingEvents();
            UserProfile.OnHeroesRecieve += OnHeroesRecieve;
        }

        protected override void UnbindPurchasingEvents(bool success)
        {
            base.UnbindPurchasingEvents(success);
            UserProfile.OnHeroesRecieve -= OnHeroesRecieve;
        }

        /// <summary>
        /// A null hero list means the refresh failed. The first callback slot of the OK/retry
        /// dialog is left null, and the retry callback shows the loading dialog and calls
        /// RefreshHeroes again.
        /// </summary>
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
            
            // A result that arrives while the page is hidden is dropped without any dialog.
            if (!Control.IsVisible)
            {
                return;
            }

            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_TRANSACTION_SUCCESS), UIDialog.DialogType.OK, true);

        }
    }
}
