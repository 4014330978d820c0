/*
 * Holds one item instance together with a count of stacked copies, bounded by Capacity. PutItem
 * validates through the overridable CheckIfCanPutItem, then stores and initializes the first item
 * or just raises Count. PopItem lowers Count and clears at zero, and ModifyItem replaces the
 * contents outright. The held instance is initialized with the buyer when stored and terminated
 * when cleared or replaced.
 */
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Shop;

namespace Assets._Inventory.New
{
    public class ItemSlot : ISlot<IBaseItem>
    {
        private int _count;

        // Constructors

        public ItemSlot(int id, int capacity, ItemType acceptableType, ItemTier acceptaleItemTier, ShopCategory shopCategory)
        {
            Id = id;
            Count = 0;
            Capacity = capacity;
            AcceptableItemType = acceptableType;
            AcceptableItemTier = acceptaleItemTier;
            ShopCategory = shopCategory;
            Item = null;
            LastActivationTime = -9999;
        }

        // Public interface

        public int Id { get; set; }

        public int Capacity { get; private set; }

        public ItemTier AcceptableItemTier { get; private set; }

        public ShopCategory ShopCategory { get; private set; }

        public ItemType AcceptableItemType { get; private set; }

        public IBaseItem Item { get; private set; }

        public ISlot<IBaseItem> ChildSlot { get; set; }

        public ISlot<IBaseItem> ParentSlot { get; set; }

        public Id ItemId
        {
            get { return Item == null ? null : Item.Id; }
        }

        public float LastActivationTime { get; set; }

        public IBaseItem ModifyItem(IBaseItem item, IAttackerControllable buyer, int count)
        {
            // The current item is terminated first, even if the same instance is passed back, and
            // is then returned; a null item or a count of zero or less empties the slot.
            if (Item != null)
                Item.Terminate();

            if (item == null || count <= 0)
            {
                Count = 0;
                IBaseItem itemForRemoval = Item;
                Item = null;
                return itemForRemoval;
            }
            else
            {
                IBaseItem itemForRemoval = Item;
                Item = item;
                Item.Initialize(buyer);
                Count = count;
                return itemForRemoval;
            }
        }

        public virtual bool PutItem(IBaseItem item, IAttackerControllable buyer)
        {
            if (CheckIfCanPutItem(item, buyer))
            {
                if (Item == null)
                {
                    // Later puts only raise Count; the instance they pass is neither stored nor
                    // initialized.
                    Item = item;
                    Count = 1;
                    item.Initialize(buyer);
                }
                else if (Item != null)
                {
                    Count += 1;
                }

                return true;
            }

            return false;
        }

        public virtual bool CheckIfCanPutItem(IBaseItem item, IAttackerControllable buyer)
        {
            // For example, with Capacity 1 a second put is refused even for a stackable item of
            // the same id, because IsFull already holds.
            return (buyer != null) && (item != null) && (item.ItemType == AcceptableItemType) &&
                   (item.ItemTier == AcceptableItemTier) && !IsFull() &&
                   ((Item == null) || ((Item != null) && Item.Stackable && (Item.Id == item.Id)));
        }

        public virtual IBaseItem PopItem()
        {
            if (Item == null)
            {
                Count = 0;
                return null;
            }

            // Each pop returns the same instance; with Count 2 the first pop leaves Count 1, the
            // second leaves 0, and Clear terminates the instance just returned.
            IBaseItem itemForExtraction = Item;
            Count -= 1;
            if (Count <= 0)
            {
                Clear();
            }

            return itemForExtraction;
        }

        public bool IsFull()
        {
            return Count >= Capacity;
        }

        public void Clear()
        {
            if (Item != null)
                Item.Terminate();
            Item = null;
            Count = 0;
        }

        public int Count
        {
            get { return _count; }
            // Negative values clamp to zero, so lowering Count from 0 keeps it at 0.
            private set { _count = (value >= 0) ? value : 0; }
        }
    }
}
