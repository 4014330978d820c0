/*
 * Implements a shop whose stock is the full item list from InitDataManager, loaded once at
 * construction. Buying looks up an item by Id, prices it with CalculateItemPrice, checks the
 * wallet and the inventory, and only then takes the cash. The Can... methods run the same checks
 * without changing anything. Static helpers step between item tiers by their position in the
 * ItemTier enum.
 */
namespace Assets._Shop
{
    using System.Collections.Generic;
    using System.Linq;

    using Assets._Common;
    using Assets._Controllable.BasicEntity;
    using Assets._Inventory;
    using Assets._Inventory.New;

    public class BaseShop : IShop
    {
        protected List<IItem> _avilableItems;

        public BaseShop(Entity vendor, IShopCategoryPreferences shopCategoryPreferences = null)
        {
            this.ShopType = ShopType.Base;
            this._avilableItems = PersistentSingleton<InitDataManager>.instance.Items.Cast<IItem>().ToList();
            this.Vendor = vendor;
            // Without given preferences a new ShopCategoryPreferences is used, so
            // CategoriesPreferences is not null after construction.
            this.CategoriesPreferences = shopCategoryPreferences ?? new ShopCategoryPreferences();
        }

        public Id Id { get; private set; }

        public ShopType ShopType { get; protected set; }

        public IShopCategoryPreferences CategoriesPreferences { get; private set; }

        public Entity Vendor { get; private set; }

        public IItem Buy(Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {
            // Returns null on any null argument, an unknown id, too little cash or a refused add.
            // The cash check runs before AddItem, so the item is only added when it can be paid
            // for, and cash is taken only after a successful add.
            if (id == null || wallet == null || inventory == null)
                return null;

            //find selected item 
            IItem itemek = this._avilableItems.FirstOrDefault(availableItem => availableItem.Id == id);

            //if not item return null
            if (itemek == null)
                return null;

            //calculate item price
            int price = this.CalculateItemPrice(itemek, inventory);

            //check if hero has enough money && if there is place in inventory and add item
            if (wallet.Cash < price || inventory.AddItem(itemek) == null)
            {
                return null;
            }
            else
            {
                //pay for item
                wallet.Cash -= price;

                //return bought item
                return itemek;
            }
        }

        /// <summary>
        /// The price is the item's listed Price; the inventory argument doesn't affect it.
        /// </summary>
        public int CalculateItemPrice(IItem item, IInventory<ISlot<IBaseItem>> inventory)
        {
            //item price given
            int itemPrice = item.Price;

            return itemPrice;
        }

        public static int ItemPriceAfterTierFillUp(IItem item)
        {
            // Divides the price by the tier fill-up ratio from InventorySettings and truncates
            // toward zero, e.g. price 250 with ratio 2 gives 125.
            return (int)((item.Price / InventorySettings.currentInstance.baseShopSameTierPriceRatio));
        }

        /// <summary>
        /// Needs both enough cash and room in the inventory. The id is expected to name an
        /// available item, because the price is read from the item GetItem returns.
        /// </summary>
        public bool CanBuyItem(Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {
            //find selected item 
            IItem item = GetItem(id, wallet, inventory);

            //if hero has enough money && if there is place in inventory
            return wallet.Cash >= this.CalculateItemPrice(item, inventory) && inventory.CanAddItem(item) != null;
        }

        /// <summary>
        /// Returns null for any null argument or an id not in the stock.
        /// </summary>
        private IItem GetItem(Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {
            if (id == null || wallet == null || inventory == null)
                return null;
            
            //find selected item 
            IItem itemek = this._avilableItems.FirstOrDefault(availableItem => availableItem.Id == id);

            return itemek;
        }

        public bool CanAffordItem(Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {
            //find selected item 
            IItem item = GetItem(id, wallet, inventory);
            //if hero has enough money
            return wallet.Cash >= this.CalculateItemPrice(item, inventory);
        }

        public bool CanAddItem(Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {
            //find selected item 
            IItem item = GetItem(id, wallet, inventory);
            //if there is place in inventory
            return inventory.CanAddItem(item) != null;
        }

        public List<IItem> AvilableItems
        {
            get
            {
                return _avilableItems;
            }
            private set
            {
                _avilableItems = value;
            }
        }

        public IEnumerable<IItem> GetItems(ShopCategory shopCategory, ItemTier itemTier)
        {
            return this._avilableItems.Where(item => item.ShopCategory == shopCategory && item.ItemTier == itemTier);
        }

        public static ItemTier GetNextTier(ItemTier itemTier)
        {
            var allValues = System.Enum.GetValues(typeof(ItemTier));

            // Treats the tier's integer value as its index into the array of ItemTier values, so
            // it relies on tiers numbered 0, 1, 2 and so on; stepping past the last tier gives
            // ItemTier.None.
            if ((int)itemTier + 1 >= allValues.Length)
                return ItemTier.None;
            return (ItemTier)allValues.GetValue((int)itemTier + 1);
        }

        public static ItemTier GetPreviousTier(ItemTier itemTier)
        {
            var allValues = System.Enum.GetValues(typeof(ItemTier));

            // A tier with value 0 has no previous tier and gives ItemTier.None.
            if ((int)itemTier - 1 < 0)
                return ItemTier.None;
            return (ItemTier)allValues.GetValue((int)itemTier - 1);
        }
    }
}
