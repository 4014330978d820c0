/*
 * Wraps an inventory so that changes made through its slot-changing methods are also recorded for
 * sending. Each change is first applied to the wrapped inventory, then UpdateSlot writes a
 * snapshot of every touched slot into modified, keyed by slot id. Lookups and properties pass
 * straight through. GetAllSlots builds a full snapshot of all slots in the same shape without
 * touching modified. A null inventory leaves the sender disabled, so UpdateSlot and GetAllSlots
 * then do nothing.
 */
using Assets._Debug;
using Assets._Inventory.New;
using Assets._Network.Codes;
using ItemProperty = Assets._Network.Codes.InventoryProperty;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using UnityEngine;

namespace Assets._Network.Sender.NewInventory
{
    public class InventorySender : IInventory<ISlot<IBaseItem>>
    {
        /// <summary>
        /// Holds one entry per slot id, and each entry is a Hashtable keyed by byte ItemProperty
        /// codes. A later update of the same slot replaces the earlier entry, so only the latest
        /// state of each slot is kept.
        /// </summary>
        internal Hashtable modified;
        /// <summary>
        /// False only when the constructor got a null inventory, in which case modified also stays
        /// null; the guards on it keep UpdateSlot from writing into that null table.
        /// </summary>
        readonly bool enabled;

		/// <summary>
		/// Inventory is assigned even when it is null, so the pass-through members still reach it;
		/// only the recording is switched off.
		/// </summary>
		public InventorySender(_Inventory.New.BaseInventory inventory, HeroSender heroSender)
		{
			Inventory = inventory;
			if (inventory == null)
			{
				DebugManager.LogError("Inventory is null!");
			}
			else
			{
				modified = new Hashtable();
				enabled = true;
			}
		}

		public BaseInventory Inventory { get; private set; }

        public void UpdateSlot(ISlot<IBaseItem> slot)
		{
			if (!enabled) return;
			var dict = new Hashtable();
			// A slot without an item id is stored as an empty string, so the value in the snapshot
			// is never null.
			dict[(byte)ItemProperty.ItemId] = slot.ItemId != null ? slot.ItemId.Value : string.Empty;
			dict[(byte)ItemProperty.Count] = slot.Count;
			dict[(byte)ItemProperty.LastActivationTime] = slot.LastActivationTime;
			modified[slot.Id] = dict;
		}

		/// <summary>
		/// Marks every slot as modified, for example after Clear.
		/// </summary>
		public void UpdateAllSlots()
		{
			foreach (var slot in Inventory.Slots)
			{
				UpdateSlot(slot);
			}
		}

		/// <summary>
		/// Reads the live slots directly rather than modified, so it returns the whole inventory
		/// regardless of what has been recorded. When disabled it returns an empty table.
		/// </summary>
		public Hashtable GetAllSlots()
		{
			Hashtable hash = new Hashtable();
			if (!enabled) return hash;
			
			foreach (var slot in Inventory.Slots)
			{
				Hashtable dict = new Hashtable();
				dict[(byte)ItemProperty.ItemId] = slot.ItemId != null ? slot.ItemId.Value : string.Empty;
				dict[(byte)ItemProperty.Count] = slot.Count;
				dict[(byte)ItemProperty.LastActivationTime] = slot.LastActivationTime;

				hash[slot.Id] = dict;
			}

			return hash;
		}

        public int Capacity
        {
            get { return Inventory.Capacity; }
        }

        /// <summary>
        /// Both slots are recorded after the swap whether or not the switch reported success.
        /// </summary>
        public bool SwitchSlots(ISlot<IBaseItem> slotId1, ISlot<IBaseItem> slotId2)
        {
            var retVal = Inventory.SwitchSlots(slotId1, slotId2);
			UpdateSlot(slotId1);
			UpdateSlot(slotId2);
            return retVal;
        }

        /// <summary>
        /// The returned slot is recorded only when it exists and holds an item; otherwise a warning
        /// is logged and the slot, possibly null, is returned unchanged.
        /// </summary>
        public ISlot<IBaseItem> AddItem(IBaseItem item)
        {
            var slt = Inventory.AddItem(item);
			if(slt != null && slt.Item != null)
			{
				UpdateSlot(slt);
			}
			else
			{
				DebugManager.LogWarning("Cannot add item!");
			}
            return slt;
        }
        
        /// <summary>
        /// After removal the slot is fetched again by id, so the recorded snapshot shows its
        /// emptied state.
        /// </summary>
        public bool RemoveItem(int slotId)
        {
            var retVal = Inventory.RemoveItem(slotId);
			UpdateSlot(Inventory.GetSlot(slotId));
            return retVal;
        }

        public void Clear()
        {
            Inventory.Clear();
            UpdateAllSlots();
        }

        /// <summary>
        /// Applies incoming properties without recording them, so values that arrive this way are
        /// not queued back into modified.
        /// </summary>
        public void UpdateProperties(Hashtable hashtable)
        { 
            Inventory.UpdateProperties(hashtable);
        }
        
        public ISlot<IBaseItem> GetSlotByItemId(_Common.Id id)
        {
            return Inventory.GetSlotByItemId(id);
        }
        
        public ISlot<IBaseItem> GetSlotByAcceptableItemId(_Common.Id id)
        {
            return Inventory.GetSlotByAcceptableItemId(id);
        }

        public ISlot<IBaseItem> GetSlot(int slotId)
        {
            return Inventory.GetSlot(slotId);
        }
        
        public List<ISlot<IBaseItem>> GetSlotsByCategory(_Shop.ShopCategory shopCategory)
        {
            return Inventory.GetSlotsByCategory(shopCategory);
        }

        public List<ISlot<IBaseItem>> Slots
        {
            get { return Inventory.Slots; }
			set { Inventory.Slots = value; }
        }

        /// <summary>
        /// This hides rather than overrides ToString, so the inventory's text is only returned when
        /// the call goes through the InventorySender type.
        /// </summary>
        public new string ToString()
        {
            return Inventory.ToString();
        }
        
        public ISlot<IBaseItem> SetLastActivationTime(_Common.Id itemId, float lastActivationTime)
        {
            var slot = Inventory.SetLastActivationTime(itemId, lastActivationTime);
			UpdateSlot(slot);
            return slot;
        }
        
        public float GetLastActivationTime(_Common.Id itemId)
        {
            return Inventory.GetLastActivationTime(itemId);
        }

        public ISlot<IBaseItem> CanAddItem(IBaseItem item)
        {
            return Inventory.CanAddItem(item);
        }

        public _Common.Statistics ItemStats
        {
            get { return Inventory.ItemStats; }
        }

        public InventoryStatChangeHandler OnInventoryStatChanged
        {
            get { return Inventory.OnInventoryStatChanged; }
            set { Inventory.OnInventoryStatChanged = value; }
        }

        public IInventory<ISlot<IBaseItem>> LocalInventory
        {
            get { return Inventory; }
        }

        public bool ItemsLocked
        {
            get { return Inventory.ItemsLocked; }
            set { Inventory.ItemsLocked = value; }
        }
    }
}
