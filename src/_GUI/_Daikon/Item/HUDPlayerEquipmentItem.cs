/*
 * One consumable button in the HUD. HUDConsumables hands it its parent, and on inventory changes
 * an ItemSlot whose count and icon it shows. Its shader swaps between active and inactive as the
 * parent decides each frame. While a cooldown is flagged, Update polls the remaining use time from
 * the local hero's consumable inventory, cached at game start. That time drives the radial fill
 * and the seconds label. A short press uses the item through the input controller, while holding
 * the button for buttonHoldTime opens the tooltip and cancels the use.
 */
using UnityEngine;
using System.Collections;
using _GUI._Daikon.HUD;
using Assets._Manager;
using Assets._Controller.Dispatcher;
using Assets._Common;
using Assets._Inventory.New;
using Assets._Controller;
using Assets;
using Assets._Controllable.BasicEntity;
using Assets.game;

namespace _GUI._Daikon.Item
{
	using Item = Assets._Inventory.New.Item;
	
    public class HUDPlayerEquipmentItem : HUDElement
    {
        public dfLabel number;
        public dfTextureSprite icon;
        public dfButton skillButton;
		public Shader shaderActive;
        public Shader shaderInactive;
        
        public dfLabel cooldownLabel;
        public dfRadialSprite cooldownSprite;

        public dfButton target;
        public dfButton queue;

        protected ItemSlot itemSlot;

        public HUDItemTooltip itemTooltip;

        public dfSprite controllerIcon;
		
		/// <summary>
		/// Seconds the button must stay pressed before the tooltip opens.
		/// </summary>
		private float buttonHoldTime = 0.25f;
		
        private float cooldown;
        private bool isActive = true;
        public bool ButtonActivated
        {
            get { return buttonActivated; }
        }
		/// <summary>
		/// True while a cooldown is being displayed; Update clears it once no time is left.
		/// </summary>
		private bool buttonActivated;
        private int cooldownCount;
        private Skill skill;
        
        private Item _item;

        private HUDConsumables parent;

        #region UNITY

        protected override void Awake()
        {
            base.Awake();
            // Clears all visuals, so an empty button shows nothing until Setup(ItemSlot) gives it
            // a slot.
            RemoveItem();
            GameManager.instance.onGameStartEvent += InitOnGameStart;
        }
		
		protected override void Start()
        {
            base.Start();
            // The controller glyph is shown only for gamepad input.
            if (InputManager.InputType == InputType.Pad)
            {
                controllerIcon.Show();
            }
            else
            {
                controllerIcon.Hide();
            }
        }

        public void OnEnable() {
			// Without a controller, no failure handler is subscribed; OnDisable applies the same
			// check before unsubscribing.
			if (InputManager.Controller == null) 
				return;
			InputManager.Controller.onConsumableUseFailed += OnConsumableUseFailed;
		}
 
		public void OnDisable() {
			if (InputManager.Controller == null) 
				return;
			InputManager.Controller.onConsumableUseFailed -= OnConsumableUseFailed;
		}
		
		protected void OnDestroy()
        {
            if (GameManager.instance)
            {
                GameManager.instance.onGameStartEvent -= InitOnGameStart;
            }
        }
		
		void InitOnGameStart()
		{
			// Update and Setup measure TimeLeftToUse against this inventory.
			if(PlayerManager.instance.LocalHero != null)
				_consumableInventory = PlayerManager.instance.LocalHero.ConsumableInventory.LocalInventory;
		}

        #endregion
		
		

        public void Setup(HUDConsumables HudConsumables)
        {
            parent = HudConsumables;
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                // When the icon or its material is missing, the new value is dropped and isActive
                // keeps its old value.
                if (isActive == value || icon == null || icon.RenderMaterial == null) return;
                isActive = value;
                if (isActive)
                {
					icon.RenderMaterial.shader = shaderActive;
                }
                else
                {
				    icon.RenderMaterial.shader = shaderInactive;
                }
            }
        }

        public void OnItemButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // The tooltip timer clears buttonPressed when it opens the tooltip, so a click that
            // ends a long hold does not use the item.
            if (!buttonPressed || itemSlot == null) return;
            buttonPressed = false;
            InputManager.Controller.UseConsumable(itemSlot.Id);
        }

        private void OnConsumableUseFailed(int index)
        {
            // Failures are broadcast for any slot index; only the matching button plays the deny
            // sound.
            if (itemSlot == null || index != itemSlot.Id)
            {
                return;
            }
            
            AudioManager.instance.PlayGUI(GUIAudioEventCode.BUTTON_DENY );
        }
		
		private void Activate()
		{
			var dispatcher = PlayerManager.InputDispatcher;
			if (dispatcher != null) {
				// Other buttons holding the same item start showing their cooldown before the use
				// is dispatched.
				parent.ActivateButtonsWithItem (itemSlot, itemSlot.ItemId);
				PlayerManager.InputDispatcher.UseItem (ItemSlot.ItemId, ItemSlot.Id);
			}
		}

        void Update()
        {
            // Nothing is tracked for empty buttons or for items that are not consumables.
            if (itemSlot == null || itemSlot.Item == null || Item.ItemType != ItemType.ConsumableItem) return;

            if (buttonActivated)
            {
                var timeLeft = Item.TimeLeftToUse(_consumableInventory);
                if (timeLeft > 0)
                {
                    // Example: a 30 s cooldown with 12.4 s left gives a fill of about 0.41 and a
                    // label of 13.
                    var progress = timeLeft / _item.Cooldown;
                    if (CoolDown != progress)
                    {
                        CoolDown = progress;
                        CooldownCount = Mathf.CeilToInt(timeLeft);
                    }
                }
                else
                {
                    buttonActivated = false;
                    CoolDown = 0;
                    CooldownCount = 0;
                }
            }

            // The target marker follows the controller: it is set while the controller's target
            // skill is this item's active skill.
            if (InputManager.Controller.CurrentTargetSkill != null &&
                InputManager.Controller.CurrentTargetSkill.name == _item.ActiveSkillId.Value)
            {
                isTarget = true;
            }

            
            if(itemSlot != null  && itemSlot.Item != null && _item.ActiveSkillId.Value != null){
				
				// Once targeting moves away, the marker clears, and the select-target message is
				// hidden if this button had been showing it.
				if(InputManager.Controller.CurrentTargetSkill == null || InputManager.Controller.CurrentTargetSkill.name != _item.ActiveSkillId.Value){
					
					if(isTarget && GUIManager.instance.GameLayout != null){
						GUIManager.instance.GameLayout.HUDQuickMessage.Hide();
					}
					
					isTarget = false;
				}
			}
        }



        public void RemoveItem()
        {
			isTarget = false;
			
			icon.IsVisible = false;
            number.IsVisible = false;
            cooldownLabel.IsVisible = false;
            cooldownSprite.IsVisible = false;
        }

        public void Setup(ItemSlot itemSl)
        {
            // An empty or missing slot only hides the visuals; itemSlot and the item keep their
            // previous values.
            if (itemSl == null || itemSl.Item == null || itemSl.Count <= 0)
            {
                RemoveItem();
                return;
            }
            ItemSlot = itemSl; 
            _item = (Item)itemSl.Item;
			number.Text = SlotCountToString(itemSl);
            number.IsVisible = true;
            icon.IsVisible = true;
            Icon = itemSl.Item.Icon;
            // Starts inactive; outside the manual-respawn case, HUDConsumables.Update recomputes
            // this every frame.
            IsActive = false;
            
            // An item still cooling down, for example after a slot refresh, resumes its cooldown
            // display.
            if (_item.TimeLeftToUse(_consumableInventory) > 0)
            {
                ActivateButton();
            }
        }

        private string SlotCountToString(ItemSlot itemSlot)
        {
            // Zero or negative counts print as an empty string.
            return itemSlot.Count > 0 ? itemSlot.Count.ToString() : string.Empty;
        }

        #region properties

		public void ActivateButton()
		{
			buttonActivated = true;
		}
		
        public void CastSkill()
        {
            if (skill == null || !skill.IsActivable || skill.LocallyLocked) return;
            var dispatcher = PlayerManager.InputDispatcher;
            InputManager.Controller.CurrentTargetSkill = null;
            // Untargeted skills fire immediately and entity skills use the current selection. Any
            // other skill enters target mode with an indefinite select-target message, which
            // Update hides once targeting changes.
            if (skill.TargetingType == Skill.TargetType.None)
            {
                dispatcher.UseSkill(skill, (SkillParams)null);
				Singleton<SkillManager>.instance.DestroySkill(skill);
				Activate();
            }
            else
            {
                GUIManager.instance.GameLayout.HUDSkills.CurrentTargetItem = this;
                if (skill.TargetingType == Skill.TargetType.Entity && SelectionManager.instance.SelectedEntity != null)
                {
                    Debug.Log("Casting skill skill.TargetingType: " + skill.TargetingType);
                    dispatcher.UseSkill(skill, SelectionManager.instance.SelectedEntity);
                }
                else
                {
                    Debug.Log("Casting skill skill.TargetingType: " + skill.TargetingType);
                    isTarget = true;
                    InputManager.Controller.CurrentTargetSkill = skill;
                    GUIManager.instance.GameLayout.HUDQuickMessage.Show(Mathf.Infinity, LanguageManager.GetLocalizedString(LocalizationKey.HUD_SELECT_TARGET));
                }
            }
        }
        
        private void DisplayCooldown(float val)
        {
            if (cooldown > 0)
            {
                cooldownSprite.IsVisible = true;
                cooldownSprite.Enable();
                cooldownSprite.FillAmount = cooldown;
            }
            else
            {
                cooldownSprite.IsVisible = false;
                cooldownSprite.Disable();
            }
        }

        public float CoolDown
        {
            get { return cooldown; }
            set
            {
                // Negative values clamp to 0, which hides the radial sprite.
                cooldown = value <= 0 ? 0 : value;
                DisplayCooldown(cooldown);
            }
        }

        public int CooldownCount
        {
            get { return cooldownCount; }
            set
            {
                cooldownCount = value;
                DisplayCooldownCount(cooldownCount);
            }
        }

        private void DisplayCooldownCount(int i)
        {
            // The label is hidden when no whole seconds remain.
            cooldownLabel.IsVisible = (i > 0);
            cooldownLabel.Text = cooldownCount.ToString();
        }

        public string Number
        {
            get { return number.Text; }
            set { number.Text = value; }
        }

        public Texture2D Icon
        {
            set { icon.Texture = value; }
        }

        public ItemSlot ItemSlot
        {
            get { return itemSlot; }
            set { itemSlot = value; }
        }

        public Item Item
        {
            get { return _item; }
        }

		/// <summary>
		/// Target and queued state live only in the visibility of these marker buttons.
		/// </summary>
		public bool isTarget 
		{
			get { return target.IsVisible; }
			set { target.IsVisible = value; }
		}

        public bool isQueued
        {
            get { return queue.IsVisible; }
            set { queue.IsVisible = value; }
        }


        #endregion

		private bool buttonPressed;
		private float buttonHoldStartTime;
	    private IInventory<ISlot<IBaseItem>> _consumableInventory;
		
		IEnumerator TimerShowTooltip () {

			yield return new WaitForSeconds (buttonHoldTime);
			// The tooltip opens only if the same press is still held after the wait and no skill
			// tooltip is showing. It then clears buttonPressed so that the release does not use
			// the item.
			if (buttonPressed && skillButton.State == dfButton.ButtonState.Pressed) {

				if(Time.time > buttonHoldStartTime + buttonHoldTime)
                {

                    if (!HUDSkillTooltip.instance.IsVisible)
                    {
					
                        Debug.Log("Setup tooltip");
                        itemTooltip.Setup(_item, transform.position);
                        buttonPressed = false;
                    }
                }
			}
		}
		
		public void OnButtonStateChanged(dfControl control, dfButton.ButtonState value)
        {
			if (value == dfButton.ButtonState.Pressed) {
				buttonPressed = true;
				// Started by name so that StopCoroutine with the same name can cancel it on
				// release.
				StartCoroutine ("TimerShowTooltip");
			} else {
				// Any other button state cancels the pending tooltip and hides both tooltips.
				StopCoroutine ("TimerShowTooltip");
				
				if(HUDSkillTooltip.instance != null && HUDSkillTooltip.instance.IsVisible)
					HUDSkillTooltip.instance.Hide ();
				
				itemTooltip.Hide();

            }
        }

    }
}
