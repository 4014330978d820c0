/*
 * Login menu with a mobile name panel: Awake registers the static instance and prefills a random
 * player name, OK passes a non-empty name to the LoginState cached in Initialize, and quitting
 * asks for confirmation through a popup. Focus on the OK button is set one frame late, both when
 * the panel shows and after the quit popup closes.
 */
using System.Collections;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;
using UnityEngine;

namespace _GUI._Daikon.Menu
{
    public class UILogin : UIMenu
    {
        public static UILogin instance;

        public dfPanel panelMobile;
        public dfTextbox textFieldUsernameMobile;
        public dfButton buttonOK;

        private string _username;
        private string _udid;
        private LoginState _loginState;
        private bool textReset = false;


        protected override void Awake()
        {
            base.Awake();
            instance = this;

            // Integer Random.Range excludes the upper bound and the format pads to seven digits,
            // so 9999 gives Player0009999; the handler is hooked afterwards, so this prefill
            // doesn't count as an edit.
            textFieldUsernameMobile.Text = "Player" + Random.Range(9999, 9999999).ToString("0000000");
            textFieldUsernameMobile.SelectionBackgroundColor = new Color(0, 0, 0, 0);
            textFieldUsernameMobile.TextChanged += TextFieldUsernameMobileOnTextChanged;
        }

        /// <summary>
        /// The selection highlight stays transparent until the first edit, then turns faint white;
        /// textReset makes this happen only once.
        /// </summary>
        private void TextFieldUsernameMobileOnTextChanged(dfControl control, string value)
        {
            if (!textReset)
            {
                textReset = true;
                textFieldUsernameMobile.SelectionBackgroundColor = new Color(1, 1, 1, 0.2f);
            }
        }

        void OnDestroy()
        {
            instance = null;
            textFieldUsernameMobile.TextChanged -= TextFieldUsernameMobileOnTextChanged;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Null when the menu's game state isn't a LoginState.
            _loginState = this.GameState as LoginState;
        }

        public void ShowPanelMobile()
        {
            this.panelMobile.Show();
            this.FocusButtonOK();
        }

        private void FocusButtonOK()
        {
            StartCoroutine(this.FocusControl(buttonOK));
        }


        private IEnumerator FocusControl(dfControl control)
        {
            yield return new WaitForEndOfFrame();
            control.Focus();
        }

        public override void Hide()
        {
            panelMobile.Hide();
            base.Hide();
        }
        public void OnOK(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (textFieldUsernameMobile.Text.IsEmptyOrNull())
            {
                return;
            }
            _loginState.SetPlayerName(textFieldUsernameMobile.Text);
        }

        public void OnEULAClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Application.OpenURL(@"http://game.example/eula/android");
        }

        public void ToggleQuitGame()
        {
            // Only while this menu is visible and no popup is open; Yes quits, and the second
            // button has no handler.
            if (IsVisible && !UIPopup.instance.IsVisible)
            {
                UIDialog.OnButtonClick[] onButtonClicks = {OnYesClick, null};
                UIPopup.instance.Show(UIPopup.PopupType.DO_YOU_WANT_TO_QUIT, onButtonClicks, (UIDialog.OnDialogHide) this.FocusButtonOK);
            }
        }

        public void OnYesClick()
        {
            Application.Quit();
        }


    }
}
