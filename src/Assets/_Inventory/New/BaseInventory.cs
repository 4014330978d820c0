/*
 * Base for slot inventories: subclasses supply slot lookup, adding, removing and activation-time
 * storage, and the base applies server property updates. UpdateProperties turns each slot entry
 * into an item copy or null, passes it to the subclass's ModifySlot, then records the entry's last
 * activation time. DetermineInventoryAction classifies a slot change from its old and new item.
 */
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Inventory;
using Assets._Shop;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using ItemAttribute = Assets._Network.Codes.InventoryProperty;

namespace Assets._Inventory.New
{
    public abstract class BaseInventory : IInventory<ISlot<IBaseItem>>
    {
        protected internal IAttackerControllable _owner;

        protected internal List<ISlot<IBaseItem>> _slots;
        public abstract ISlot<IBaseItem> SetLastActivationTime(Id itemId, float lastActivationTime);
        public abstract float GetLastActivationTime(Id itemId);
        public abstract ISlot<IBaseItem> CanAddItem(IBaseItem item);
        public virtual List<ISlot<IBaseItem>> Slots
        {
            // Returns a new empty list when no slots are stored, so additions to that result are
            // not kept.
            get { return _slots != null ? _slots : new List<ISlot<IBaseItem>>(); }
            // Stores an empty list instead of null, so _slots stays usable.
            set { _slots = value != null ? value : new List<ISlot<IBaseItem>>(); }
        }

        public abstract Statistics ItemStats { get; }

        public InventoryStatChangeHandler OnInventoryStatChanged { get; set; }

        public abstract IInventory<ISlot<IBaseItem>> LocalInventory { get; }
        public abstract int Capacity { get; set; }
        public bool ItemsLocked { get; set; }

        public virtual List<ISlot<IBaseItem>> GetSlotsByCategory(ShopCategory shopCategory)
        {
            return new List<ISlot<IBaseItem>>();
        }

        public abstract bool SwitchSlots(ISlot<IBaseItem> slot1, ISlot<IBaseItem> slot2);

        public abstract ISlot<IBaseItem> AddItem(IBaseItem item);

        public abstract bool RemoveItem(int slotId);

        public abstract void Clear();

        public abstract ISlot<IBaseItem> GetSlotByItemId(Id id);

        public abstract ISlot<IBaseItem> GetSlotByAcceptableItemId(Id id);

        public abstract ISlot<IBaseItem> GetSlot(int slotId);

        protected abstract ISlot<IBaseItem> ModifySlot(int slotId, IBaseItem getItemById, int count);

        /// <summary>
        /// Each key must be a boxed int slot id and each value a nested Hashtable holding ItemId
        /// (string), Count (int) and LastActivationTime (float) under byte codes. Unboxing casts
        /// don't convert, so other numeric types throw InvalidCastException.
        /// </summary>
        public void UpdateProperties(Hashtable hashtable)
        {
            foreach (System.Collections.DictionaryEntry hastable in hashtable)
            {
                Hashtable itemHashtable = (Hashtable)hastable.Value;

                int slotId = (int)hastable.Key;
                string itemId = (string)itemHashtable[(byte)ItemAttribute.ItemId];
                int count = (int)itemHashtable[(byte)ItemAttribute.Count];

                // An empty or null item id passes null, which empties the slot; otherwise a fresh
                // item copy comes from InitDataManager.
                ISlot<IBaseItem> slot = ModifySlot(slotId, (!itemId.IsEmptyOrNull() ? PersistentSingleton<InitDataManager>.instance.GetItemCopyById(new Id(itemId)) : null), count);
                // Runs after ModifySlot, so the time is keyed by the item id the slot now holds.
                SetLastActivationTime(slot.ItemId, (float)itemHashtable[(byte)ItemAttribute.LastActivationTime]);
            }
        }

        /// <summary>
        /// An old item with a null new one gives ItemRemoved, and a null old item with a new one
        /// gives ItemAdded. Every other pairing, two items or two nulls, gives ItemRemovedAdded, so
        /// None is never returned.
        /// </summary>
        public static InventoryAction DetermineInventoryAction(IBaseItem oldItem, IBaseItem newItem)
        {
            InventoryAction action = InventoryAction.None;

            if (newItem == null && oldItem != null)
                action = InventoryAction.ItemRemoved;
            else if (oldItem == null && newItem != null)
                action = InventoryAction.ItemAdded;
            else
                action = InventoryAction.ItemRemovedAdded;

            return action;
        }
    }
}
