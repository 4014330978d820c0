/*
 * Shows the seven-day login reward popup once for each newly granted reward and animates the
 * reagent counter up to its new total. Check is the entry point. When online and the profile
 * reports a new reward, it calls Show, which rebuilds the seven cards and keeps the highlighted
 * one in currentDay. Show then sets the counter to the header total minus that day's reagents.
 * OnClaim raises DailyClaimed, tweens the counter back to the header total and hides the menu, and
 * Hide clears the cards. The static instance and the input-type subscription last until
 * DestroyDaily.
 */
using Assets;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using Assets._GUI._Daikon.Menu.DailyReward;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.DailyReward
{
    public class DailyRewardMenu : UIMenu
    {
        #region Members
        public static DailyRewardMenu instance;
        public GameObject DailyRewardItem;
        public dfScrollPanel ScrollPanel;
        public ProgressBarPanel ProgressBar;
        public dfTweenFloat Tween;
        public dfLabel ReagentsLabel;
        public dfButton ClaimButton;

        /// <summary>
        /// Indexed by zero-based day, so entry 0 is day 1. RemoveDailyReagents parses the shown
        /// reagent text back to an int, so these strings must stay plain integers.
        /// </summary>
        public static readonly string[] ReagentsReward = new[] { "10", "15", "20", "20", "20", "20", "20" };
        public static readonly string[] GameBonusReward = new[] { "10%", "25%", "50%", "75%", "100%", "125%", "150%" };

        private int ReagentsStartValue;
        private int ReagentsRewardValue;

        private DailyRewardItem currentDay;
        private Transform dailyParent;

        public event Action DailyClaimed;
        #endregion

        #region Unity Awake
        void Awake()
        {
            instance = this;
            InputManager.onInputTypeChanged += OnInputTypeChanged;
        }
        #endregion

        #region Overrides UI Menu implementation
        /// <summary>
        /// The menu reparents and hides itself first; base.Start runs only when a DailyRewardParent
        /// exists in the scene.
        /// </summary>
        protected override void Start()
        {

            ConnectToCommonSkin();
            this.Hide();

            DailyRewardParent daily = FindObjectOfType<DailyRewardParent>();
            if (daily == null)
                return;

            
            base.Start();
        }

        public override void Hide()
        {
            base.Hide();
            // Cards are recreated on every Show, so clearing them here keeps them from piling up.
            ScrollPanel.Clear();
        }
        #endregion

        void ConnectToCommonSkin()
        {
            // With no DailyRewardParent in the scene the menu keeps its current parent, and the
            // null check in Start then skips base.Start.
            DailyRewardParent daily = FindObjectOfType<DailyRewardParent>();
            if (daily == null)
                return;
            dailyParent = daily.transform;

            gameObject.transform.parent = dailyParent;

            gameObject.GetComponent<dfControl>().RelativePosition = (Vector3)Vector2.zero;
        }

        #region UI Daily Reward methods implementation
        public override void Show()
        {
            base.Show();
            CreateItems(ServiceManager.OutGameUserProfile.ConsecutiveLogins);
            // This must follow CreateItems, which sets currentDay from the highlighted card.
            RemoveDailyReagents();

            if (InputManager.InputType == InputType.Pad)
                FocusClaimButton();
        }

        public void FocusClaimButton()
        {
            // While the menu is visible, moves pad focus from the news menu's play button to
            // Claim.
            if (IsVisible)
            {
                if(UINewsMenu.instance != null)
                    UINewsMenu.instance.PlayButton.Unfocus();

                ClaimButton.Focus();
            }
        }

        void OnInputTypeChanged(InputType type)
        {
            if (type == InputType.Pad)
                FocusClaimButton();
            else
                ClaimButton.Unfocus();
        }

        void RemoveDailyReagents()
        {
            // With a header total of 50 and a day reward of 20, the label starts at 30.
            ReagentsRewardValue = int.Parse(currentDay.ReagentsValue.Text);
            ReagentsStartValue = int.Parse(UIHeader.instance.GetCalculatedReagents());
            ReagentsLabel.Text = (ReagentsStartValue - ReagentsRewardValue).ToString();
        }

        void ScheduleNotifications()
        {
            NotificationManager.instance.CancelLocalNotifications();
            // Used as a zero-based index, ConsecutiveLogins picks the next day's pair: 3 logins
            // gives index 3, which is "20" and "75%". Clamping to 6 keeps day 7 and later on the
            // last entry.
            var day = Mathf.Clamp(ServiceManager.OutGameUserProfile.ConsecutiveLogins, 1, 6);
            NotificationManager.instance.ScheduleDailyNotification(ReagentsReward[day], GameBonusReward[day]);
            NotificationManager.instance.ScheduleWeeklyNotification();
        }

        void CreateItems(int day)
        {
            ScrollPanel.Clear();
            // Card i+1 is highlighted when it equals the login count. The seventh card also covers
            // every count above 7, so 9 logins highlights day 7.
            for (var i = 0; i < 7; i++)
                CreateItem(ReagentsReward[i], GameBonusReward[i], LanguageManager.GetLocalizedString("DAILY_DAY" + (i + 1 > 7 ? 7 : i + 1)), i + 1 == 7 ? day >= 7 : day == i + 1, i + 1);
            // One seventh per day plus a small margin: 3 logins gives 3/7 + 0.015 ≈ 0.44. SetValue
            // clamps 7 or more logins to a full bar.
            ProgressBar.SetValue((float)day / 7 + 0.015f);
        }

        void CreateItem(string reagents, string gameBonus, string day, bool highlight, int dayNumber)
        {
            var item = ScrollPanel.AddPrefab(DailyRewardItem).GetComponent<DailyRewardItem>();
            item.Init(reagents, gameBonus, day, highlight, dayNumber);
            
            if (highlight) currentDay = item;
        }

        public void Check()
        {
            if (NetworkManager.isOfflineMode)
                return;

            // Clearing the flag means each granted reward opens the menu once. The claim time is
            // then stored in UTC, and the reminders are rescheduled from now.
            if (ServiceManager.OutGameUserProfile.NewRewardGranted)
            {
                Show();
                ServiceManager.OutGameUserProfile.NewRewardGranted = false;
                PlayerPrefsRewardTime = System.DateTime.UtcNow;

                ScheduleNotifications();
            }
        }

        /// <summary>
        /// Written with DateTime.ToString and read back with Convert.ToDateTime. A missing key or
        /// any parse failure gives DateTime.MinValue.
        /// </summary>
        public DateTime PlayerPrefsRewardTime
        {
            get
            {
                try
                {
                    DateTime time = DateTime.MinValue;
                    if (PlayerPrefs.HasKey("LastDailyRewardAt"))
                        time = Convert.ToDateTime(PlayerPrefs.GetString("LastDailyRewardAt"));

                    return time;
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                PlayerPrefs.SetString("LastDailyRewardAt", value.ToString());
                PlayerPrefs.Save();
            }
        }

        public void OnClaim(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (DailyClaimed != null) DailyClaimed();
            
            var reagents = new List<Reagent>();
            foreach(var name in Enum.GetNames(typeof(Galmetec.ServerEngine.Client.Model.ReagentType)))
            {
                var reagent = new Reagent();
                reagent.Type = name;
                reagents.Add(reagent);
            }

            TweenReagents(); 
            Hide();
            UINewsMenu.instance.FocusPlayButton();
        }

        void TweenReagents()
        {
            var t = Tween;
            t.Length = 1;
            t.TweenValueChanged += TweenValueChanged;
            t.Play();
        }

        void TweenValueChanged(float f)
        {
            // With a start of 50 and a reward of 20, f = 0 shows 30 and f = 0.5 shows 40. At f = 1
            // the label is set to exactly the start value.
            ReagentsLabel.Text = (ReagentsStartValue + (int)(ReagentsRewardValue * f) - ReagentsRewardValue).ToString();
            if (f == 1) ReagentsLabel.Text = ReagentsStartValue.ToString();
        }

        public void DestroyDaily()
        {
            // Clears the static reference and detaches from the static input event before
            // destroying, so that event stops calling this menu.
            instance = null;
            InputManager.onInputTypeChanged -= OnInputTypeChanged;
            Destroy(gameObject);
        }
        #endregion
    }
}
