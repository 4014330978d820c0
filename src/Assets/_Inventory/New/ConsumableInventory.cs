/*
 * Fixed-size consumable inventory in which each slot is bound to one acceptable item id and shop
 * category. Adding goes through CanAddItem to pick a slot, then PutItem, AddStats and the change
 * events; removal, clearing and server updates through ModifySlot pair the slot change with
 * RemoveStats before notifying. _itemsStats holds the running total, while _curItemStats holds the
 * last applied change and is what OnInventoryStatChanged receives. Cooldown times live on the
 * slots and are found by acceptable item id.
 */
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Shop;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Linq;

namespace Assets._Inventory.New
{
    public class ConsumableInventory : BaseInventory
    {
        /// <summary>
        /// Raised with the affected slot and action; SetLastActivationTime also raises it with
        /// InventoryAction.None.
        /// </summary>
        public InventoryChangeHandler OnInventoryChanged;

        /// <summary>
        /// Running total of the statistics of held items, exposed as ItemStats.
        /// </summary>
        private Statistics _itemsStats;
        /// <summary>
        /// Statistics of the most recent add or removal, passed to OnInventoryStatChanged.
        /// </summary>
        private Statistics _curItemStats;

        private ISlot<IBaseItem> _slotWithItemToRemove;

        public ConsumableInventory(IAttackerControllable owner, int capacity)
        {
            _owner = owner;
            // Capacity is set before InitSlots because IsValidSlotId checks indices against
            // Capacity, not against the list length.
            Capacity = capacity;

            _itemsStats = new Statistics();
            _itemsStats.Initialize();

            _curItemStats = new Statistics();
            _curItemStats.Initialize();

            ItemsLocked = false;

            InitSlots(Capacity);
        }

        public override IInventory<ISlot<IBaseItem>> LocalInventory
        {
            get { return this; }
        }

        public override int Capacity { get; set; }

        protected virtual void InitSlots(int capacity)
        {
            _slots = new List<ISlot<IBaseItem>>(capacity);
            for (int i = 0; i < capacity; i++)
            {
                // Slot 0 accepts "SwallowTier3" under Potions and every later slot accepts
                // "Grapeshot" under Bombs; with capacity 3 that is one Potions slot and two Bombs
                // slots. Each slot's Id equals its list index.
                _slots.Add(new BindedItemSlot(i, InventorySettings.currentInstance.defaultItemSlotCapacity, new Id(i == 0 ? "SwallowTier3" : "Grapeshot"), ItemType.ConsumableItem, ItemTier.None, i == 0 ? ShopCategory.Potions : ShopCategory.Bombs));
            }
        }

        public IBaseItem GetItem(Id id)
        {
            var slot = _slots.FirstOrDefault(slots => slots.ItemId == id);
            return slot == null ? null : slot.Item;
        }

        /// <summary>
        /// Returns one entry per slot holding the id, so the count is of slots, not of stacked
        /// units.
        /// </summary>
        public List<IBaseItem> GetItems(Id id)
        {
            List<IBaseItem> list = new List<IBaseItem>();

            foreach (ISlot<IBaseItem> slot in _slots)
            {
                if(slot.ItemId == id)
                    list.Add(slot.Item);
            }

            return list;
        }

        public override ISlot<IBaseItem> GetSlotByItemId(Id id)
        {
            return _slots.FirstOrDefault(slot => slot.ItemId == id);
        }

        public override ISlot<IBaseItem> GetSlotByAcceptableItemId(Id id)
        {
            // Casts every slot to BindedItemSlot, so any other slot type in the list throws
            // InvalidCastException.
            return Slots.FirstOrDefault(slot => ((BindedItemSlot)slot).AcceptableItemId == id);
        }

        public override ISlot<IBaseItem> GetSlot(int i)
        {
            if (!IsValidSlotId(i))
                return null;

            return _slots[i];
        }

        public override bool SwitchSlots(ISlot<IBaseItem> slot1, ISlot<IBaseItem> slot2)
        {
            if (slot1 == null || slot2 == null)
                return false;

            var index1 = slot1.Id;
            var index2 = slot2.Id;

            if (!IsValidSlotId(index1) || !IsValidSlotId(index2))
                return false;

            // Swaps the list entries and rewrites each slot's Id to its new index, keeping Id
            // equal to position; swapping slots 0 and 2 leaves the former slot 2 at index 0 with
            // Id 0.
            var slot = _slots[index1];
            _slots[index1] = _slots[index2];
            _slots[index1].Id = index1;
            _slots[index2] = slot;
            _slots[index2].Id = index2;

            return true;
        }

        protected bool IsValidSlotId(int itemSlotId)
        {
            // Valid ids run from 0 to Capacity - 1, which matches the list only while Capacity
            // equals the number of slots InitSlots built.
            return itemSlotId >= 0 && itemSlotId < Capacity;
        }

        public override ISlot<IBaseItem> AddItem(IBaseItem item)
        {
            ISlot<IBaseItem> slot = CanAddItem(item);

            // Stats and events follow only a successful PutItem, but the candidate slot is
            // returned either way, so a non-null result alone doesn't show the item was stored.
            if (slot != null && slot.PutItem(item, _owner))
            {
                AddStats(item);
                CallInventoryChangeEvents(_itemsStats, slot, InventoryAction.ItemAdded);
            }

            return slot;
        }

        public override ISlot<IBaseItem> CanAddItem(IBaseItem item)
        {
            List<ISlot<IBaseItem>> slots = new List<ISlot<IBaseItem>>();

            // Stackable items first try a non-full slot already holding the same id, then any
            // empty slot; null means no slot accepts the item.
            if (item.Stackable)
            {
                slots = _slots.Where(itemSlot => itemSlot.ItemId == item.Id && !itemSlot.IsFull()).ToList();
                foreach (var itemSlot in slots)
                {
                    if (itemSlot != null && itemSlot.CheckIfCanPutItem(item, _owner))
                        return itemSlot;
                }
            }

            slots = FindFreeSlots();
            foreach (var itemSlot in slots)
            {
                if (itemSlot != null && itemSlot.CheckIfCanPutItem(item, _owner))
                    return itemSlot;
            }

            return null;
        }

        public override Statistics ItemStats
        {
            get { return _itemsStats; }
        }


        protected virtual void AddStats(IBaseItem item)
        {
            if (item == null)
                return;

            // Counted after PutItem, so the item just added is included; the count > 2 flag is
            // handed to SumStats.
            var itemCount = GetItems(item.Id);
            _itemsStats = Statistics.SumStats(_itemsStats, item.Statistics, (itemCount.Count > 2));
            _curItemStats = item.Statistics;
        }

        protected virtual void RemoveStats(IBaseItem item)
        {
            if (item == null)
                return;

            var itemCount = GetItems(item.Id);
            _itemsStats = Statistics.SubstractStats(item.Statistics, _itemsStats, (itemCount.Count > 2));

            Statistics stats = new Statistics();
            stats.Initialize();
            // Sets _curItemStats to the item's statistics subtracted against a freshly initialized
            // baseline, so it describes this removal alone.
            _curItemStats = Statistics.SubstractStats(item.Statistics, stats, false); 
        }

        protected List<ISlot<IBaseItem>> FindFreeSlots()
        {
            return _slots.Where(slot => slot.Item == null).ToList();
        }

        public override bool RemoveItem(int slotId)
        {
            if (!IsValidSlotId(slotId))
                return false;

            ISlot<IBaseItem> slot = _slots[slotId];

            Item item = slot.Item as Item;
            // Only an Item with an ActiveSkill is removed; other items, empty slots and bad ids
            // return false.
            if (slot.Item != null && item != null && item.ActiveSkill != null)
            {
                PopItemAndStats(slot);

                return true;
            }

            return false;
        }

        private void PopItemAndStats(ISlot<IBaseItem> slot)
        {
            // Stores the server time as the item's last activation while the slot still holds it,
            // before PopItem; this raises OnInventoryChanged with None ahead of the ItemRemoved
            // event.
            SetLastActivationTime(slot.ItemId, Singleton<NetworkManager>.instance.ServerTimeInSeconds);
            var item = slot.PopItem();

            RemoveStats(item);

            CallInventoryChangeEvents(_curItemStats, slot, InventoryAction.ItemRemoved);
        }

        public virtual void ClearSlot(int slotId)
        {
            if (!IsValidSlotId(slotId))
                return;
            // Takes the item held by this slot itself.
            var item = GetSlot(slotId).Item;
            if (item == null)
                return;

            // Terminate and RemoveStats run before the slot is cleared, while GetItems still
            // counts the item.
            item.Terminate();
            RemoveStats(item);
            _slots[slotId].Clear();

            CallInventoryChangeEvents(_curItemStats, GetSlot(slotId), InventoryAction.ItemRemoved);
        }

        protected void CallInventoryChangeEvents(Statistics itemStats, ISlot<IBaseItem> slot, InventoryAction action)
        {
            // The stat handler gets _curItemStats first, then the change handler gets the slot and
            // action.
            if (OnInventoryStatChanged != null)
                OnInventoryStatChanged(_curItemStats);
                   
            if (OnInventoryChanged != null)
                OnInventoryChanged(slot, action);
        }

        public override void Clear()
        {
            foreach (var slot in _slots)
            {
                // ClearSlot never adds or removes list entries, so enumerating _slots here doesn't
                // throw.
                ClearSlot(slot.Id);
            }
        }

        protected override ISlot<IBaseItem> ModifySlot(int slotId, IBaseItem item, int itemCount)
        {
            if (!IsValidSlotId(slotId))
                return null;

            if (_slots[slotId].Item != null)
                RemoveStats(_slots[slotId].Item);

            // ModifyItem's result is taken as the previous item for DetermineInventoryAction; old
            // stats are removed before it and new stats added after. An empty slot given an item
            // yields ItemAdded.
            var modifyItem = _slots[slotId].ModifyItem(item, _owner, itemCount);

            if (item != null)
                AddStats(item);

            InventoryAction inventoryAction = DetermineInventoryAction(modifyItem, item);
            CallInventoryChangeEvents(_curItemStats, GetSlot(slotId), inventoryAction);

            return _slots[slotId];
        }

        public override ISlot<IBaseItem> SetLastActivationTime(Id itemId, float lastActivationTime)
        {
            if (itemId == null)
                return null;

            // The slot is found by the id it accepts, not the id it holds, so the time can be
            // stored while the slot is empty.
            ISlot<IBaseItem> slot = GetSlotByAcceptableItemId(itemId);

            if (slot != null)
            {
                slot.LastActivationTime = lastActivationTime;
            }

            // Raised even when no slot accepts the id, in which case the slot passed is null.
            if (OnInventoryChanged != null)
                OnInventoryChanged(slot, InventoryAction.None);

            return slot;
        }

        public override float GetLastActivationTime(Id itemId)
        {
            ISlot<IBaseItem> slot = GetSlotByAcceptableItemId(itemId);

            if(slot != null)
            {
                return GetSlotByAcceptableItemId(itemId).LastActivationTime;
            }
            // Returns 0 when no slot accepts the id.
            return 0;
        }
    }
}
