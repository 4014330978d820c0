/*
 * Menu offering the tutorial or normal play. Either choice stores "TutorialShown" as 1 in plain
 * PlayerPrefs and saves it. The tutorial path enables tutorial mode and sets up a solo match. It
 * configures the local player, map and draft, starts loading, then watches state changes to switch
 * tutorial mode off on the return to the main menu. A static instance is set in Awake and cleared
 * in OnDestroy.
 */
using Assets._Others.Tools;
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.HUD;
using _GUI._Daikon.Popup;

namespace _GUI._Daikon.Menu
{    
    public class UITutorial : UIMenu
    {
        public dfButton beginnerButton;
        public dfButton veteranButton;

        public static UITutorial instance;

        protected override void Awake()
        {
            base.Awake();
            instance = this;
        }

        private void OnDestroy()
        {
            instance = null;
        }

        #region Show / Hide
        public override void Show()
        {
            base.Show();
            FocusTutorialButton();
        }

        private void SavePrefs()
        {
            GalmetecPrefs.SetInt("TutorialShown", 1, ContainerType.Prefs);
            GalmetecPrefs.Save();
        }

        /// <summary>
        /// Only pad input gets an initial focus; mouse and touch leave focus unset.
        /// </summary>
        public void FocusTutorialButton()
        {
            if (InputManager.InputType == InputType.Pad)
            {
                beginnerButton.Focus();
            }
        }
        #endregion

        #region Event Handlers
        public void OnTutorialClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            SavePrefs();

            PlayTutorial();
        }

        public void OnPlayClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // Skips the tutorial: drops the tutorial popup reference and goes straight to the main
            // menu.
            SavePrefs();
            UITutorialPopup.ClearTutorialReference();
            GameStateManager.GoToState(GameStateType.MainMenu, false);
        }
        #endregion

        public void PlayTutorial()
        {
            Debug.Log("Creating Tutorial Match");

            // Selects the Heroes entry whose entityName becomes the local character name.
            int index = 10;

            Singleton<TutorialManager>.instance.ClearAndEnableTutorialMode();
            Singleton<NetworkManager>.instance.IsSoloMode = true;
            
            Singleton<NetworkManager>.instance.LocalPlayer.Name = Singleton<Assets._Manager.PlayerManager>.instance.PlayerName;
            Singleton<NetworkManager>.instance.LocalPlayer.Team = Assets._Client.Team.West;
            Singleton<NetworkManager>.instance.LocalPlayer.SlotNumber = 1;
            Singleton<NetworkManager>.instance.LocalPlayer.HeroID = 10;
            Singleton<NetworkManager>.instance.LocalPlayer.CharacterName = PersistentSingleton<InitDataManager>.instance.Heroes[index].entityName;
            RoomLobbyLogic.Initialize();
            
            PersistentSingleton<GUIManager>.instance.SelectedMap = "Arena CP";
            PersistentSingleton<GUIManager>.instance.SelectedMapType = MapType.Map3x3;
            PersistentSingleton<GUIManager>.instance.SelectedDraftType = DraftType.AllPick;

            RoomLobbyLogic.instance.StartLoadGame();

            // Removing before adding keeps a single subscription even if PlayTutorial runs more
            // than once.
            PersistentSingleton<GameStateManager>.instance.onStateChange -= new OnGameStateChange(OnStateChange);
            PersistentSingleton<GameStateManager>.instance.onStateChange += new OnGameStateChange(OnStateChange);
        }

        #region OnStateChange
        
        /// <summary>
        /// Runs on the move to the main menu from either the match summary or the loading menu. It
        /// turns tutorial mode off and unsubscribes itself, so it acts once per PlayTutorial call.
        /// </summary>
        private void OnStateChange(GameStateType before, GameStateType after)
        {
            if ((before == GameStateType.MatchSummary && after == GameStateType.MainMenu)
                || (before == GameStateType.LoadingMenu && after == GameStateType.MainMenu))
            {
                TutorialManager.IsTutorialModeOn = false;
                PersistentSingleton<GameStateManager>.instance.onStateChange -= new OnGameStateChange(OnStateChange);
            }
        }

        #endregion

        #region Quit Game

        /// <summary>
        /// Opens the quit prompt only while this menu is visible and no popup is already shown. Yes
        /// quits the application, and the second button has no handler.
        /// </summary>
        public void ToggleQuitGame()
        {
            if (IsVisible && !UIPopup.instance.IsVisible)
            {
                UIDialog.OnButtonClick[] onButtonClick = { OnYesClick, null };
                UIPopup.instance.Show(UIPopup.PopupType.DO_YOU_WANT_TO_QUIT, onButtonClick, FocusTutorialButton, false, false);
            }
        }

        public void OnYesClick()
        {
            Application.Quit();
        }

        #endregion

    }
}
