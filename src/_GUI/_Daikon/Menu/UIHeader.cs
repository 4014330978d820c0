/*
 * Drives the top bar of the out-game menus, which switches between a player panel and a
 * matchmaking panel. The player panel shows name, level, XP progress, avatar, rank borders and an
 * average reagent count. Static profile, reagent and avatar events hooked in Awake keep these
 * current until OnDestroy unhooks them. The matchmaking panel shows a status line and an ETA.
 * SwitchType subscribes to status updates, Update counts waitTime down once a second, and
 * OnStatusUpdate rewrites both labels. Show and Hide follow the root control's visibility and
 * carry the mini friends menu along.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets._Manager;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using MatchmakingClient;
using QuickgameData;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu.Play;
using UnityEngine;

// ReSharper disable CheckNamespace

namespace _GUI._Daikon.Menu
{
    public class UIHeader : UIElement
    {
        #region Members
        public static UIHeader instance;

        public UIHeaderType CurrentType;

        public UIMenuNavigation navigation;

        public dfPanel panelPlayer;
        public dfPanel panelMatchmaking;
        
        public dfLabel WinsLabel;
        public dfLabel GamesLabel;
        public dfLabel PlayerNameLabel;
        public dfLabel PlayerLevelLabel;
        public dfTextureSprite PlayerAvatar;
        public dfProgressBar PlayerXPProgressBar;
        public dfLabel resourceMain;
        public dfLabel labelText;
        private string labelETA;
        public dfLabel labelETAText;
        public dfControl SelectedAvatarOverlay;
        public dfControl AccountButton;
        public dfButton CancelMatchmakingButton;

        public string BronzeProgressBarTexture = "BarBronze";
        public string SilverProgressBarTexture = "BarSilver";
        public string GoldenProgressBarTexture = "BarGold";
        public string NormalProgressBarTexture = "avatar-area-bar-background";
        
        public dfControl NormalBorders;
        public dfControl BronzeBorders;
        public dfControl SilverBorders;
        public dfControl GoldenBorders;

        private float waitTime;
        private QuickgameStatus mmStatus;
        private float timeleft = 1f;
        private UIMiniFriendsMenu miniFriendsMenu;
        private RankType currentBorderType;
        #endregion

        #region Base Class Implementation
        protected override void Awake()
        {
            base.Awake();
            instance = this;
            Galmetec.ServerEngine.Client.Model.UserProfile.OnReagentsChange += OnReagentsChange;
            AccountButton.MouseDown += OnMouseDown;
            AccountButton.MouseUp += OnMouseUp;
            
            // ServiceManager may not exist yet, so the profile hook is conditional; OnDestroy
            // checks again before removing it.
            if (PersistentSingleton<ServiceManager>.instance != null)
                PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve += UserProfileReceived;

            AvatarManager.onAvatarChange += SetCurrentAvatar;
        }

        #region Event Handlers
        void OnMouseUp(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            SelectedAvatarOverlay.Hide();
        }

        void OnMouseDown(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            SelectedAvatarOverlay.Show();
        }

        private void OnReagentsChange(int count)
        {
            RefreshReagentsValue();
        }

        /// <summary>
        /// Every static or singleton event hooked in Awake or SwitchType is removed here, so a
        /// destroyed header gets no callbacks.
        /// </summary>
        private void OnDestroy()
        {
            instance = null;
            Galmetec.ServerEngine.Client.Model.UserProfile.OnReagentsChange -= OnReagentsChange;
            if (PersistentSingleton<ServiceManager>.instance != null)
                PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve -= UserProfileReceived;
            AvatarManager.onAvatarChange -= SetCurrentAvatar;

            QuickGameClient.Instance.OnStatusUpdate -= OnStatusUpdate;
            if (CancelMatchmakingButton != null)
                CancelMatchmakingButton.MouseDown -= CancelMatchmakingButtonOnClick;

            AccountButton.MouseDown -= OnMouseDown;
            AccountButton.MouseUp -= OnMouseUp;
        }

        #endregion

        #endregion

        #region Header swapping (player <--> mm)
        /// <summary>
        /// Change header type
        /// </summary>
        /// <param name="type"></param>
        public void SwitchType(UIHeaderType type)
        {
            // The header is always shown first. Then one panel is shown, the other hidden, and the
            // type recorded for Update.
            this.Show();
            switch (type)
            {
                case UIHeaderType.Player:
                    panelPlayer.Show();
                    panelMatchmaking.Hide();
                    navigation.BackButton.Show();

                    // Player mode drops the status hook so the matchmaking labels stop changing.
                    // Removing a handler that was never added does nothing.
                    QuickGameClient.Instance.OnStatusUpdate -= OnStatusUpdate;
                    CancelMatchmakingButton.MouseDown -= CancelMatchmakingButtonOnClick;

                    if (UIMiniFriendsMenu.instance != null)
                        UIMiniFriendsMenu.instance.Enable();
                    
                    break;
                case UIHeaderType.Matchmaking:
                    // Matchmaking mode resets the countdown and writes the searching labels
                    // immediately. It then subscribes so server updates take over.
                    labelETA = "--:--";
                    waitTime = 0f;
                    navigation.BackButton.Hide();

                    panelMatchmaking.Show();
                    panelPlayer.Hide();

                    OnStatusUpdate(QuickgameStatus.PoolSearch, (int)waitTime);
                    QuickGameClient.Instance.OnStatusUpdate += OnStatusUpdate;
                    CancelMatchmakingButton.MouseDown += CancelMatchmakingButtonOnClick;
                    
                    if (UIMiniFriendsMenu.instance != null)
                        UIMiniFriendsMenu.instance.Disable();
                    break;
            }
            CurrentType = type;
        }

        protected override void Start()
        {
            base.Start();

            // Root visibility events route to Show and Hide, so the mini friends menu and borders
            // follow the header.
            Control.ControlShown += HandleControlShown;
            Control.ControlHidden += HandleControlHidden;

            if (miniFriendsMenu == null)
            {
                miniFriendsMenu = FindObjectOfType<UIMiniFriendsMenu>();
            }

            if (miniFriendsMenu != null)
            {
                miniFriendsMenu.Init();
            }
        }

        /// <summary>
        /// Records the rank and shows only its border set. Any rank other than Bronze, Silver or
        /// Gold uses the normal set.
        /// </summary>
        void SetupBorders(RankType borderType)
        {
            currentBorderType = borderType;
            HideBorders();
            switch (borderType)
            {
                case RankType.Bronze:
                    SetupBorders(BronzeBorders, BronzeProgressBarTexture);
                    break;
                case RankType.Silver:
                    SetupBorders(SilverBorders, SilverProgressBarTexture);
                    break;
                case RankType.Gold:
                    SetupBorders(GoldenBorders, GoldenProgressBarTexture);
                    break;

                default:
                    SetupBorders(NormalBorders, NormalProgressBarTexture);
                    break;
            }
        }

        private void SetupBorders(dfControl parentBorders, string borderSpriteName)
        {
            // The XP bar and avatar are moved into the chosen container, not copied. The bar goes
            // to ZOrder 0, and the avatar gets the second-highest ZOrder among that container's
            // controls.
            PlayerXPProgressBar.Parent.RemoveControl(PlayerXPProgressBar, false);
            parentBorders.AddControl(PlayerXPProgressBar);
            PlayerXPProgressBar.BackgroundSprite = borderSpriteName;
            PlayerXPProgressBar.ZOrder = 0;
            PlayerXPProgressBar.PerformLayout();

            PlayerAvatar.Parent.RemoveControl(PlayerAvatar, false);
            parentBorders.AddControl(PlayerAvatar);
            PlayerAvatar.ZOrder = parentBorders.Controls.Count - 2;

            parentBorders.Show();
        }

        private void HideBorders()
        {
            NormalBorders.Hide();
            BronzeBorders.Hide();
            SilverBorders.Hide();
            GoldenBorders.Hide();
        }

        private void HandleControlHidden(dfControl control, bool value)
        {
            Hide();
        }

        private void HandleControlShown(dfControl control, bool value)
        {
            Show();
        }

        public override void Show()
        {
            base.Show();

            // Borders are refreshed only when a mini friends menu was found and InitDataManager
            // exists.
            if (miniFriendsMenu != null)
            {
                miniFriendsMenu.Show();
                if (PersistentSingleton<InitDataManager>.instance != null)
                {
                    SetupBorders(PersistentSingleton<InitDataManager>.instance.GetCurrentRankType());
                }
            }
        }

        public override void Hide()
        {
            if (miniFriendsMenu != null)
            {
                miniFriendsMenu.Hide();
            }

            base.Hide();
        }
        #endregion

        #region Init
        public void Init()
        {
            // CalculateExpStats returns early without a profile, which leaves only the name set.
            PlayerNameLabel.Text = PlayerAccount.PlayerName;
            CalculateExpStats();
        }
        #endregion

        /// <summary>
        /// A new profile recalculates level, XP, avatar and reagents.
        /// </summary>
        private void UserProfileReceived(UserProfile obj)
        {
            CalculateExpStats();
        }

        #region Matchmaking methods
        public void CancelMatchmakingButtonOnClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // Bound to MouseDown only while the header is in matchmaking mode.
            UIPlayMenu.instance.ExitMatchmaking(true);
        }

        private void OnStatusUpdate(QuickgameStatus code, int waitTimeInSeconds)
        {
            mmStatus = code;
            // Server times within a second of the local countdown are ignored, so neither Update's
            // per-frame calls nor small server jitter reset it.
            if (Math.Abs(waitTime - waitTimeInSeconds) >= 1)
            {
                waitTime = waitTimeInSeconds;
            }
            if (code == QuickgameStatus.PoolSearch)
            {
                labelText.Text = LanguageManager.GetLocalizedString(LocalizationKey.MENU_MATCHMAKING_SEARCHING);
                labelETAText.Text = LanguageManager.GetLocalizedString(LocalizationKey.MENU_MATCHMAKING_ETA) + " " + labelETA;
            }
            else if (code == QuickgameStatus.WaitForOpponent && waitTimeInSeconds < 0)
            {
                labelText.Text = LanguageManager.GetLocalizedString(LocalizationKey.MENU_MATCHMAKING_WAITING);
                labelETAText.Text = LanguageManager.GetLocalizedString(LocalizationKey.MENU_MATCHMAKING_WAITING_TIME) + " " + labelETA;
            }
            else if (code == QuickgameStatus.WaitForOpponent)
            {
                labelText.Text = LanguageManager.GetLocalizedString(LocalizationKey.MENU_MATCHMAKING_EXTENDING);
                labelETAText.Text = LanguageManager.GetLocalizedString(LocalizationKey.MENU_MATCHMAKING_ETA) + " " + labelETA;
            }
            else if (code == QuickgameStatus.ServerFull)
            {
                labelText.Text = LanguageManager.GetLocalizedString(LocalizationKey.MENU_MATCHMAKING_SERVER_FULL);
                labelETAText.Text = LanguageManager.GetLocalizedString(LocalizationKey.MENU_MATCHMAKING_QUEUE) + " " + labelETA;
            }
        #endregion
        }

        private void SetCurrentAvatar()
        {
            // Runs on avatar change events and from CalculateExpStats.
            PlayerAvatar.Texture = AvatarManager.instance.CurrentAvatar.Texture;
        }

        public void CalculateExpStats()
        {
            if (ServiceManager.OutGameUserProfile == null)
                return;

            PlayerNameLabel.Text = PlayerAccount.PlayerName;
            PlayerLevelLabel.Text = (ServiceManager.OutGameUserProfile.AccountLevel).ToString();

            // The bar shows progress within the current level. If this level needs 100 XP, the
            // next needs 300 and the player has 200, the value is (200 − 100) / (300 − 100) = 0.5.
            float xpReqNextLvl = Galmetec.ServerEngine.Client.Model.UserProfile.GetAccountLevelExpRequired(ServiceManager.OutGameUserProfile.AccountLevel + 1);
            float xpReqCurrLvl = Galmetec.ServerEngine.Client.Model.UserProfile.GetAccountLevelExpRequired(ServiceManager.OutGameUserProfile.AccountLevel);
            float currentXP = ServiceManager.OutGameUserProfile.GetCurrentAccountExperience();

            PlayerXPProgressBar.Value = (currentXP - xpReqCurrLvl) / (xpReqNextLvl - xpReqCurrLvl);

            SetCurrentAvatar();

            // Without reagents, the reagent label is left unchanged while the rest still updates.
            if (ServiceManager.OutGameUserProfile.Reagents == null)
                return;

            RefreshReagentsValue();
        }

        public string GetCalculatedReagents()
        {
            // Averages quantity over all reagent types and rounds down. For example, 10, 15 and 21
            // give 15.33, shown as "15". DailyRewardMenu parses this text as an int.
            float total = 0;
            foreach (var reagent in ServiceManager.OutGameUserProfile.Reagents)
            {
                total += reagent.Quantity;
            }
            total /= ServiceManager.OutGameUserProfile.Reagents.Count;

            return ((int)Math.Floor(total)).ToString();
        }

        private void RefreshReagentsValue()
        {
            if (resourceMain != null)
                resourceMain.Text = GetCalculatedReagents();
        }

        /// <summary>
        /// Substract reagents from the player
        /// </summary>
        /// <param name="reagents"></param>
        public void SubstractReagents(List<Reagent> reagents)
        {
            // Matches by ReagentType and skips types the player lacks, then refreshes the label
            // once.
            foreach (Reagent r in reagents)
            {
                var playerReagent = ServiceManager.OutGameUserProfile.Reagents.FirstOrDefault(a => a.ReagentType == r.ReagentType);

                if (playerReagent != null)
                    playerReagent.Quantity = playerReagent.Quantity - r.Quantity;
            }

            RefreshReagentsValue();
        }

        public void SubstractReagents(int quantity)
        {
            // Takes the same amount from every type, so the shown average drops by exactly that
            // amount.
            foreach (Reagent r in ServiceManager.OutGameUserProfile.Reagents)
            {
                r.Quantity -= quantity;
            }
            RefreshReagentsValue();
        }

        private void SetTotalMatches(int matchCount)
        {
            GamesLabel.Text = matchCount.ToString();
        }

        private void SetWins(int totalWins)
        {
            WinsLabel.Text = totalWins.ToString();
        }

        void Update()
        {
            if (CurrentType == UIHeaderType.Matchmaking)
            {
                // While the server is full, the ETA shows the raw waitTime and the countdown
                // pauses.
                if (mmStatus == QuickgameStatus.ServerFull)
                {
                    labelETA = waitTime.ToString();
                    return;
                }
                else
                {
                    // Once per second of frame time, waitTime drops by one and is shown as mm:ss
                    // of its absolute value, so 125 becomes 124, shown as "02:04". Below zero the
                    // text counts up, so -6 shows "00:06", except during PoolSearch, which shows
                    // "--:--".
                    timeleft -= Time.deltaTime;
                    if (timeleft <= 0f)
                    {
                        waitTime--;
                        int tempWaitTime;
                        string eta;
                        tempWaitTime = (int)Math.Abs(waitTime);

                        if (mmStatus == QuickgameStatus.PoolSearch && waitTime < 0)
                            eta = "--:--";
                        else
                            eta = (tempWaitTime / 60).ToString("00") + ":" + (tempWaitTime % 60).ToString("00");

                        labelETA = eta;
                        timeleft = 1f;
                    }
                }
            }

            // Runs every frame, outside the matchmaking check too, and rewrites the labels from
            // the last stored status and waitTime.
            OnStatusUpdate(mmStatus, (int)waitTime);
        }
    }
}
