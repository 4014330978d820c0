/*
 * Runs a shop that stocks every item in InitDataManager. Buying checks only that the id is stocked
 * and not already held, then adds the looked-up item to the inventory. The wallet is never charged
 * or read. Selling, buy-and-sell and pricing do nothing and return false, null and 0.
 */
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Inventory;
using Assets._Inventory.New;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 0618

namespace Assets._Shop
{

    // ReSharper disable once InconsistentNaming
    public class ChestShop : IShop
    {

        public ChestShop(Entity chestVendor, IShopCategoryPreferences categoriesPreferences)
        {
            Vendor = chestVendor;
            // Builds a new list at construction, so items added to InitDataManager afterwards are
            // not stocked.
            AvilableItems = PersistentSingleton<InitDataManager>.instance.Items.Cast<IItem>().ToList();
            CategoriesPreferences = categoriesPreferences;
        }

        public Id Id { get; private set; }

        public List<IItem> AvilableItems { get; private set; }

        public ShopType ShopType { get; private set; }

        public IShopCategoryPreferences CategoriesPreferences { get; private set; }

        public Entity Vendor { get; private set; }



        public IItem Buy(Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {
            // Stock and duplicate checks run before any item is fetched or added.
            if (!CanBuyItem(id, wallet, inventory)) return null;

            // The item is fetched from InitDataManager by id rather than taken from the
            // AvilableItems entry.
            var item = PersistentSingleton<InitDataManager>.instance.GetItemCopyById(id);
            if (item == null)
                return null;

            // A null from AddItem counts as failure, which logs a warning and returns null to the
            // caller.
            if (inventory.AddItem(item) == null)
            {
                UnityEngine.Debug.LogWarning("Cannot add item " + id.Value + " <<ID retItem>> " + item);
                return null;
            }

            return (IItem)item;
        }


        public bool CanBuyItem( Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {

            var item = AvilableItems.FirstOrDefault(it => it.Id == id);
            if (item == null) return false;
            // Only one of each item id is allowed: holding that id in any slot blocks the
            // purchase.
            if (inventory.GetSlotByItemId(id) != null) return false;

            return true;
        }

        public bool Sell(Id itemId, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {
            return false;
        }

        public IItem SellBuyItem(Id buyItemId, Id sellItemId, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory)
        {
            return null;
        }

        public int CalculateItemPrice(IItem item, IInventory<ISlot<IBaseItem>> inventory)
        {
            return 0;
        }

    }
    
}
