/*
 * Contracts for a shop and its per-category pricing settings: a shop lists its items, checks and
 * performs purchases against a wallet and inventory, and computes an item's int price from the
 * item and the inventory.
 */
using Assets._Common;
using Assets._Inventory.New;
using System.Collections.Generic;

namespace Assets._Shop
{
    public interface IShop
    {
        Id Id { get; }
        /// <summary>
        /// Takes the same arguments as CanBuyItem, so a caller can check first and then buy with
        /// identical inputs.
        /// </summary>
        IItem Buy(Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory);
        List<IItem> AvilableItems { get; }
        ShopType ShopType { get; }
        bool CanBuyItem(Id id, IWallet wallet, IInventory<ISlot<IBaseItem>> inventory);
        IShopCategoryPreferences CategoriesPreferences { get; }
        Assets._Controllable.BasicEntity.Entity Vendor { get; }
        int CalculateItemPrice(IItem item, IInventory<ISlot<IBaseItem>> inventory);
    }

    /// <summary>
    /// Per-category settings holding two float lists of price increases, one for synergy items and
    /// one for coating synergy items.
    /// </summary>
    public interface IShopCategoryPreference
    {
        ShopCategory ShopCategory { get; }
        List<float> SynergyItemPricesIncrease { get; }
        List<float> CoatingSynergyItemPricesIncrease { get; }
    }
}
