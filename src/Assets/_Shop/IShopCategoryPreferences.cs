/*
 * Collection of category preferences addressed by ShopCategory, with lookup, add, remove, clear
 * and a count.
 */
namespace Assets._Shop
{
    public interface IShopCategoryPreferences
    {
        IShopCategoryPreference GetPreference(ShopCategory shopCategory);
        bool AddPreference(IShopCategoryPreference preference);
        void RemovePreference(ShopCategory shopCategory);
        void Clear();
        int Count { get; }
    }
}
