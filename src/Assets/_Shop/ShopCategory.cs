/*
 * Byte-backed shop categories: None at 0, then Potions through Talisman as 1 to 6.
 */
namespace Assets._Shop
{
    public enum ShopCategory : byte
    {
        None,
        Potions,
        Traps,
        Bombs,
        Weapon,
        Garment,
        Talisman
    }
}
