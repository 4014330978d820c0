/*
 * Game state for the login screen: entering its GUI hides any popup and opens the login menu, then
 * either moves straight to ConnectingDB when the player account isn't logged in or shows the
 * mobile name panel. SetPlayerName, called from that panel, stores the name and moves to the same
 * state.
 */
using System;
using _GUI._Daikon;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Popup;
using UnityEngine;
using Object = UnityEngine.Object;


    public class LoginState : GameState {

        public bool PlayerNameWasEntered { get; set; }

        public override void EnterLogic()
        {
            base.EnterLogic();
        }

        public override void ExitLogic()
        {
            base.ExitLogic();
        }

        public override void EnterGUI()
        {
            UIPopup.instance.Hide();

            base.EnterGUI();

            UILogin menu = UIMenuManager.GoToMenu(UIMenuType.Login) as UILogin;
           if (!PlayerAccount.IsLoggedIn)
           {
               GameStateManager.GoToState(GameStateType.ConnectingDB);
           }
           else
           {
               menu.ShowPanelMobile();
           }
           
        }

        /// <summary>
        /// Sets the account name and PlayerNameWasEntered before the state switch.
        /// </summary>
        public void SetPlayerName(string username)
        {
            PlayerAccount.PlayerName = username;
            PlayerNameWasEntered = true;
            GameStateManager.GoToState(GameStateType.ConnectingDB);
        }

        public override void ExitGUI()
        {
            base.ExitGUI();
        }

        protected override void RegisterLogicEvents()
        {
        }

        protected override void UnregisterLogicEvents()
        {
        }

        protected override void RegisterGUIEvents()
        {
        }

        protected override void UnregisterGUIEvents()
        {
        }

    }
