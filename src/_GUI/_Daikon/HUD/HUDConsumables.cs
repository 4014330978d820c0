/*
 * Drives the consumable buttons for the selected hero. SelectHero rebinds the panel to that hero's
 * consumable inventory, subscribes UpdateEquipmentSlot to its change event and refreshes every
 * slot. Each inventory slot's Id picks the button in consumablesList that it feeds. Each frame,
 * Update recomputes whether each button is usable or queued from the hero's state, the inventory
 * lock, the unlock event and the game state. A static instance points at the live component
 * between Awake and OnDestroy.
 */
using UnityEngine;
using _GUI._Daikon.Item;
using System.Collections.Generic;
using Assets._Inventory.New;
using Assets;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;


namespace _GUI._Daikon.HUD
{
    public class HUDConsumables : HUDElement
    {
		
		public static HUDConsumables instance;
        public HUDPlayerEquipmentItem[] consumablesList;
        protected ConsumableInventory inventory;

        private bool _isInited;
        private dfScrollPanel panel;

        private IHeroControllable selectedHero;
        private bool _playerUnlocked;
        
        protected override void Start()
        {
            base.Start();
            GameManager.instance.onPlayersUnlockedEvent += OnPlayerUnlock;
            GameManager.instance.onGameStartEvent += OnGameStartEvent;
        }
		
		protected void OnDestroy()
        {
            instance = null;
            if (GameManager.instance)
            {
                GameManager.instance.onGameStartEvent -= OnGameStartEvent;
                GameManager.instance.onPlayersUnlockedEvent -= OnPlayerUnlock;
            }
			
			if(inventory != null)
			{
				inventory.OnInventoryChanged -= UpdateEquipmentSlot;
				inventory = null;
			}
        }
        
        void OnPlayerUnlock()
        {
            _playerUnlocked = true;
            foreach (var t in consumablesList)
                t.IsActive = true;
        }

        protected override void Awake()
        {
            base.Awake();
            instance = this;
            if (_isInited) return;
            foreach (var t in consumablesList)
                t.Setup(this);
        }
        
        void OnGameStartEvent()
        {
           if(PlayerManager.instance.LocalHero == null) return;
            // Captures the local hero's inventory at game start; a later SelectHero call replaces
            // it.
            inventory = (ConsumableInventory)((Hero)PlayerManager.instance.LocalHero.LocalEntity).ConsumableInventory;
            _isInited = true;
        }

        

        public void UpdateEquipment()
        {
            UpdateEquipmentSlots(inventory.Slots);
        }
        
        public void UpdateEquipmentSlots(List<ISlot<IBaseItem>> slots)
        {
			int emptySlots = 0;
			ItemSlot currentSlot = null;
			
            for (int i = 0; i < slots.Count; i++)
            {
                // Slots are cast to ItemSlot, so the list must hold only that type.
                currentSlot = (ItemSlot)slots[i];
                SetupItem(currentSlot);
				if (currentSlot.Item == null)
					emptySlots++;
            }
			
			// The panel is shown once any slot holds an item; nothing here hides it again.
			if (emptySlots < slots.Count)
			{
				Show();
			}
        }

        public void UpdateEquipmentSlot(ISlot<IBaseItem> slot, InventoryAction action)
        {
            if (slot == null) return;
			SetupItem((ItemSlot)slot);
			
			int emptySlots = 0;
			foreach (ISlot<IBaseItem> it in inventory.Slots) 
			{
				if (it.Item == null) emptySlots++;
			}
			
			// The refill sound plays only when the change left every slot filled and players are
			// not locked.
			if (emptySlots == 0 && !GameManager.instance.ArePlayersLocked)
            {
                AudioManager.instance.PlayGUI(GUIAudioEventCode.CONSUMABLES_REFILL);
            }
        }

        void Update()
        {
            if (selectedHero == null) return;
            // A dead hero waiting on manual respawn marks every button queued and leaves IsActive
            // untouched.
            if (selectedHero.IsManualRespawning && selectedHero.State == Assets._Controllable.BasicEntity.EntityState.Dead)
            {
                for (int i = 0; i < consumablesList.Length; i++)
                {
                    consumablesList[i].isQueued = true;
                }
            }
            else
            {
                for (int i = 0; i < consumablesList.Length; i++)
                {
                    // A button is usable only when items and players are unlocked and the hero is
                    // not world-banned. The hero must also be alive, the match not over, and the
                    // button must hold an item.
                    consumablesList[i].IsActive = !inventory.ItemsLocked && _playerUnlocked && !selectedHero.IsWorldBaned &&
                        selectedHero.State != Assets._Controllable.BasicEntity.EntityState.Dead && GameStateManager.Current.Type != GameStateType.AfterGame && consumablesList[i].Item != null;
                    // The queued marker shows on the button whose item Id matches the hero's
                    // queued item.
                    consumablesList[i].isQueued = (selectedHero.ItemInQueue != null &&
                        (consumablesList[i].Item != null && consumablesList[i].Item != null && selectedHero.ItemInQueue.Id == consumablesList[i].Item.Id));
                }
            }
        }

        private void SetupItem(ItemSlot itemSlot)
        {
            // The slot Id is the index into consumablesList, and ids outside 0..Length-1 are
            // ignored; for example, slot 5 with four buttons changes nothing.
            if (itemSlot == null
                || itemSlot.Id >= consumablesList.Length
                || itemSlot.Id < 0) return;
            consumablesList[itemSlot.Id].Setup(itemSlot);
        }

		public void SelectHero(IHeroControllable hero)
		{
			if (hero == null || hero.ConsumableInventory == null)
            {
				Hide();
                return;
			}
			
			// Unsubscribing the old inventory first keeps a previous hero's changes from updating
			// these buttons.
			if (inventory != null && inventory.OnInventoryChanged != null)
			{
				inventory.OnInventoryChanged -= UpdateEquipmentSlot;
			}
			
			selectedHero = hero;
			
			inventory = (ConsumableInventory)((Hero)hero.LocalEntity).ConsumableInventory;
			
			if (inventory != null)
			{
				inventory.OnInventoryChanged += UpdateEquipmentSlot;
			}
			
			UpdateEquipment();
		}

		public void ActivateButtonsWithItem(ItemSlot itemSlot, Assets._Common.Id itemId)
		{
			foreach (HUDPlayerEquipmentItem current in consumablesList)
            {
				// Flags the other buttons that hold the same item in a different slot with more
				// than one unit, so their cooldown display starts alongside this one's.
				if(current.Item != null && current.Item.Id == itemId && itemSlot.Id != current.ItemSlot.Id && current.ItemSlot.Count > 1)
				{
					current.ActivateButton ();
				}
			}
		}
    }
}
