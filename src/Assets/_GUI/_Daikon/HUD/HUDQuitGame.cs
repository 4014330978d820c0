/*
 * Shows a quit-confirmation popup and hides itself at start and on No. Yes notifies static onQuit
 * listeners, then asks the GameManager singleton to quit.
 */
using Assets.game;
using System;
using _GUI._Daikon.Popup;
using _GUI._Daikon.HUD;

namespace Assets._GUI._Daikon.HUD
{
    public class HUDQuitGame : HUDElement
    {
        bool inited = false;
        protected override void Start()
        {
            this.Hide();
        }
        public void OnNoClick()
        {
            this.Hide();
        }

        public void OnYesClick()
        {
            if (onQuit != null)
                onQuit();
            // Listeners subscribed to onQuit always run before the quit request is made.
            Singleton<GameManager>.instance.QuitGame();
        }

        public static event System.Action onQuit;

        public override void Show()
        {
            inited = IsVisible;

            base.Show();

            UIDialog.OnButtonClick[] callbacks = {
                OnYesClick,
                OnNoClick
            };
            UIPopup.instance.Show(UIPopup.PopupType.DO_YOU_WANT_TO_QUIT, callbacks, false, false);
        }
    }
}
