/*
 * Shop page that restores earlier purchases and then reloads the player's data. The button starts
 * InAppPurchaseManager's restore, unless one is already running, with a result callback and a
 * progress callback that updates a loading dialog. On success the page refreshes heroes and then,
 * once the hero list arrives, the inventory; the inventory result shows the restore success dialog
 * and ends purchasing. A failed restore shows the restore failed dialog.
 */
using System.Collections.Generic;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;
using _GUI._Daikon.Popup;
using Assets._Manager;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public class PageBuyRestore : PageOneButton
    {
        public static PageBuyRestore instance;

        public dfButton RestoreButton;

        protected override void BindPurchasingEvents()
        {
            UserProfile.OnHeroesRecieve += OnHeroesRecieve;
            Inventory.OnUserItemsRecieve += OnUserItemsRecieve;
        }

        protected override void UnbindPurchasingEvents(bool success)
        {
            UserProfile.OnHeroesRecieve -= OnHeroesRecieve;
            Inventory.OnUserItemsRecieve -= OnUserItemsRecieve;
        }


        public void Init()
        {
            Control.Show();
        }

        /// <summary>
        /// A click during a running restore does nothing.
        /// </summary>
        public override void FirstButton_Click(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (!InAppPurchaseManager.instance.IsRestoringItems)
            {
                ShowDialogRestore();
            }
        }

        /// <summary>
        /// The loading dialog is shown before PurchasingStarted and Restore, so it is already up
        /// when the first progress callback replaces it.
        /// </summary>
        protected void ShowDialogRestore()
        {
            ShowRestoring();
            PurchasingStarted();
            InAppPurchaseManager.instance.Restore(
                ShowRestoreResultDialog,
                UpdateRestoring);
        }


        static void ShowRestoring()
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.RESTORING), UIDialog.DialogType.LOADING, true);
        }


        static void UpdateRestoring(int todo, int all)
        {
            UIDialog.instance.Show(
                LanguageManager.GetLocalizedString(LocalizationKey.RESTORED)
                + " " + string.Format(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_X_OF_Y), all - todo, all),
                                   UIDialog.DialogType.LOADING, true);
        }


        /// <summary>
        /// Any non-null result object counts as success; only null routes the message to the
        /// failure handler.
        /// </summary>
        void ShowRestoreResultDialog(object success, string message)
        {
            if (success != null)
            {
                OnPurchaseResultDialogSuccess(message);
            }
            else
            {
                OnPurchaseResultDialogFailed(message);
            }
        }

        protected override void OnPurchaseResultDialogSuccess(string message)
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_REFRESHING_HEROES),
                                   UIDialog.DialogType.LOADING, true);

            ServiceManager.OutGameUserProfile.RefreshHeroes();
        }

        /// <summary>
        /// This is a plain OK dialog with only the localized text; the error message passed in is
        /// not shown.
        /// </summary>
        protected override void OnPurchaseResultDialogFailed(string error)
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.RESTORE_FAILED), UIDialog.DialogType.OK, true);
        }

        void OnHeroesRecieve(List<HeroUserData> heroUserDatas)
        {
            if (heroUserDatas == null)
            {
                // On a failed hero refresh the dialog gets three callbacks: none for the first
                // slot, a retry that refreshes heroes again, and one that ends purchasing.
                UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.RESTORE_FAILED), UIDialog.DialogType.OK_RETRY,
                                       new UIDialog.OnButtonClick[] { null
                                       , () =>
                                       {
                                           UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_REFRESHING_HEROES),
                                               UIDialog.DialogType.LOADING, true);
                                           ServiceManager.OutGameUserProfile.RefreshHeroes();
                                       }, () =>
                                       {
                                           PurchasingEnded(false);
                                       } }, true);
                return;
            }
            
            // If the page was hidden in the meantime, the chain stops and purchasing ends without
            // a dialog.
            if (!Control.IsVisible)
            {
                PurchasingEnded(false);
                return;
            }

            OnRestoreHeroesSuccess();
        }

        /// <summary>
        /// This is the second stage of the restore: the inventory is reloaded only after heroes
        /// have come back.
        /// </summary>
        void OnRestoreHeroesSuccess()
        {
            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.SHOP_REFRESHING_ITEMS),
                                   UIDialog.DialogType.LOADING, true);
            ServiceManager.OutGameUserProfile.Inventory.RefreshInventory(false, true);
        }

        void OnUserItemsRecieve(List<Item> items, List<Item> list)
        {
            if (!Control.IsVisible)
            {
                PurchasingEnded(false);
                return;
            }


            UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.RESTORE_SUCCESS), UIDialog.DialogType.OK, true);

            // The success path also ends purchasing with false.
            PurchasingEnded(false);
        }
    }
}
