/*
 * Shop page where the player types a redeem code and sends it to the server. Each text change
 * converts the input to upper case with dashes after every fourth character, and enables the
 * button only for 16 letters or digits. Clicking sends the dash-free code. The numeric status in
 * the callback either maps to a localized failure message or, on success, starts a refresh chain
 * of reagents, then heroes, then inventory, whose last step shows the success dialog and ends
 * purchasing. Localized texts are loaded once in Start.
 */
using System;
using System.Text.RegularExpressions;
using _GUI._Daikon.Popup;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;
using Assets._Manager;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public class PageReedemCode : PageOneButton
    {
        public dfButton Reedem;
        public dfTextbox Textbox;

        string authorizating;
        string reedemSuccess;
        string reedemFailed;
        string refreshing;
        string invalidCode;
        string expiredCode;
        string usedCode;
        string someItemsAlreadyUsed;
        string serverError;
        string unexpectedError;

        /// <summary>
        /// Placeholder of 16 X characters plus three dashes, shown when the button becomes visible
        /// and cleared when the textbox gains focus.
        /// </summary>
        string defaultCode = "XXXX-XXXX-XXXX-XXXX";

        void LoadMultiLang()
        {
            authorizating = LanguageManager.GetLocalizedString(LocalizationKey.AUTHORIZATING_CODE);
            reedemSuccess = LanguageManager.GetLocalizedString(LocalizationKey.REEDEM_CODE_SUCCESS);
            reedemFailed = LanguageManager.GetLocalizedString(LocalizationKey.REEDEM_CODE_FAILED);
            // The refreshing text is the success text plus the refreshing text on a new line,
            // because it is shown while the post-redeem refresh runs.
            refreshing = reedemSuccess + "\n" + LanguageManager.GetLocalizedString(LocalizationKey.SHOP_REFRESHING);
            invalidCode = LanguageManager.GetLocalizedString(LocalizationKey.REEDEM_CODE_INVALID);
            expiredCode = LanguageManager.GetLocalizedString(LocalizationKey.REEDEM_CODE_EXPIRED);
            usedCode = LanguageManager.GetLocalizedString(LocalizationKey.REEDEM_CODE_USED);
            someItemsAlreadyUsed = LanguageManager.GetLocalizedString(LocalizationKey.REEDEM_CODE_SOME_ITEMS_ALREADY_USED);
            serverError = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CRITICAL_SERVER_ERROR);
            unexpectedError = LanguageManager.GetLocalizedString(LocalizationKey.UNEXPECTED_ERROR);
        }

        protected override void Start()
        {
            base.Start();
            LoadMultiLang();
            Reedem.IsVisibleChanged += Reedem_IsVisibleChanged;
        }

        protected override void BindPurchasingEvents()
        {
            UserProfile.OnReagentsChange += OnReagentsUpdated;
            UserProfile.OnHeroesRecieve += OnHeroesRecieve;
            Inventory.OnUserItemsRecieve += OnUserItemsRecieve;
        }

        protected override void UnbindPurchasingEvents(bool success)
        {
            UserProfile.OnReagentsChange -= OnReagentsUpdated;
            UserProfile.OnHeroesRecieve -= OnHeroesRecieve;
            Inventory.OnUserItemsRecieve -= OnUserItemsRecieve;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Reedem.IsVisibleChanged -= Reedem_IsVisibleChanged;
        }

        /// <summary>
        /// Each time the button becomes visible, the textbox is reset to the placeholder and run
        /// through OnTextChanged so the button state matches the new text.
        /// </summary>
        void Reedem_IsVisibleChanged(dfControl control, bool value)
        {
            if (value)
            {
                Textbox.Text = defaultCode;
                OnTextChanged(control, Textbox.Text);
            }
        }

        public void OnEnterFocusTextbox(dfControl control, dfFocusEventArgs args)
        {
            if (Textbox.Text == defaultCode)
            {
                Textbox.Text = string.Empty;
            }
        }


        /// <summary>
        /// Dashes are removed before checking, so typed and inserted dashes do not count. For
        /// example, "abcd1234" becomes "ABCD1234", fails the 16-character test, is written back as
        /// "ABCD-1234", and the button stays disabled.
        /// </summary>
        public void OnTextChanged(dfControl control, string value)
        {
            string code = value.ToUpper();
            code = code.Replace("-", string.Empty);

            if (ContainsWrondCharacters(code) || code.Length != 16)
            {
                code = AddDashes(code);
                // The text is rewritten only when it differs, and the cursor moves to the end
                // after each rewrite so typing continues at the tail.
                if (Textbox.Text != code)
                {
                    Textbox.Text = code;
                    Textbox.CursorIndex = Textbox.Text.Length;
                }

                Reedem.Disable();
            }
            else
            {
                code = AddDashes(code);
                Reedem.Enable();
                Textbox.Text = code;
                Textbox.CursorIndex = Textbox.Text.Length;
            }
        }

        bool ContainsWrondCharacters(string value)
        {
            // Matches any character outside the regex word class, plus underscore, which the word
            // class would otherwise allow.
            Regex r = new Regex("[\\W_]");
            return r.IsMatch(value);
        }

        /// <summary>
        /// Insert positions 4, 9 and 14 each account for dashes already inserted:
        /// "ABCDEFGH12345678" becomes "ABCD-EFGH-12345678" and then "ABCD-EFGH-1234-5678". Shorter
        /// codes get only the dashes their length reaches, so "ABCD" stays as it is and "ABCDE"
        /// becomes "ABCD-E".
        /// </summary>
        string AddDashes(string code)
        {
            if (code.Length > 4)
            {
                code = code.Insert(4, "-");
            }
            if (code.Length > 9)
            {
                code = code.Insert(9, "-");
            }
            if (code.Length > 14)
            {
                code = code.Insert(14, "-");
            }

            return code;
        }

        /// <summary>
        /// The server receives the code without dashes, and PurchasingStarted is raised after the
        /// request has been sent.
        /// </summary>
        public override void FirstButton_Click(dfControl control, dfMouseEventArgs mouseEvent)
        {
            string code = Textbox.Text.Replace("-", string.Empty);
            UnityEngine.Debug.Log("Reedeming Code - \"" + code + "\"");

            UIDialog.instance.Show(authorizating, UIDialog.DialogType.LOADING, true);
            PersistentSingleton<ServiceManager>.instance.ReedemCode(code, ReedemCodeCallback);
            PurchasingStarted();
        }

        void ReedemCodeCallback(object obj, AsyncTask task)
        {
            if (obj != null)
            {
                // The result object must be a boxed int, since unboxing any other type throws
                // InvalidCastException. Values outside the listed statuses fall through to the
                // unexpected error message.
                RedeemCodeStatus resultcode = (RedeemCodeStatus) (int) obj;

                switch (resultcode)
                {
                    case RedeemCodeStatus.Success:
                        {
                            OnPurchaseResultDialogSuccess(string.Empty);
                            break;
                        }
                    case RedeemCodeStatus.InvalidCode:
                        {
                            OnPurchaseResultDialogFailed(invalidCode);
                            break;
                        }
                    case RedeemCodeStatus.ExpiredCode:
                        {
                            OnPurchaseResultDialogFailed(expiredCode);
                            break;
                        }
                    case RedeemCodeStatus.AlreadyUsedCode:
                        {
                            OnPurchaseResultDialogFailed(usedCode);
                            break;
                        }
                    case RedeemCodeStatus.SomeItemsAlreadyOwned:
                        {
                            OnPurchaseResultDialogFailed(someItemsAlreadyUsed);
                            break;
                        }
                    case RedeemCodeStatus.ServerError:
                        {
                            OnPurchaseResultDialogFailed(serverError);
                            break;
                        }
                    default:
                        {
                            OnPurchaseResultDialogFailed(unexpectedError);
                            break;
                        }
                }
            }
            else
            {
                // A null result fails with an empty detail, so the dialog shows only the failed
                // text and a blank line.
                OnPurchaseResultDialogFailed(string.Empty);
            }
        }

        /// <summary>
        /// First link of the success chain: reagents are refreshed, then OnReagentsUpdated
        /// refreshes heroes, and OnHeroesRecieve refreshes the inventory.
        /// </summary>
        protected override void OnPurchaseResultDialogSuccess(string message)
        {
            UIDialog.instance.Show(refreshing, UIDialog.DialogType.LOADING, true);

            ServiceManager.OutGameUserProfile.RefreshReagents();
        }

        protected override void OnPurchaseResultDialogFailed(string error)
        {
            UIDialog.instance.Show(reedemFailed + "\n" + error, UIDialog.DialogType.OK, true);
            // Failures end purchasing at once, while success ends it only after the inventory
            // arrives in OnUserItemsRecieve.
            PurchasingEnded(false);
        }

        void OnReagentsUpdated(int obj)
        {
            // Each link of the chain stops if the page is hidden, so the next refresh is not
            // requested.
            if (!Control.IsVisible)
            {
                return;
            }
            ServiceManager.OutGameUserProfile.RefreshHeroes();
        }

        void OnHeroesRecieve(System.Collections.Generic.List<HeroUserData> heroUserDatas)
        {
            if (!Control.IsVisible)
            {
                return;
            }

            RefreshItems();
        }

        void RefreshItems()
        {
            ServiceManager.OutGameUserProfile.Inventory.RefreshInventory(false, true);
        }

        void OnUserItemsRecieve(System.Collections.Generic.List<Item> items, System.Collections.Generic.List<Item> list)
        {
            if (!Control.IsVisible)
            {
                return;
            }
            DisplaySuccess();
            PurchasingEnded(true);

        }

        void DisplaySuccess()
        {
            UIDialog.instance.Show(reedemSuccess, UIDialog.DialogType.OK, true);
        }
    }
}
