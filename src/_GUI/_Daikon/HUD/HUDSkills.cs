/*
 * Drives the skill bar of the selected hero: the skill buttons, plus the teleport and ping
 * buttons. SelectEntity stores the hero and Refresh binds each button to the hero's skill for that
 * index. While a hero is bound and the game is playing, Update redraws every frame the active,
 * targeted, queued, out-of-energy and cooldown state. Controller events subscribed in OnEnable
 * give sound and quick-message feedback. Button press, click and a hold timer share buttonPressed
 * and currentPressedButton, so a long hold shows a tooltip instead of firing the skill. Plus
 * buttons for skill upgrades are shown or hidden per slot.
 */
using _GUI._Daikon.HUD.Item;
using _GUI._Daikon.Item;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using System;
using System.Collections;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDSkills : HUDElement
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it points at the most recently awoken HUD
        /// until that one is destroyed.
        /// </summary>
        public static HUDSkills instance;

        /// <summary>
        /// Raised after a plus click has requested the upgrade, with the clicked control and its
        /// item.
        /// </summary>
        public event Action<dfControl, SkillHUDItem> onPlusButtonClick; 

        public Shader shaderGrayscale;

        public SkillHUDItem teleportButton;
        public SkillHUDItem pingButton;
        public SkillHUDItem[] skillItems;

        /// <summary>
        /// True only after Refresh has seen a selected hero; Update does nothing until then.
        /// </summary>
        private bool isInited = false;

        /// <summary>
        /// Set when a button is pressed, and cleared by a click, by a plus click, once a tooltip is
        /// shown, and by HideSkillTooltip. A click only activates while it is still true.
        /// </summary>
        private bool buttonPressed = false;
        private float buttonHoldStartTime = 0;
        /// <summary>
        /// How long a button must be held, in seconds, before the tooltip check runs.
        /// </summary>
        private float buttonHoldTime = 0.25F;

        private dfButton currentPressedButton;

        public bool Inited
        {
            get
            {
                return isInited;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            instance = this;
            // Registers the console command nextlvl, handled by NextLevel.
            DebugConsole.RegisterCommand("nextlvl", NextLevel);
        }

        void OnDestroy()
        {
            instance = null;
        }

        /// <summary>
        /// If no controller exists at enable time, the handlers stay unsubscribed until the
        /// component is next enabled.
        /// </summary>
        public void OnEnable()
        {
            if (InputManager.Controller == null)
            {
                return;
            }

            InputManager.Controller.onSkillActivate += OnSkillActivate;
            InputManager.Controller.onSkillActivateFailed += OnSkillActivateFailed;
            InputManager.Controller.onSkillUpgrade += OnSkillUpgrade;
            InputManager.Controller.onTeleportCast += OnTeleportCast;
            InputManager.Controller.onPingActivate += OnPingActivate;
        }

        /// <summary>
        /// Removes the same five handlers that OnEnable added.
        /// </summary>
        public void OnDisable()
        {
            if (InputManager.Controller == null)
            {
                return;
            }

            InputManager.Controller.onSkillActivate -= OnSkillActivate;
            InputManager.Controller.onSkillActivateFailed -= OnSkillActivateFailed;
            InputManager.Controller.onSkillUpgrade -= OnSkillUpgrade;
            InputManager.Controller.onTeleportCast -= OnTeleportCast;
            InputManager.Controller.onPingActivate -= OnPingActivate;
        }

        protected override void Start()
        {
            base.Start();

            {
                for (int i = 0; i < skillItems.Length; i++)
                {
                    // Each item's Slot is its array index; the click handler and the tooltip read
                    // Slot to know which skill to use.
                    skillItems[i].Slot = i;
                    skillItems[i].Shader = shaderGrayscale;
                }

                teleportButton.Cooldown = 0;
                pingButton.Cooldown = 0;

                HidePlusSkillButtons();
            }
        }

        /// <summary>
        /// Adds the local hero's NextLevelExp value to its Exp. For example, Exp 120 and
        /// NextLevelExp 200 give 320. The empty result is what the console receives.
        /// </summary>
        static object NextLevel(string[] args)
        {
            PlayerManager.instance.LocalHero.Exp += PlayerManager.instance.LocalHero.NextLevelExp;
            return string.Empty;
        }

        /// <summary>
        /// Refuses to show the bar while no hero is selected.
        /// </summary>
        public override void Show()
        {
            if (selectedHero == null)
            {
                return;
            }

            base.Show();
        }

        public void ResetCooldown()
        {
            for (int i = 0; i < skillItems.Length; i++)
            {
                // Skill index i is taken to match skill item i, as in Refresh.
                Skill skill = Skill.GetSkillForHero(i, selectedHero);
                skill.ResetCooldown();
            }
        }

        /// <summary>
        /// Binds skill, icon and level to every item, and zeroes the cooldown fill so a skill
        /// switched in does not show the previous fill.
        /// </summary>
        public void Refresh()
        {
            if (selectedHero == null)
            {
                isInited = false;
                return;
            }

            isInited = true;

            {
                for (int i = 0; i < skillItems.Length; i++)
                {
                    Skill skill = Skill.GetSkillForHero(i, selectedHero);
                    skillItems[i].Skill = skill;
                    skillItems[i].Icon = skill.Icon;
                    skillItems[i].Cooldown = 0;
                    skillItems[i].SetLevel(skill.Level);
                }
            }
        }

        void Update()
        {
            if (!isInited)
            {
                return;
            }

            // Buttons freeze outside PlayingGame, which also stops the select-target message from
            // being hidden here.
            if (GameStateManager.Current.Type != GameStateType.PlayingGame)
            {
                return;
            }

            {
                //stop querting skill if not queried
                if (InputManager.Controller.CurrentTargetSkill == null &&
                    CurrentTargetItem != null)
                {
                    // The equipment item target is dropped as soon as the controller no longer
                    // targets a skill.
                    CurrentTargetItem = null;
                }

                //should to this couse for ping skill button is diferent from others skills and need to controll color of it 

                pingButton.isTarget = PingTargetManager.instance.IsCatchingTarget;

                // Re-binds the buttons whenever the hero's Stance changes. Because currentStance
                // starts at 0, a hero whose stance is not 0 is refreshed on the first frame.
                if (selectedHero.Stance != currentStance)
                {
                    Refresh();
                    currentStance = selectedHero.Stance;
                }

                // Hides the indefinite select-target message that OnSkillActivate showed, once the
                // controller no longer targets a skill.
                if (InputManager.Controller.CurrentTargetSkill == null &&
                    PersistentSingleton<GUIManager>.instance.GameLayout != null &&
                    shownSelectTarget)
                {
                    PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Hide();
                    shownSelectTarget = false;
                }

                //Update skill button
                UpdateSkillButtons();
                
                {
                    //Update ping button
                    pingButton.IsActive = (selectedHero.State != EntityState.Dead &&
                                           GameStateManager.Current.Type != GameStateType.AfterGame);

                    // The ping fill runs for a fixed 6 seconds from its activation. For example,
                    // activated at 10 with the time now 11.5: timePassed 1.5, coef 0.75, and the
                    // count is the ceiling of 4.5, which is 5.
                    var endTime = PingTargetManager.instance.ActivationTime + 6f;
                    if (Time.time < endTime)
                    {
                        float timePassed = Time.time - PingTargetManager.instance.ActivationTime;

                        float coef = 1 - timePassed/6f;
                        // Values are only assigned when the fill changed.
                        if (pingButton.Cooldown != coef)
                        {
                            pingButton.Cooldown = coef;
                            pingButton.CooldownCount = Mathf.CeilToInt(endTime - Time.time);
                        }
                    }
                    else
                    {
                        if (pingButton.Cooldown != 0)
                        {
                            pingButton.Cooldown = 0;
                        }
                    }
                }
            }
        }

        private void UpdateSkillButtons()
        {
            // While the hero is dead and respawning manually, every skill button is shown as
            // queued and the rest of the per-skill update is skipped; the teleport button is still
            // updated below.
            bool cantUseSkillsDuringRespawn = selectedHero.IsManualRespawning && selectedHero.State == EntityState.Dead;
            if (cantUseSkillsDuringRespawn)
            {
                // The loop stops at the smaller of the hero's skill count and the number of items,
                // so extra items keep their last state.
                for (int i = 0; i < selectedHero.GetSkillCount() && i < skillItems.Length; i++)
                {
                    skillItems[i].isQueued = true;
                }
            }
            else
            {
                for (int i = 0; i < selectedHero.GetSkillCount() && i < skillItems.Length; i++)
                {
                    Skill skill = Skill.GetSkillForHero(i, selectedHero);

                    // A skill is usable only when it has at least one level, the hero is neither
                    // dead nor teleporting, and the game is not in AfterGame.
                    skillItems[i].IsActive = (skill.Level > 0 && selectedHero.State != EntityState.Dead && GameStateManager.Current.Type != GameStateType.AfterGame && !(selectedHero.State == EntityState.Teleport)); //Dead Check
                    skillItems[i].SetLevel(skill.Level, true);

                    if (InputManager.Controller.CurrentTargetSkill == skill)
                    {
                        skillItems[i].isTarget = true;
                    }
                    else
                    {
                        skillItems[i].isTarget = false;
                    }

                    // Skills at level 0 count as activable so they are not drawn as blocked.
                    skillItems[i].Activable = skill.IsActivable || skill.Level == 0;

                    // Cooldowns run on server time. For example, ActivationTime 100, CoolDown 8
                    // and server time 103 give timePassed 3, coef 0.625, and a count of the
                    // ceiling of 5, which is 5.
                    var endTime = skill.ActivationTime + skill.CoolDown;
                    if (NetworkManager.instance.ServerTimeInSeconds < endTime && skill.Level > 0)	//Cooldown
                    {
                        float timePassed = NetworkManager.instance.ServerTimeInSeconds - skill.ActivationTime;
                        float coef = 1 - timePassed/skill.CoolDown;
                        
                        // The fill is left untouched until more than two frame lengths have passed
                        // since activation.
                        if (skillItems[i].Cooldown != coef && timePassed > Time.deltaTime*2)
                        {
                            skillItems[i].Cooldown = coef;
                            skillItems[i].CooldownCount = Mathf.CeilToInt(endTime - NetworkManager.instance.ServerTimeInSeconds);
                        }
                    }
                    else
                    {
                        if (skillItems[i].Cooldown != 0)
                        {
                            skillItems[i].Cooldown = 0;
                        }
                    }

                    //Mana check
                    if (skillItems[i].IsActive)
                    {
                        // Applies only to the five energy types listed. The shortfall is rounded
                        // up: a cost of 50 against 42.3 energy shows 8. The out-of-energy flag is
                        // not touched while the button is inactive.
                        if ((selectedHero.SkillEnergyType == EnergyType.Leadership ||
                            selectedHero.SkillEnergyType == EnergyType.Mana ||
                            selectedHero.SkillEnergyType == EnergyType.Rage ||
                            selectedHero.SkillEnergyType == EnergyType.Focus ||
                            selectedHero.SkillEnergyType == EnergyType.Stamina) &&
                            skill.ManaCost > selectedHero.Mana)
                        {
                            skillItems[i].Mana = (int)Math.Ceiling(skill.ManaCost - selectedHero.Mana);
                            skillItems[i].IsOOM = true;
                        }
                        else {
                            skillItems[i].IsOOM = false;
                        }
                    }

                    // Highlights the skill the hero has queued, matched by MyId.
                    skillItems[i].isQueued = selectedHero.SkillInQueue != null && selectedHero.SkillInQueue.MyId == skill.MyId;
                }
            }

            // The teleport fill shows the remaining share of the cast, clamped so the count never
            // drops below 0. For example, 1.2 left of a 3 second cast gives 0.4 and a count of 2.
            teleportButton.isQueued = !selectedHero.CanTeleport;
            if (selectedHero.State == EntityState.Teleport && selectedHero.TeleportTimeLeft < selectedHero.TeleportCastTime)	//Cooldown
            {
                float coef = selectedHero.TeleportTimeLeft/selectedHero.TeleportCastTime;
                if (teleportButton.Cooldown != coef)
                {
                    teleportButton.Cooldown = coef;
                    int count = Mathf.CeilToInt(selectedHero.TeleportTimeLeft);
                    teleportButton.CooldownCount = (count > 0 ? count : 0);
                }
            }
            else
            {
                if (teleportButton.Cooldown != 0)
                {
                    teleportButton.Cooldown = 0;
                }
            }
        }

        // Skill Tooltip Control
        public void OnSkillButtonStateChanged(dfControl control, dfButton.ButtonState value)
        { 
            if (value == dfButton.ButtonState.Pressed) {
                buttonPressed = true;
                currentPressedButton = (dfButton)control;
                StartCoroutine("TimerShowTooltip");
            }
            else {
                if (control == currentPressedButton ) StopCoroutine("TimerShowTooltip");
                if (HUDSkillTooltip.instance != null && HUDSkillTooltip.instance.IsVisible) HUDSkillTooltip.instance.Hide();
            }
        }

        /// <summary>
        /// Acts only if the press was not already consumed by a tooltip or a plus click and the
        /// controller is unlocked; otherwise the deny sound plays. The item is found on the parent
        /// of the clicked control, and the mouse event is consumed in both cases.
        /// </summary>
        public void OnSkillButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        { 
            if (buttonPressed && InputManager.Controller.IsLocked == false)
            {
                buttonPressed = false;
                
                SkillHUDItem item = control.transform.parent.GetComponent<SkillHUDItem>();
                switch (item.type)
                {
                    case SkillHUDItemType.Teleport:
                        InputManager.Controller.CastTeleport();
                        break;
                    case SkillHUDItemType.Ping:
                        InputManager.Controller.ActivatePing();
                        break;
                    case SkillHUDItemType.Skill:
                        InputManager.Controller.ActivateSkill(item.Slot);
                        
                        if (DrawSkillCatcher.instance != null)
                            DrawSkillCatcher.instance.UpdateMethod();

                        break;
                }

            }
            else // Button deny
            {
                AudioManager.instance.PlayGUI(GUIAudioEventCode.BUTTON_DENY);
            }
            mouseEvent.Use();
        }

        private void OnSkillActivateFailed(int index)
        {
            AudioManager.instance.PlayGUI(GUIAudioEventCode.BUTTON_DENY);
        }

        /// <summary>
        /// Runs once per press. After the hold delay, the button must still be pressed, still
        /// pressed in its own state, and still under the mouse. The tooltip appears only when the
        /// time is past buttonHoldStartTime plus the delay, the tooltip is not already visible, and
        /// the slot is within range. Clearing buttonPressed afterwards stops the release from
        /// firing the skill.
        /// </summary>
        IEnumerator TimerShowTooltip()
        {
            yield return new WaitForSeconds(buttonHoldTime);
            if (buttonPressed && currentPressedButton == dfInputManager.ControlUnderMouse && currentPressedButton.State == dfButton.ButtonState.Pressed)
            {
                if (!buttonPressed)
                {
                    buttonPressed = true;
                    buttonHoldStartTime = Time.time;
                }
                
                if (Time.time > buttonHoldStartTime + buttonHoldTime && !HUDSkillTooltip.instance.IsVisible)
                {
                    int slot = currentPressedButton.transform.parent.gameObject.GetComponent<SkillHUDItem>().Slot;
                    Debug.Log("Pressed slot: " + slot);
                    if (slot >= 0 && slot < skillItems.Length)
                    {
                        Debug.Log("Setup tooltip");
                        HUDSkillTooltip.instance.Setup(Skill.GetSkillForHeroTooltip(slot, selectedHero), currentPressedButton.transform.position, true);
                        buttonPressed = false;
                    }
                }
            }
        }

        
        protected void HideSkillTooltip()
        {
            buttonPressed = false;
            HUDSkillTooltip.instance.Hide();
        }

        /// <summary>
        /// Only gives feedback; it returns early, in this order, when there is no local hero, when
        /// the skill is missing or not activable, when the hero is teleporting, when the hero is
        /// silenced or stunned, or when there is an energy shortfall for any of five types. The
        /// skill is read from selectedHero, while the silence and energy checks use the local hero.
        /// </summary>
        public void OnSkillActivate(int index)
        {
            IHeroControllable hero = PlayerManager.instance.LocalHero;

            if (hero == null) return;
            
            Skill skill = Skill.GetSkillForHero(index, selectedHero);
            if (skill == null || !skill.IsActivable || selectedHero.State == EntityState.Teleport)
            {
                return;
            }

            if (hero.IsSilenced || hero.IsStunned)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, LanguageManager.GetLocalizedString(LocalizationKey.HUD_SILENCED));
                return;
            }

            if (hero.SkillEnergyType == EnergyType.Mana && skill.ManaCost > hero.Mana)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, LanguageManager.GetLocalizedString(LocalizationKey.HUD_NOT_ENOUGH_MANA) + " " + skill.LocalizedSkillName);
                return;
            }

            if (hero.SkillEnergyType == EnergyType.Leadership && skill.ManaCost > hero.Mana)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, LanguageManager.GetLocalizedString(LocalizationKey.HUD_NOT_ENOUGH_LEADERSHIP) + " " + skill.LocalizedSkillName);
                return;
            }

            if (hero.SkillEnergyType == EnergyType.Focus && skill.ManaCost > hero.Mana)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, LanguageManager.GetLocalizedString(LocalizationKey.HUD_NOT_ENOUGH_FOCUS) + " " + skill.LocalizedSkillName);
                return;
            }

            if (hero.SkillEnergyType == EnergyType.Stamina && skill.ManaCost > hero.Mana)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, LanguageManager.GetLocalizedString(LocalizationKey.HUD_NOT_ENOUGH_STAMINA) + " " + skill.LocalizedSkillName);
                return;
            }

            if (hero.SkillEnergyType == EnergyType.Rage && skill.ManaCost > hero.Mana)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, LanguageManager.GetLocalizedString(LocalizationKey.HUD_NOT_ENOUGH_RAGE) + " " + skill.LocalizedSkillName);
                return;
            }

            // Skills that need no target end here without any message.
            if (skill.TargetingType == Skill.TargetType.None)
            {
                return;
            }

            //entity selected
            if ( skill.TargetingType == Skill.TargetType.Entity &&
                SelectionManager.instance.SelectedEntity != null &&
                SelectionManager.instance.IsSelectedEntityEnemy &&
                ((SelectionManager.instance.SelectedEntity.EntityTeam == hero.EntityTeam) == (skill.Type == SkillType.TargetSupport) || skill.Type == SkillType.TargetAny))
            {
                return;
            }
            else
            {
                //Show to user that nedded to click on entity
                if (InputManager.InputType == InputType.Pad)
                {
                    PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(float.PositiveInfinity, LanguageManager.GetLocalizedString(LocalizationKey.HUD_PAD_SELECT_TARGET));
                }
                else
                {
                    PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(float.PositiveInfinity, LanguageManager.GetLocalizedString(LocalizationKey.HUD_SELECT_TARGET));
                }
                // The prompt stays up indefinitely; this flag lets Update hide it once targeting
                // ends.
                shownSelectTarget = true;
            }
        }

        /// <summary>
        /// When the hero has one or fewer skill points left, the pluses are hidden at the end of
        /// the frame.
        /// </summary>
        public void OnSkillUpgrade(int index)
        {
            AudioManager.instance.PlayGUI(GUIAudioEventCode.SKILL_LEVELUP);

            if (selectedHero.AviableSkillPoints <= 1)
            {
                StartCoroutine(HidePluses());
            }
        }

        /// <summary>
        /// Only gives feedback for a silenced or stunned hero; the cast itself is not handled here.
        /// </summary>
        public void OnTeleportCast()
        {
            IHeroControllable hero = PlayerManager.instance.LocalHero;
            
			if(hero == null) return;

            if (hero.IsSilenced || hero.IsStunned)
            {
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, LanguageManager.GetLocalizedString(LocalizationKey.HUD_SILENCED));
                return;
            }
        }

        public void OnPingActivate()
        {
            PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(2, LanguageManager.GetLocalizedString(LocalizationKey.HUD_PING));
        }

        public void OnPlusButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            //Prevent change skill during the game prepare.
            if (GameStateManager.Current.Type != GameStateType.PlayingGame)
            {
                return;
            }

            // Clears buttonPressed so the press that reached the plus does not also count as a
            // skill click.
            buttonPressed = false;
            SkillHUDItem item = control.transform.parent.GetComponent<SkillHUDItem>();
            InputManager.Controller.UpgradeSkill(item.Slot);

            if (onPlusButtonClick != null)
            {
                onPlusButtonClick(control, item);
            }
        }

        /// <summary>
        /// Waits until the end of the frame before hiding the pluses.
        /// </summary>
        IEnumerator HidePluses() {
            yield return new WaitForEndOfFrame();
            HidePlusSkillButtons();
            yield return 0;
        }

        public void HidePlusSkillButtons()
        {
            foreach (var item in skillItems)
            {
                item.Plus.IsVisible = false;
                item.plusParticles.SetActive(false);
            }
        }

        /// <summary>
        /// Shows or hides each plus according to whether the controller reports that slot's skill
        /// as available to the selected hero.
        /// </summary>
        public void UpdateSkillPlusButtons()
        {
            if (selectedHero == null)
            {
                return;
            }

            for (int i = 0; i < skillItems.Length; i++)
            {
                OnSetActiveUpgrade(skillItems[i], InputController.IsSkillAvailable(i, selectedHero));
            }
        }

        /// <summary>
        /// Pluses are never shown with pad input, but they are hidden with any input. The
        /// visibility check skips redundant toggles.
        /// </summary>
        private void OnSetActiveUpgrade(SkillHUDItem item, bool active)
        {
            if (active)
            {
                if (!item.Plus.IsVisible && InputManager.InputType != InputType.Pad)
                {
                    item.Plus.IsVisible = true;
                    item.plusParticles.gameObject.SetActive(true);
                }
            }
            else
            {
                if (item.Plus.IsVisible == true)
                {
                    item.Plus.IsVisible = false;
                    item.plusParticles.gameObject.SetActive(false);
                }
            }
        }

        HUDPlayerEquipmentItem currentTargetItem = null;

        public HUDPlayerEquipmentItem CurrentTargetItem
        {
            get
            {
                return this.currentTargetItem;
            }
            set
            {
                this.currentTargetItem = value;
            }
        }

        public bool SkillPressed
        {
            get
            {
                return buttonPressed;
            }
        }

        /// <summary>
        /// The last Stance value seen by Update, used to detect stance changes.
        /// </summary>
        int currentStance = 0;
        private IHeroControllable selectedHero = null;

        /// <summary>
        /// The death handler is removed from the previous hero first, so that hero's death no
        /// longer clears targeting. A non-hero entity hides the bar. Plus buttons are set up only
        /// for a locally controlled hero, and only after the frame ends.
        /// </summary>
        public void SelectEntity(IEntityControllable hero)
        {
            if (selectedHero != null)
            {
                selectedHero.onDeath -= selectedHero_onDeath;
            }

            selectedHero = hero as IHeroControllable;
           
            if (selectedHero == null)
            {
                Hide();
                return;
            }

            Refresh();
            Show();

            if (selectedHero.IsControlledByLocalInput)
            {
                StartCoroutine(UpdateSkillPlusButtonEndFrame());
            }
            selectedHero.onDeath += selectedHero_onDeath;
        }

        /// <summary>
        /// On the bound hero's death, skill targeting and ping target catching are both cancelled.
        /// </summary>
        private static void selectedHero_onDeath(IEntityControllable obj)
        {
            InputManager.Controller.CurrentTargetSkill = null;
            PingTargetManager.instance.IsCatchingTarget = false;
        }

        private IEnumerator UpdateSkillPlusButtonEndFrame()
        {
            yield return new WaitForEndOfFrame();
            UpdateSkillPlusButtons();
        }

        /// <summary>
        /// True while the indefinite select-target message from OnSkillActivate is shown.
        /// </summary>
        private bool shownSelectTarget = false;
    }
}
