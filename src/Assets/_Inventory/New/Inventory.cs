/*
 * Keeps a hero's equipped items in three per-category slot lists (weapon, garment, talisman), each
 * holding one slot per tier, plus a combined list used for id lookups and stat rebuilds. Slots in
 * a category are chained, so each links to the next lower tier as child and the next higher tier
 * as parent. An item can only enter a tier once the previous tier's slot holds one of its listed
 * parents. Every successful add, remove or modify runs GenerateStats, which saves the old totals
 * and rebuilds them from all slots, then raises both events with the difference between the new
 * and old totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets._Manager;
using Assets._Shop;
using UnityEngine;

namespace Assets._Inventory.New
{
    public class Inventory : BaseInventory
    {
        /// <summary>
        /// Raised first on each successful change, with the new totals minus the previous totals
        /// rather than the totals themselves.
        /// </summary>
        public InventoryStatChangeHandler OnInventoryStatChanged;
        /// <summary>
        /// Raised after the stat event, with the changed slot and the kind of change.
        /// </summary>
        public InventoryChangeHandler OnInventoryChanged;

        private List<ISlot<IBaseItem>> _weaponSlots;
        private List<ISlot<IBaseItem>> _garmentSlots;
        private List<ISlot<IBaseItem>> _talismanSlots;
        private List<ISlot<IBaseItem>> _slots;
        private Statistics _itemsStats; //stats of all equipped items
        /// <summary>
        /// Snapshot of _itemsStats taken at the start of each rebuild; it is only used to compute
        /// the difference sent to listeners.
        /// </summary>
        private Statistics _lastItemStats;

        public Inventory(IAttackerControllable owner, int capacity)
        {
            _owner = owner;
            _itemsStats = new Statistics();
            _itemsStats.Initialize();
            _lastItemStats = new Statistics();
            _lastItemStats.Initialize();
            _weaponSlots = new List<ISlot<IBaseItem>>();
            _garmentSlots = new List<ISlot<IBaseItem>>();
            _talismanSlots = new List<ISlot<IBaseItem>>();
            ItemsLocked = false;
            Capacity = capacity;

            // Capacity is the number of slots per category, not in total.
            InitSlots(capacity);
        }

        public override IInventory<ISlot<IBaseItem>> LocalInventory
        {
            get { return this; }
        }

        public sealed override int Capacity { get; set; }
        // PROTECTED

        protected void InitSlots(int capacity)
        {
            var id = 0;

            // Each call returns the next unused id, so ids continue across categories: with
            // capacity 3, weapons get 0-2, garments 3-5 and talismans 6-8.
            id = InitSlots(capacity, ShopCategory.Weapon, id);
            id = InitSlots(capacity, ShopCategory.Garment, id);
            InitSlots(capacity, ShopCategory.Talisman, id);

            // The combined list is built only after all three category lists are filled, fixing
            // the order weapons, garments, talismans.
            _slots = new List<ISlot<IBaseItem>>();
            _slots.AddRange(WeaponSlots);
            _slots.AddRange(GarmentSlots);
            _slots.AddRange(TalismanSlots);
        }

        /// <summary>
        /// Appends capacity slots to the category's list, one per tier, and returns the id after
        /// the last one used.
        /// </summary>
        private int InitSlots(int capacity, ShopCategory category, int id)
        {
            var list = GetSlotsByCategory(category);
            for (var i = 0; i < capacity; i++)
            {
                // Index i + 1 skips the enum's first declared value, so slot 0 takes the second
                // value, slot 1 the third, and so on. A capacity equal to or above the number of
                // ItemTier values makes GetValue throw IndexOutOfRangeException.
                var tier = (ItemTier) Enum.GetValues(typeof (ItemTier)).GetValue(i + 1);
                var slot = new ItemSlot(id, capacity, ItemType.Item, tier, category);
                list.Add(slot);
                id++;
            }
            // Links are set only once the whole category list exists, since each slot needs both
            // of its neighbours.
            SetupAncestery(list);
            return id;
        }

        private void SetupAncestery(List<ISlot<IBaseItem>> itemSlotsList)
        {
            // Links by list position: with three slots, slot 0 has no child and slot 1 as parent,
            // slot 1 has slot 0 and slot 2, and slot 2 has slot 1 and no parent.
            for (int i = 0; i < itemSlotsList.Count; i++)
            {
                itemSlotsList[i].ChildSlot = i == 0 ? null : itemSlotsList[i - 1];
                itemSlotsList[i].ParentSlot = i == itemSlotsList.Count - 1 ? null : itemSlotsList[i + 1];
            }
        }

        public override bool SwitchSlots(ISlot<IBaseItem> slot1, ISlot<IBaseItem> slot2)
        {
            DebugManager.LogError("Not implemented 'SwitchSlots' in SynergyInventory.");
            return true;
        }

        /// <summary>
        /// Empties every slot in place without rebuilding stats or raising events.
        /// </summary>
        public override void Clear()
        {
            ClearSlots(GetSlotsByCategory(ShopCategory.Weapon));
            ClearSlots(GetSlotsByCategory(ShopCategory.Garment));
            ClearSlots(GetSlotsByCategory(ShopCategory.Talisman));
        }

        /// <summary>
        /// Returns null for an unknown id; otherwise returns the slot whether or not anything
        /// changed.
        /// </summary>
        protected override ISlot<IBaseItem> ModifySlot(int slotId, IBaseItem item, int itemCount)
        {
            var slot = GetSlotById(slotId);
            if (slot == null)
                return null;

            // Reference comparison: putting the same item object back does nothing and raises no
            // events.
            if (item != slot.Item)
            {
                var oldItem = slot.ModifyItem(item, _owner, itemCount);

                // Classified from the item the slot gave back and the new item, after the slot has
                // already changed.
                var action = DetermineInventoryAction(oldItem, item);

                // Must run before the events, because the difference sent to listeners comes from
                // the rebuilt totals and the snapshot this call takes.
                GenerateStats();

                // Listeners get the difference between the new totals and the old snapshot.
                CallInventoryChangeEvents(Statistics.SubstractStats(_itemsStats, _lastItemStats), slot, action);
            }
            return slot;
        }

        /// <summary>
        /// Picks a price by action. Added or swapped items use BaseShop.ItemPriceAfterTierFillUp on
        /// the new item, and a removal uses the old item's own price. Any other action uses the
        /// first item InitDataManager lists for the slot's category and tier.
        /// </summary>
        private int CalculateNewPircesForTier(IItem oldItem, IItem newItem, ISlot<IBaseItem> slot,
            InventoryAction action)
        {
            var newPrice = 0;
            switch (action)
            {
                case InventoryAction.ItemAdded:
                    newPrice = BaseShop.ItemPriceAfterTierFillUp(newItem);
                    break;
                case InventoryAction.ItemRemoved:
                    newPrice = oldItem.Price;
                    break;
                case InventoryAction.ItemRemovedAdded:
                    newPrice = BaseShop.ItemPriceAfterTierFillUp(newItem);
                    break;
                default:
                    newPrice =
                        PersistentSingleton<InitDataManager>.instance.GetItems(slot.ShopCategory,
                            slot.AcceptableItemTier)[0].Price;
                    break;
            }
            return newPrice;
        }

        public override ISlot<IBaseItem> GetSlotByItemId(Id id)
        {
            // Skips empty slots, so the first slot currently holding an item with that id is
            // returned, or null if there is none.
            return Slots.FirstOrDefault(slot => slot.Item != null && slot.ItemId == id);
        }

        public override ISlot<IBaseItem> GetSlotByAcceptableItemId(Id id)
        {
            return null;
        }


        /// <summary>
        /// Setting this rebuilds the category lists and the combined slot list from the given
        /// slots, so later id lookups and stat rebuilds use the new slots.
        /// </summary>
        public override List<ISlot<IBaseItem>> Slots
        {
            get { return _slots; }
            // Each slot is cast to ItemSlot, so a slot of another type throws
            // InvalidCastException. Slots that do not accept ItemType.Item, or that belong to no
            // listed category, are left out of every list.
            set
            {
                _weaponSlots = new List<ISlot<IBaseItem>>();
                _weaponSlots.AddRange(
                    value.Where(
                        slot =>
                            ((ItemSlot) slot).ShopCategory == ShopCategory.Weapon &&
                            slot.AcceptableItemType == ItemType.Item));

                _garmentSlots = new List<ISlot<IBaseItem>>();
                _garmentSlots.AddRange(
                    value.Where(
                        slot =>
                            ((ItemSlot) slot).ShopCategory == ShopCategory.Garment &&
                            slot.AcceptableItemType == ItemType.Item));

                _talismanSlots = new List<ISlot<IBaseItem>>();
                _talismanSlots.AddRange(
                    value.Where(
                        slot =>
                            ((ItemSlot) slot).ShopCategory == ShopCategory.Talisman &&
                            slot.AcceptableItemType == ItemType.Item));

                // Order within each category follows the order in value.
                _slots = new List<ISlot<IBaseItem>>();
                _slots.AddRange(WeaponSlots);
                _slots.AddRange(GarmentSlots);
                _slots.AddRange(TalismanSlots);
            }
        }

        public override ISlot<IBaseItem> GetSlot(int slotId)
        {
            var slots = Slots;
            // Returns the first slot with a matching id, or null if there is none.
            return slots.FirstOrDefault(slots1 => slots1.Id == slotId);
        }


        private void ClearSlots(List<ISlot<IBaseItem>> slots)
        {
            foreach (var slot in slots)
            {
                slot.Clear();
            }
        }

        /// <summary>
        ///   <para> Adds item </para>
        /// </summary>
        /// <param name="item"></param>
        public override ISlot<IBaseItem> AddItem(IBaseItem item)
        {
            // CanAddItem runs the tier and parent checks. The slot it returns is passed back even
            // when PutItem then refuses the item, in which case no stats change and no event
            // fires.
            var slot = CanAddItem(item);
            if (slot != null)
            {
                if (slot.PutItem(item, Owner))
                {
                    GenerateStats();

                    CallInventoryChangeEvents(Statistics.SubstractStats(_itemsStats, _lastItemStats), slot,
                        InventoryAction.ItemAdded);
                }
            }
            return slot;
        }


        /// <summary>
        ///   <para> Returns a slot on which the item passed can be placed based on the items tier and category </para>
        /// </summary>
        /// <param name="item"></param>
        public override ISlot<IBaseItem> CanAddItem(IBaseItem item)
        {
            if (item == null)
            {
                return null;
            }
            var slots = GetSlotsByCategory(item.ShopCategory);
            if (slots == null)
            {
                return null;
            }
            //first we are checking if tier of item is not first and if slot of type above is used
            //if none of previous condition meets we are checking parent child relationship between slots
            var previousSlotTier = BaseShop.GetPreviousTier(item.ItemTier);
            // A missing slot for the previous tier counts the same as an empty one.
            var previousSlot = slots.FirstOrDefault(slotek => slotek.AcceptableItemTier == previousSlotTier);
            var placeHolderUsed = previousSlotTier != ItemTier.None && (previousSlot == null || previousSlot.Item == null);
            var firstTierItemAdded = previousSlotTier == ItemTier.None;
            // previousSlot.Item is read only when placeHolderUsed is false, which guarantees the
            // slot exists and holds an item. Example: if the previous tier's slot holds item X,
            // the new item is accepted only if its ParentIds contains X's id.
            var parentChildRelationship = firstTierItemAdded || !placeHolderUsed && ((IItem) item).ParentIds.Any(id => id == previousSlot.Item.Id);
            if (placeHolderUsed || !parentChildRelationship)
            {
                return null;
            }

            // Only an empty slot of exactly the item's tier qualifies; a slot that is not an
            // ItemSlot becomes null through the cast, so no slot is returned.
            var emptySlot = slots.FirstOrDefault(slotek => slotek.Item == null && slotek.AcceptableItemTier == item.ItemTier) as ItemSlot;
            if (emptySlot == null)
            {
                return null;
            }
            // The slot itself makes the final check against the owner.
            return emptySlot.CheckIfCanPutItem(item, Owner) ? emptySlot : null;
        }

        public override Statistics ItemStats
        {
            get { return _itemsStats; }
        }

        public override bool RemoveItem(int slotId)
        {
            var slot = GetSlotById(slotId);
            if (slot == null)
            {
                return false;
            }
            var shopCategorySlots = GetSlotsByCategory(slot.ShopCategory);
            var nextTier = BaseShop.GetNextTier(slot.AcceptableItemTier);
            // Removal is refused when there is a next tier but no slot in this category accepts
            // it; a slot whose next tier is None can be emptied.
            if (nextTier != ItemTier.None && !shopCategorySlots.Any(s => s.AcceptableItemTier == nextTier))
                return false;

            // Returns true only when the popped item is an IItem, and stats and events follow only
            // then.
            var iitem = slot.PopItem() as IItem;
            if (iitem != null)
            {
                GenerateStats();

                CallInventoryChangeEvents(Statistics.SubstractStats(_itemsStats, _lastItemStats), slot,
                    InventoryAction.ItemRemoved);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the inventory's own lists, not copies, so changes made by callers change the
        /// inventory; an unlisted category gets a fresh empty list.
        /// </summary>
        public override List<ISlot<IBaseItem>> GetSlotsByCategory(ShopCategory shopCategory)
        {
            switch (shopCategory)
            {
                case ShopCategory.Weapon:
                    return GetWeaponSlots();
                case ShopCategory.Garment:
                    return GetGarmentSlots();
                case ShopCategory.Talisman:
                    return GetTalismanSlots();
            }
            return new List<ISlot<IBaseItem>>();
        }

        private List<ISlot<IBaseItem>> GetWeaponSlots()
        {
            return _weaponSlots;
        }

        private List<ISlot<IBaseItem>> GetGarmentSlots()
        {
            return _garmentSlots;
        }

        private List<ISlot<IBaseItem>> GetTalismanSlots()
        {
            return _talismanSlots;
        }

        protected void CallInventoryChangeEvents(Statistics itemStats, ISlot<IBaseItem> slot, InventoryAction action)
        {
            // Stat listeners are called before slot listeners, and either may be unset.
            if (OnInventoryStatChanged != null)
                OnInventoryStatChanged(itemStats);
            if (OnInventoryChanged != null)
                OnInventoryChanged(slot, action);
        }

        private ISlot<IBaseItem> GetSlotById(int slotId)
        {
            return Slots.FirstOrDefault(slot => slot.Id == slotId);
        }

        /// <summary>
        ///   <para> Adds stats of the item in the slot to the items stats </para>
        /// </summary>
        /// <param name="synItemSlot"> Slot </param>
        protected void AddStats(ISlot<IBaseItem> synItemSlot)
        {
            if (synItemSlot == null || synItemSlot.Item == null)
                return;

            // The cast to Item throws InvalidCastException for other item types.
            var item = (Item) synItemSlot.Item;

            // Counts every slot holding an item with this id, this one included.
            var addonAbilitySlots =
                GetItems(item.Id).Cast<Item>().ToList();

            // SumStats returns a new total that replaces _itemsStats. Its third argument is true
            // only when more than two slots hold this item id; for example, three slots with the
            // same id pass true.
            _itemsStats = Statistics.SumStats(_itemsStats, synItemSlot.Item.Statistics, addonAbilitySlots.Count > 2);
        }

        private List<IBaseItem> GetItems(Id itemId)
        {
            var slotsWithItem = Slots.Where(slot => slot.Item != null && slot.ItemId == itemId).ToList();
            var items = new List<IBaseItem>();
            foreach (var itemSlot in slotsWithItem)
            {
                items.Add(itemSlot.Item);
            }
            return items;
        }

        /// <summary>
        ///   <para> Rebuilds items stats from all slots, keeping the previous stats </para>
        /// </summary>
        private void GenerateStats()
        {
            // The snapshot is taken before Initialize resets _itemsStats in place, so the previous
            // totals survive for the difference sent to listeners.
            _lastItemStats = _itemsStats.Copy();
            _itemsStats.Initialize();
            // Walks the combined list, so slots set through the Slots setter are the ones counted.
            foreach (var valuePair in _slots)
            {
                AddStats(valuePair);
            }
        }

        /// <summary>
        /// Builds a new list on each read, in slot order, skipping empty slots.
        /// </summary>
        public List<IBaseItem> Items
        {
            get
            {
                var items = new List<IBaseItem>();
                foreach (var slot in Slots.Where(slot => slot.Item != null))
                {
                    items.Add(slot.Item);
                }
                return items;
            }
        }

        public List<ISlot<IBaseItem>> WeaponSlots
        {
            get { return _weaponSlots; }
        }

        public List<ISlot<IBaseItem>> GarmentSlots
        {
            get { return _garmentSlots; }
        }

        public List<ISlot<IBaseItem>> TalismanSlots
        {
            get { return _talismanSlots; }
        }

        public IAttackerControllable Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Returns null and changes nothing when no slot holds an item with this id.
        /// </summary>
        public override ISlot<IBaseItem> SetLastActivationTime(Id itemId, float lastActivationTime)
        {
            var slot = GetSlotByItemId(itemId);
            if (slot != null)
            {
                slot.LastActivationTime = lastActivationTime;
            }
            return slot;
        }

        public override float GetLastActivationTime(Id itemId)
        {
            // Reads from the first slot holding an item with this id.
            return GetSlotByItemId(itemId).LastActivationTime;
        }
    }
}
