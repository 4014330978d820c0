/*
 * Displays the post-match reward popup. It animates experience and crown counters, fills the
 * character, rank and account progress bars with bar-shaped VFX that track them, and shows up to
 * two items, a plunder item and a mysterious chest roll, behind tap-to-reveal panels. Outside code
 * prepares the bars through the Setup*ProgressBar, Set*Level and avatar methods, then calls
 * Show(Reward), which stores the reward, subscribes handlers and starts the bar and counter
 * tweens. Salvaging an item goes through a one-time info popup, a confirm dialog for armor and
 * weapons, a local crown update and a ServiceManager request whose callback edits the user profile
 * inventory. Close unsubscribes handlers, clears item state and effects, and raises the close
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets._Manager;
using Assets._OutGame;
using Assets._Others.Tools;
using Assets.Daikon_Forge.Tweening.Scripts;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;
using UnityEngine;
using MysteriousChest = Galmetec.ServerEngine.Client.Model.MysteriousChest;
using Reward = Galmetec.ServerEngine.Client.Model.Reward;


namespace Assets._GUI._Daikon.Popup
{
    /// <summary>
    /// Other code reaches the live dialog through the static instance field and the static onShow
    /// event, which Show(Reward) raises once the layout is done.
    /// </summary>
    public class UIRewardDialog : UIElement
    {
        /// <summary>
        /// Assigned in Awake and set back to null in OnDestroy, so it is null before the dialog
        /// wakes and after it is destroyed.
        /// </summary>
        public static UIRewardDialog instance;

        public float itemsDelay = 0.5f;
        public float chestDelay = 0.5f;
        public float ProgressBarsFillupTime = 2f;
        private float inventoryExpanderVFXCutoff = 0.068f;
        /// <summary>
        /// Full-bar spark counts. InitProgressEffects overwrites each one with its particle
        /// system's maxParticles when a reward is shown, and the Set*VFXProgress methods scale
        /// particle counts from it.
        /// </summary>
        private int _rankBarMaxSparksCount = 4;
        private int _characterkBarMaxSparksCount= 4;
        private int _accountBarMaxSparksCount= 4;

        public dfLabel RankTextLabel;

        /// <summary>
        /// Becomes true when Show gets a non-null reward and false again in Close; Show with a null
        /// reward leaves it as it was.
        /// </summary>
        public bool RewardRecieved
        {
            get; private set;
        }

        private enum RewardType
        {
            Plunder,
            MysteriousChest
        }

        /// <summary>
        /// Invoked in Close before the dialog hides; OnWindowClosed is invoked last, after the game
        /// object is deactivated and the effects are reset.
        /// </summary>
        public Action onRewardsClosed;

        public GameObject AccountLevelUpVFX;    
        public GameObject RankLevelUpVFX;
        public GameObject CharacterLevelUpVFX;

        public GameObject TopItemGlow;
        public GameObject BottomItemGlow;

        public GameObject TopItemSealBrake;
        public GameObject BottomItemSealBrake;

        public GameObject PlunderVFX;
        public GameObject MysteriousChestVFX;


        public GameObject RankBarVFX;
        public ParticleSystem RankParticles;

        public GameObject AccountBarVFX;
        public ParticleSystem AccountParticles;

        public GameObject CharacterBarVFX;
        public ParticleSystem CharacterParticles;

        public GameObject ExperienceVFX;
        public GameObject CrownsVFX;


        public dfLabel ExperienceLabel;
        public dfLabel CashLabel;

        public dfControl PlunderTapToRevealPanel;
        public dfControl MysteriousChestTapToRevealPanel;

        public dfControl PlunderItemPanel;
        public dfLabel PlunderItemName;
        public dfRichTextLabel PlunderItemDescription;
        public dfTextureSprite PlunderItemTexture;

        public dfControl MysteriousChestPanel;
        public dfLabel MysteriousChestItemName;
        public dfRichTextLabel MysteriousChestDescription;
        public dfTextureSprite MysteriousChestItemTexture;
        public dfControl MysteriousChestSalvageButton;
        public dfControl PlunderSalvageButton;

        public dfControl claimButton;

        public dfProgressBar AccountLevelProgressBar;

        public dfProgressBar CharacterLevelProgressBar;

        public dfProgressBar RankLevelProgressBar;

        public dfSprite InventoryExpanderTexture;

        public Assets._GUI._Daikon.Menu.Summary.UISummary Summary;

        /// <summary>
        /// A non-null value is what lets the salvage methods and the pad buttons act on that slot;
        /// Close sets both back to null.
        /// </summary>
        private Item _plunderItem;
        private Item _mysteriousChestItem;
        /// <summary>
        /// Kept so ExperienceValueChanged can scale the reward's total experience while the counter
        /// tween runs.
        /// </summary>
        private Reward _lastReward;

        public dfControl XControl;
        public dfControl YControl;
        public dfControl AControlItem;
        public dfControl BControlItem;
        public dfControl AControlClaimButton;

        public dfLabel CharLevelLabel;
        public dfLabel AccountLevelLabel;
        public dfLabel RankLevelLabel;

        public dfTextureSprite PlayedCharacterTextureSprite;
        public dfTextureSprite RankTextureSprite;
        public dfTextureSprite AccountTextureSprite;

        private Hero tmpHero;
        private int tmpCharExperience;

        private int _progressBarLevel;
        private int _characterLevel;
        private int _accountLevel;
        private int _rank;

        /// <summary>
        /// Set by UpdateRankProgressValueOnTweenEnd and consumed by the next rank tween completion,
        /// which turns it back off.
        /// </summary>
        private bool _updateLevel;

        public GUICutMaskSupport RewardCutMaskSupport;

        /// <summary>
        /// Crown total shown in CashLabel. It starts as the SpoilsOfWar average and grows locally
        /// with each accepted salvage.
        /// </summary>
        private int _crowns;
        public Action OnWindowClosed;

        protected override void Awake()
        {
            base.Awake();
            // Published before any handler runs, so other components can find the dialog from the
            // first frame it is awake.
            instance = this;

            // These subscriptions are added once per component lifetime. A tap also starts the
            // reveal VFX, which RevealItems does not.
            MysteriousChestTapToRevealPanel.Click += OnMysteriousChestRevealClick;
            PlunderTapToRevealPanel.Click += OnPlunderRevealClick;
        }

        public static event Action<UIRewardDialog> onShow;

        private void OnPlunderRevealClick(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            DisplayPlunderItem();
        }

        private void OnMysteriousChestRevealClick(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            DisplayMysteriousChestItem();
        }

        /// <summary>
        /// Swaps the plunder reveal panel for the item panel and turns on the plunder and top
        /// seal-break effects. HideParticles turns the plunder VFX off, and Close turns the
        /// seal-break off.
        /// </summary>
        private void DisplayPlunderItem()
        {
            PlunderTapToRevealPanel.Hide();
            PlunderItemPanel.Show();

            PlunderVFX.SetActive(true);
            TopItemSealBrake.SetActive(true);
        }

        private void DisplayMysteriousChestItem()
        {   
            MysteriousChestTapToRevealPanel.Hide();
            MysteriousChestPanel.Show();

            MysteriousChestVFX.SetActive(true);
            BottomItemSealBrake.SetActive(true);
        }

        /// <summary>
        /// Reveals any item still waiting behind its panel, but unlike a tap it starts no VFX or
        /// seal-break effect.
        /// </summary>
        public void RevealItems()
        {
            if (PlunderTapToRevealPanel.IsVisible)
            {
                PlunderTapToRevealPanel.Hide();
                PlunderItemPanel.Show();
            }

            if (MysteriousChestTapToRevealPanel.IsVisible)
            {
                MysteriousChestTapToRevealPanel.Hide();
                MysteriousChestPanel.Show();
            }
        }

        protected override void Start()
        {
            base.Start();

            // The handler is removed again in OnDestroy; HideOnReconnectPress runs when the user
            // presses reconnect after a session error.
            PersistentSingleton<ServiceManager>.instance.AfterSessionErrorOnReconnectClick += this.HideOnReconnectPress;
        }

        /// <summary>
        /// Builds a preset reward and shows it. It has six Aether reagents of 70 each, so the crown
        /// counter ends at (6 × 70) / 6 = 70, the experience counter ends at 780, and the rank is
        /// one above the profile's. The empty Item has a null DefId, so the plunder panel stays
        /// hidden.
        /// </summary>
        private void TestCashAndExpProgress()
        {
            Reward presetReward = new Reward();

            presetReward.Rank = ServiceManager.OutGameUserProfile.Rank + 1; 
            presetReward.WinInRow = 0;
            presetReward.Experience = 780;

            List<Reagent> spolisOfWar = new List<Reagent>();
            for (int i = 0; i < 6; i++)
            {
                spolisOfWar.Add(new Reagent() { Quantity = 70, Type = ReagentType.Aether.ToString() }); 

            }
            presetReward.SpoilsOfWar = spolisOfWar;

            presetReward.Plunder = new Item();
            presetReward.MysteriousChestRolled = new MysteriousChest();

            Show(presetReward);
        }

        void OnDestroy()
        {
            instance = null;

            // The null check guards the unsubscribe against a ServiceManager instance that no
            // longer exists when this object is destroyed.
            if (PersistentSingleton<ServiceManager>.instance != null)
            {
                PersistentSingleton<ServiceManager>.instance.AfterSessionErrorOnReconnectClick -= this.HideOnReconnectPress;
            }
        }

        /// <summary>
        /// Hides the dialog without going through Close, so item state, RewardRecieved, the salvage
        /// subscriptions and the close callbacks are left as they are. It removes only the rank and
        /// character tween completion handlers.
        /// </summary>
        private void HideOnReconnectPress()
        {

            Hide();

            HideParticles();

            dfTweenFloat rankProgressBarTween = RankLevelProgressBar.GetComponent<dfTweenFloat>();
            rankProgressBarTween.TweenCompleted -= OnRankLevelTweenCompleted;

            dfTweenFloat charactetProgressBarTween = CharacterLevelProgressBar.GetComponent<dfTweenFloat>();
            charactetProgressBarTween.TweenCompleted -= OnCharacterLevelTweenCompleted;
        }

        private void HideParticles()
        {
            PlunderVFX.SetActive(false);
            MysteriousChestVFX.SetActive(false);

            RankBarVFX.SetActive(false);
            CharacterBarVFX.SetActive(false);
            AccountBarVFX.SetActive(false);

            ExperienceVFX.SetActive(false);
            CrownsVFX.SetActive(false);
        }

        public void Update() 
        {
            // Pad input counts only while the dialog's control is visible. The buttons are checked
            // in an else-if chain, so at most one action runs per frame, with A taking priority
            // over B, X and Y.
            if (this.Control != null && this.Control.IsVisible)
            {
                // Pad Controller Support
                if (InputManager.InputType == InputType.Pad)
                {
                    if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTA))
                    {
                            if (PlunderTapToRevealPanel.IsVisible)
                            {
                                // DoClick goes through the same tap handler as the mouse, so the
                                // VFX and seal-break effects start. The focus call only acts once
                                // both reveal panels are hidden.
                                PlunderTapToRevealPanel.DoClick();
                                SetFocusOnClaimButton();
                            }  
                    }
                    else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTB))
                    {
                            if (MysteriousChestTapToRevealPanel.IsVisible)
                            {
                                MysteriousChestTapToRevealPanel.DoClick();
                                SetFocusOnClaimButton();
                            }  
                    }
                    else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTX))
                    {
                        // Salvage needs both a visible item panel and a stored item, so a hidden
                        // or already salvaged slot ignores the button.
                        if (PlunderItemPanel.IsVisible && _plunderItem != null)
                        {
                            SalvagePlunder();
                        } 
                    }
                    else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTY))
                    {
                        if (MysteriousChestPanel.IsVisible && _mysteriousChestItem != null)
                        {
                            SalvageMysteriousChest();          
                        }   
                    }  
                }
            }
        }

        private void SetFocusOnClaimButton()
        {   
            // Show disables the claim button's ControlNavigation. This turns it back on only with
            // pad input and only after both items are revealed, so focus cannot reach the claim
            // button while anything is still hidden.
            if (InputManager.InputType == InputType.Pad && !PlunderTapToRevealPanel.IsVisible && !MysteriousChestTapToRevealPanel.IsVisible)
            {
                ControlNavigation cn= claimButton.GetComponent<ControlNavigation>();
                cn.enabled = true;

                claimButton.Focus(); 

                AControlClaimButton.Show();
            }
        }

        public void Show(Reward reward)
        {
            // This runs before the null check, so the rank label is set even for a null reward;
            // null falls back to the non-team text.
            SetupRankText(reward);

            // Both reveal panels start hidden. SetupMysteriousChest and SetupPlunder show them
            // again only for items that are present.
            PlunderTapToRevealPanel.Hide();
            MysteriousChestTapToRevealPanel.Hide();

            gameObject.SetActive(true);
            RewardCutMaskSupport.enabled = true;

            // With a null reward the game object is active, but the overridden Show, its sound,
            // the counters, the tweens and the onShow event are all skipped.
            if (reward == null)
                return;

            _lastReward = reward;
            RewardRecieved = true;

            // Removing before adding keeps exactly one salvage subscription per button, even when
            // Show runs again before Close.
            PlunderSalvageButton.Click -= SalvagePlunder;
            PlunderSalvageButton.Click += SalvagePlunder;
            MysteriousChestSalvageButton.Click -= SalvageMysteriousChest;
            MysteriousChestSalvageButton.Click += SalvageMysteriousChest;

            // InitProgressEffects must read the full spark counts and size the VFX to the bars'
            // current values before StartProgressAnimation plays the tweens that change those
            // values.
            InitProgressEffects();
            SetupExperienceAndCashLabels(reward.SpoilsOfWar);
            StartProgressAnimation();

            SetupMysteriousChest(reward.MysteriousChestRolled);
            SetupPlunder(reward.Plunder);

            SetupAccountAvatar(Singleton<AvatarManager>.instance.CurrentAvatar.Texture);

            // Calls the override, which plays the rewards-appear sound, before the pad icons are
            // set up and the layout is refreshed.
            Show();

            SetupPadIcons();

            // Layout is recomputed after all panels have been shown or hidden, so sizes set by
            // SetTextureRatio and the reveal panels take effect.
            Control.Invalidate();
            Control.PerformLayout();

            if (onShow != null)
                onShow(this);

            ControlNavigation cn = claimButton.GetComponent<ControlNavigation>();
            cn.enabled = false;
        }

        private void SetupRankText(Reward reward)
        {
            // Team rewards get the team rank caption; a null reward or a non-team reward gets the
            // plain rank caption.
            RankTextLabel.Text = reward != null && reward.IsTeam
                ? LanguageManager.GetLocalizedString(LocalizationKey.TEAM_RANK)
                : LanguageManager.GetLocalizedString(LocalizationKey.RANK);
        }

        public override void Show()
        {
            base.Show();
            Singleton<AudioManager>.instance.PlayGUI(GUIAudioEventCode.REWARDS_APPEAR);
        }

        /// <summary>
        /// This runs from Close and HideOnReconnectPress too. Outside tutorial mode every hide also
        /// opens the watch-ad popup.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            RewardCutMaskSupport.enabled = false;

            if (!TutorialManager.IsTutorialModeOn)
            {
                UIWatchAdDialog.instance.ShowPopup();
            }
        }

        /// <summary>
        /// Turns on the counter and bar VFX that HideParticles turns off; the plunder and chest
        /// effects are not part of it.
        /// </summary>
        public void ShowParticles()
        {
            ExperienceVFX.SetActive(true);
            CrownsVFX.SetActive(true);

            CharacterBarVFX.SetActive(true);
            RankBarVFX.SetActive(true);
            AccountBarVFX.SetActive(true);
        }

        public void SetupAccountAvatar(Texture2D texture)
        {
            AccountTextureSprite.Texture = texture;
        }

        /// <summary>
        /// ValueChanged handlers make each bar's VFX follow its bar while the tween plays. Close
        /// removes the character and rank handlers.
        /// </summary>
        private void StartProgressAnimation()
        {
            dfTweenFloat charactetProgressBarTween = CharacterLevelProgressBar.GetComponent<dfTweenFloat>();

            CharacterLevelProgressBar.ValueChanged += OnCharacterProgressBarValueChanged;
            charactetProgressBarTween.Play();

            dfTweenFloat rankProgressBarTween = RankLevelProgressBar.GetComponent<dfTweenFloat>();

            RankLevelProgressBar.ValueChanged += OnRankProgressBarValueChanged;
            rankProgressBarTween.Play();

            dfTweenFloat accountProgressBarBarTween = AccountLevelProgressBar.GetComponent<dfTweenFloat>();

            AccountLevelProgressBar.ValueChanged += OnAccountProgressBarValueChanged;
            accountProgressBarBarTween.Play();
        }

        private void OnAccountProgressBarValueChanged(dfControl dfControl, float value)
        {
            SetAccountVFXProgress(value);
        }


        /// <summary>
        /// Stretches the VFX on x to the bar value and sets the sparks in proportion. With a full
        /// count of 4 and a value of 0.6, the count is (int)2.4 = 2, while a full bar (1) gives all
        /// 4.
        /// </summary>
        private void SetAccountVFXProgress(float value)
        {
            AccountBarVFX.transform.localScale = new Vector3(
                value, AccountBarVFX.transform.localScale.y, AccountBarVFX.transform.localScale.z);

            AccountParticles.maxParticles = (int)(value * _accountBarMaxSparksCount);
        }

        private void OnRankProgressBarValueChanged(dfControl dfControl, float value)
        {
            SetRankVFXProgress(value);
        }

        private void SetRankVFXProgress(float value)
        {
            RankBarVFX.transform.localScale = new Vector3(
                value, RankBarVFX.transform.localScale.y, RankBarVFX.transform.localScale.z);

            RankParticles.maxParticles = (int)(value * _rankBarMaxSparksCount);
        }


        private void OnCharacterProgressBarValueChanged(dfControl dfControl, float value)
        {
            SetCharacterVFXProgress(value);
        }


        private void SetCharacterVFXProgress(float value)
        {
            CharacterBarVFX.transform.localScale = new Vector3(
                value, CharacterBarVFX.transform.localScale.y, CharacterBarVFX.transform.localScale.z);

            CharacterParticles.maxParticles = (int)(value * _characterkBarMaxSparksCount);
        }

        /// <summary>
        /// Each full count is read from the particle system before the matching Set*VFXProgress
        /// lowers maxParticles to the bar's current share.
        /// </summary>
        private void InitProgressEffects()
        {
            _characterkBarMaxSparksCount = CharacterParticles.maxParticles;
            SetCharacterVFXProgress(CharacterLevelProgressBar.Value);

            _rankBarMaxSparksCount = RankParticles.maxParticles;
            SetRankVFXProgress(RankLevelProgressBar.Value);

            _accountBarMaxSparksCount = AccountParticles.maxParticles;
            SetAccountVFXProgress(AccountLevelProgressBar.Value);
        }

        /// <summary>
        /// Both labels start at "0" and are driven by tweens whose length matches the summary's
        /// ProgressBarUpdateTime. Every call adds the value handlers, and Close removes them.
        /// </summary>
        private void SetupExperienceAndCashLabels(List<Reagent> spolisOfWar)
        {
            ExperienceLabel.Text = "0";
            CashLabel.Text = "0";

            _crowns = SpolisOfWarValue(spolisOfWar);

            dfTweenFloat experienceTween = ExperienceLabel.GetComponent<dfTweenFloat>();
            experienceTween.Length = Summary.ProgressBarUpdateTime;
            experienceTween.TweenValueChanged += ExperienceValueChanged;
            experienceTween.Play();

            dfTweenFloat CrownsTween = CashLabel.GetComponent<dfTweenFloat>();
            CrownsTween.Length = Summary.ProgressBarUpdateTime;
            CrownsTween.TweenValueChanged += CrownsValueChanged;
            CrownsTween.Play();
        }

        private void CrownsValueChanged(float value)
        {
            // The tween value scales the total: 70 crowns at value 0.5 shows "+35". The cast
            // truncates, so values below 1 never show the full total.
            CashLabel.Text = "+" + ((int)(_crowns * value)).ToString();
        }

        private void ExperienceValueChanged(float value)
        {
            // With 780 experience and a tween value of 0.25, the label shows "+195".
            ExperienceLabel.Text = "+" + ((int)(_lastReward.Experience * value)).ToString();
        }

        /// <summary>
        /// Returns the integer average reagent quantity, not the sum. For example, quantities 70
        /// and 71 give 141 / 2 = 70. An empty list returns 0 before the division.
        /// </summary>
        private int SpolisOfWarValue(List<Reagent> spolisOfWar)
        {
            if (spolisOfWar.Count <= 0)
                return 0;

            int aetherSum = 0;

            foreach (Reagent reagent in spolisOfWar)
            {
                aetherSum += reagent.Quantity;
            }

            return aetherSum / spolisOfWar.Count;
        }


        public void SetupCharacterAvatar(Texture2D texture)
        {
            PlayedCharacterTextureSprite.Texture = texture;
        }

        /// <summary>
        /// Supplies the keyframes this tween plays when Show runs StartProgressAnimation. Each call
        /// adds another completion handler, and Close removes it once.
        /// </summary>
        public void SetupCharacterProgressBar(List<dfTweenComponentData<float>> tweenData)
        {
            dfTweenFloat progressBarTween = CharacterLevelProgressBar.GetComponent<dfTweenFloat>();
            progressBarTween.TweenComponentDataList = tweenData;

            progressBarTween.TweenCompleted += OnCharacterLevelTweenCompleted;
        }

        /// <summary>
        /// Works like the character setup. This completion handler is not removed by Close or
        /// HideOnReconnectPress.
        /// </summary>
        public void SetupAccountProgressBar(List<dfTweenComponentData<float>> tweenData)
        {
            dfTweenFloat progressBarTween = AccountLevelProgressBar.GetComponent<dfTweenFloat>();
            progressBarTween.TweenComponentDataList = tweenData;

            progressBarTween.TweenCompleted += OnAccountLevelTweenCompleted;
        }

        /// <summary>
        /// Works like the character setup; HideOnReconnectPress removes this completion handler.
        /// </summary>
        public void SetupRankProgressBar(List<dfTweenComponentData<float>> tweenData)
        {
            dfTweenFloat progressBarTween = RankLevelProgressBar.GetComponent<dfTweenFloat>();
            progressBarTween.TweenComponentDataList = tweenData;

            progressBarTween.TweenCompleted += OnRankLevelTweenCompleted;
        }

        /// <summary>
        /// If UpdateRankProgressValueOnTweenEnd armed the flag, this consumes it once: it lowers
        /// _rank by one, for example from 12 to 11, loads that rank's avatar and shows the level-up
        /// VFX. The label is rewritten either way, so a rank of zero or below reads "?".
        /// </summary>
        private void OnRankLevelTweenCompleted(dfTweenPlayableBase sender)
        {
            if (_updateLevel)
            {
                _updateLevel = false;
                _rank -= 1 ;
                SetupRankAvatar(Singleton<AvatarManager>.instance.GetAvatarByRank(_rank).Texture);
                RankLevelUpVFX.SetActive(true);
            }

            SetRankLevel(_rank);         
        }

        /// <summary>
        /// A bar value of 1 or more at tween end counts as a level-up: a level of 5 set through
        /// SetCharaterLevel becomes 6. The label is refreshed either way.
        /// </summary>
        private void OnCharacterLevelTweenCompleted(dfTweenPlayableBase sender)
        {
            if (CharacterLevelProgressBar.Value >= 1f)
            {
                _characterLevel += 1;
                CharacterLevelUpVFX.SetActive(true);
            }

            SetCharaterLevel(_characterLevel);
        }

        /// <summary>
        /// Same rule as the character bar: a value of 1 or more adds one to the level that
        /// SetAccountLevel supplied.
        /// </summary>
        private void OnAccountLevelTweenCompleted(dfTweenPlayableBase sender)
        {
            if (AccountLevelProgressBar.Value >= 1f)
            {
                _accountLevel += 1;
                AccountLevelUpVFX.SetActive(true);
            }

            SetAccountLevel(_accountLevel);
        }

        /// <summary>
        /// Without a pad, the claim button's icon is hidden too. With a pad it keeps its current
        /// state until SetFocusOnClaimButton shows it.
        /// </summary>
        private void SetupPadIcons()
        {
            if (InputManager.InputType == InputType.Pad)
            {
                XControl.Show();
                YControl.Show();
                AControlItem.Show();
                BControlItem.Show();
            }
            else
            {
                XControl.Hide();
                YControl.Hide();
                AControlItem.Hide();
                BControlItem.Hide();
                AControlClaimButton.Hide();
            }
        }


        /// <summary>
        /// Fills the bottom slot only when the chest was rolled. A rolled item and an inventory
        /// expander are handled in turn, so both branches can run.
        /// </summary>
        private void SetupMysteriousChest(MysteriousChest mysteriousChestRolled)
        {
            if (mysteriousChestRolled.IsRolled)
            {
                if (mysteriousChestRolled.ItemRolled != null)
                {
                    // Texture and size come from the init-data entry with the same DefId; the
                    // reward item itself supplies the name, description and tint.
                    EquipmentItem equipmentItem = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.FirstOrDefault(item => item.DefId == mysteriousChestRolled.ItemRolled.DefId);

                    if (equipmentItem == null)
                    {
                        Debug.LogError("Couldn't find item from mysterious chest in init data: " + mysteriousChestRolled.ItemRolled.DefId);
                        // This early return also skips the expander branch and the final
                        // PerformLayout, so the reveal panel stays hidden.
                        return;    
                    }

                    // The item is stored only after the lookup succeeds, so salvage is possible
                    // only for items found in init data.
                    _mysteriousChestItem = mysteriousChestRolled.ItemRolled;
                    MysteriousChestItemTexture.Texture = equipmentItem.Texture;

                    SetTextureRatio(MysteriousChestItemTexture, equipmentItem.Size);
                    
                    InventoryItemTooltip.SetItemName(mysteriousChestRolled.ItemRolled, MysteriousChestItemName);
                    InventoryItemTooltip.SetItemDescription(mysteriousChestRolled.ItemRolled, MysteriousChestDescription);

                    Singleton<UIColors>.instance.SetUpLabelGradient(mysteriousChestRolled.ItemRolled, MysteriousChestItemName);

                    MysteriousChestSalvageButton.Show();

                    Singleton<UIColors>.instance.SetupIconTint(mysteriousChestRolled.ItemRolled, MysteriousChestItemTexture);

                    BottomItemGlow.SetActive(true);

                    MysteriousChestTapToRevealPanel.Show();
                }

                // Runs after the item branch and overwrites its name and description. It also
                // hides the salvage button, while any stored _mysteriousChestItem is left in
                // place.
                if (mysteriousChestRolled.InventoryExpanderRolled)
                {
                    MysteriousChestItemName.Text = LanguageManager.GetLocalizedString (LocalizationKey.INVENTORY_EXPANDER);
                    MysteriousChestDescription.Text = LanguageManager.GetLocalizedString ("ExtraPage");

                    InventoryExpanderTexture.IsVisible = true;
                    MysteriousChestSalvageButton.Hide();

                    BottomItemGlow.SetActive(true);

                    MysteriousChestTapToRevealPanel.Show();
                }
            }
            else
            {
                // An unrolled chest keeps the bottom slot hidden.
                MysteriousChestTapToRevealPanel.Hide();
            } 

            MysteriousChestTapToRevealPanel.PerformLayout();
        }

        private void SetupPlunder(Item plunder)
        {
            // A plunder without a DefId is treated like no plunder and hides the top slot.
            if (plunder != null && plunder.DefId != null)
            {
                InventoryItemTooltip.SetItemName(plunder, PlunderItemName);
                InventoryItemTooltip.SetItemDescription(plunder, PlunderItemDescription);

                Singleton<UIColors>.instance.SetUpLabelGradient(plunder, PlunderItemName);

                TopItemGlow.SetActive(true);

                // Unlike the chest, the item is stored before the init-data lookup. A failed
                // lookup returns with the item kept, the reveal panel hidden and the layout
                // skipped.
                _plunderItem = plunder;

                EquipmentItem equipmentItem = PersistentSingleton<InitDataManager>.instance.OutGameInventoryItems.FirstOrDefault(item => item.DefId == plunder.DefId);

                if (equipmentItem == null)
                {
                    Debug.LogError("Couldn't find item from plunder in init data: " + plunder.DefId);
                    return;    
                }

                PlunderItemTexture.Texture = equipmentItem.Texture;
                SetTextureRatio(PlunderItemTexture, equipmentItem.Size);

                Singleton<UIColors>.instance.SetupIconTint(plunder, PlunderItemTexture);

                PlunderTapToRevealPanel.Show();
            }
            else
            {
                PlunderTapToRevealPanel.Hide();
            }

            PlunderTapToRevealPanel.PerformLayout();
        }

        /// <summary>
        /// Fits the sprite into a 200-unit box and keeps the aspect ratio. A size of 100×50 (ratio
        /// 2) becomes 200×100, 50×100 (ratio 0.5) becomes 100×200, and a square becomes 200×200.
        /// </summary>
        private static void SetTextureRatio(dfTextureSprite textureSprite, Vector2 size)
        {
            const int SPRITE_MAX_SIZE = 200;
            float ratio = size.x / size.y;

            if (size.x != size.y)
            {
                if (size.x > size.y)
                {
                    textureSprite.Size = new Vector2(SPRITE_MAX_SIZE, SPRITE_MAX_SIZE / ratio);
                }
                else
                {
                    textureSprite.Size = new Vector2(SPRITE_MAX_SIZE * ratio, SPRITE_MAX_SIZE);
                }
            }
            else
            {
                textureSprite.Size = new Vector2(SPRITE_MAX_SIZE, SPRITE_MAX_SIZE);
            }
        }

        /// <summary>
        /// Tears down what Show set up. The order matters: onRewardsClosed fires while the dialog
        /// is still active, Hide runs its watch-ad check before the object is deactivated, and
        /// OnWindowClosed fires after all state is reset.
        /// </summary>
        public void Close()
        {
            dfTweenFloat progressBarTween = CharacterLevelProgressBar.GetComponent<dfTweenFloat>();
            // Only the character completion handler is removed here; the rank one is removed by
            // HideOnReconnectPress.
            progressBarTween.TweenCompleted -= OnCharacterLevelTweenCompleted;

            _plunderItem = null;
            _mysteriousChestItem = null;

            // Show subscribes these salvage handlers again for every non-null reward. The pad
            // input in Update calls the salvage methods directly.
            PlunderSalvageButton.Click -= SalvagePlunder;
            MysteriousChestSalvageButton.Click -= SalvageMysteriousChest;

            HideParticles();
            RewardRecieved = false;

            if (onRewardsClosed != null)
                onRewardsClosed();

            // Any tutorial popup still open, such as the salvage info popup, is closed with the
            // dialog.
            UITutorialPopup.instance.HideOnBack();

            Hide();
            gameObject.SetActive(false);

            // The account bar's ValueChanged handler is not removed here.
            CharacterLevelProgressBar.ValueChanged -= OnCharacterProgressBarValueChanged;
            RankLevelProgressBar.ValueChanged -= OnRankProgressBarValueChanged;

            dfTweenFloat experienceTween = ExperienceLabel.GetComponent<dfTweenFloat>();
            dfTweenFloat CrownsTween = CashLabel.GetComponent<dfTweenFloat>();
            CrownsTween.TweenValueChanged -= CrownsValueChanged;
            experienceTween.TweenValueChanged -= ExperienceValueChanged;

            TopItemGlow.SetActive(false);
            BottomItemGlow.SetActive(false);

            TopItemSealBrake.SetActive(false);
            BottomItemSealBrake.SetActive(false);

            if (OnWindowClosed != null)
            {
                OnWindowClosed();
            }
        }

        private void SalvagePlunder(dfControl dfControl , dfMouseEventArgs mouseevent)
        {
            SalvagePlunder();
        }

        /// <summary>
        /// Does nothing without a stored plunder item. The first time, the info popup is shown
        /// instead of salvaging, and the user has to trigger salvage again afterwards.
        /// </summary>
        public void SalvagePlunder()
        {
            if (_plunderItem != null)
            {
                // The pref key is written only when the popup is closed with "don't show again",
                // so until then every attempt shows the popup.
                if (!GalmetecPrefs.HasKey(PrefsKeys.ArmorSalvagePopup, false))
                {
                    UITutorialPopup.instance.ShowPopupProportional(
                        LanguageManager.GetLocalizedString(LocalizationKey.POPUP_SALVAGE),
                        DialogSize.Medium,
                        OnCloseSalvagePopup,
                        DialogType.OneOkButton,
                        0f, true);
                }
                else
                {
                    // Items other than armor and weapons are salvaged at once. Armor and weapons
                    // need confirmation: the first dialog button (cancel) does nothing, and the
                    // second accepts.
                    if (_plunderItem.ItemType != EquipmentItemType.Armor &&
                        _plunderItem.ItemType != EquipmentItemType.Weapon)
                    {
                        AcceptedSalvagePlunder();
                    }
                    else
                    {
                        UIDialog.instance.Show(
                            LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CANT_SALVAGE),
                            UIDialog.DialogType.CANCEL_OK,
                            new[] { new UIDialog.OnButtonClick(() => { }),
                            new UIDialog.OnButtonClick(() => { AcceptedSalvagePlunder(); }) });
                    }
                }
            }
        }

        /// <summary>
        /// Shared by both salvage paths and read by OnSalvageItem when the server answers, so it
        /// names the most recently requested item.
        /// </summary>
        private Item itemToRemove;

        /// <summary>
        /// Sends the request and updates the UI at once, without waiting for the answer. The crown
        /// label grows by the salvage price for the item's tier and type, and the slot's panel,
        /// glow and a pad icon are hidden.
        /// </summary>
        private void AcceptedSalvagePlunder()
        {
            itemToRemove = _plunderItem;
            PersistentSingleton<ServiceManager>.instance.SalvageItem(OnSalvageItem, _plunderItem.Id);

            PlunderItemPanel.Hide();

            _crowns += Item.SalvagePrive(itemToRemove.Tier, itemToRemove.ItemType);
            CashLabel.Text = "+" + _crowns;

            YControl.Hide();

            TopItemGlow.SetActive(false);
        }


        /// <summary>
        /// Persists the opt-out so later salvages skip the info popup and go straight to the type
        /// check.
        /// </summary>
        private void OnCloseSalvagePopup(bool dontshowagain)
        {
            if (dontshowagain)
            {
                GalmetecPrefs.SetInt(PrefsKeys.ArmorSalvagePopup, 1, ContainerType.Prefs);
                GalmetecPrefs.Save();
            }
        }

        /// <summary>
        /// A null result only logs an error. On success the result is cast to a reagent list and
        /// added to the profile, the item is removed by Id from both the overflow and regular
        /// inventory lists, and an open equipment menu is refreshed.
        /// </summary>
        private void OnSalvageItem(object obj, AsyncTask task)
        {
            if (obj == null)
            {
                Debug.LogError("Couldn't salvate item!");

                return;
            }

            if (itemToRemove != null)
            {
                ServiceManager.OutGameUserProfile.SumReagents((List<Reagent>) obj);
                ServiceManager.OutGameUserProfile.Inventory.OverflowItems.RemoveAll(item => item.Id == itemToRemove.Id);
                ServiceManager.OutGameUserProfile.Inventory.Items.RemoveAll(item => item.Id == itemToRemove.Id);

                if (EquipmentMenu.instance != null)
                {
                    EquipmentMenu.instance.ForceRefreshInventory();
                }
            }
        }


        private void SalvageMysteriousChest(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            SalvageMysteriousChest();
        }

        /// <summary>
        /// Mirrors SalvagePlunder for the bottom slot, with the same one-time info popup and the
        /// same armor and weapon confirmation.
        /// </summary>
        public void SalvageMysteriousChest()
        {
            if (_mysteriousChestItem != null)
            {
                if (!GalmetecPrefs.HasKey(PrefsKeys.ArmorSalvagePopup, false))
                {
                    UITutorialPopup.instance.ShowPopupProportional(
                        LanguageManager.GetLocalizedString(LocalizationKey.POPUP_SALVAGE),
                        DialogSize.Medium,
                        OnCloseSalvagePopup,
                        DialogType.OneOkButton,
                        0f, true);
                }
                else
                {
                    if (_mysteriousChestItem.ItemType != EquipmentItemType.Armor &&
                        _mysteriousChestItem.ItemType != EquipmentItemType.Weapon)
                    {
                        AcceptedMysteriousChestSalvage();
                    }
                    else
                    {
                        UIDialog.instance.Show(
                            LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CANT_SALVAGE),
                            UIDialog.DialogType.CANCEL_OK,
                            new[] { new UIDialog.OnButtonClick(() => { }),
                            new UIDialog.OnButtonClick(() => { AcceptedMysteriousChestSalvage(); }) });
                    }
                }
            }
        }

        /// <summary>
        /// Same as AcceptedSalvagePlunder, but for the chest item: it hides the chest panel, its
        /// glow and the other pad icon.
        /// </summary>
        private void AcceptedMysteriousChestSalvage()
        {
            itemToRemove = _mysteriousChestItem;
            PersistentSingleton<ServiceManager>.instance.SalvageItem(OnSalvageItem, _mysteriousChestItem.Id);
            _crowns += Item.SalvagePrive(itemToRemove.Tier, itemToRemove.ItemType);
            CashLabel.Text = "+" + _crowns;
            MysteriousChestPanel.Hide();
            XControl.Hide();

            BottomItemGlow.SetActive(false);
        }


        /// <summary>
        /// Shares the rewards screen on Facebook through SocialManager; the Twitter handler below
        /// does the same for Twitter.
        /// </summary>
        public void OnFacebookShareClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PersistentSingleton<SocialManager>.instance.Share(SharingPlatform.Facebook, SharingSubject.Rewards);
        }

        public void OnTwitterShareClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PersistentSingleton<SocialManager>.instance.Share(SharingPlatform.Twitter, SharingSubject.Rewards);
        }

        /// <summary>
        /// Sets the account level that the tween completion handler later raises by one on a full
        /// bar.
        /// </summary>
        public void SetAccountLevel(int currentLevel)
        {
            _accountLevel = currentLevel;
            AccountLevelLabel.Text = currentLevel.ToString();
        }

        /// <summary>
        /// Sets the character level that the tween completion handler later raises by one on a full
        /// bar.
        /// </summary>
        public void SetCharaterLevel(int level)
        {
            _characterLevel = level;
            CharLevelLabel.Text = level.ToString();
        }

        public void SetRankLevel(int rank)
        {
            _rank = rank;

            // A rank of zero or below reads "?". Any positive rank is shown as its number, so 5
            // reads "5".
            RankLevelLabel.Text = _rank <= 0 ? "?" : rank.ToString();
        }

        /// <summary>
        /// Arms a one-time rank change that the next rank tween completion applies.
        /// </summary>
        public void UpdateRankProgressValueOnTweenEnd()
        {
            _updateLevel = true;
        }

        public void SetupRankAvatar(Texture2D texture)
        {
            RankTextureSprite.Texture = texture;
        }

        }   
}
