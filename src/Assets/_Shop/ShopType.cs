/*
 * Three shop kinds: Base 0, Field 1, Chest 2.
 */
namespace Assets._Shop
{
    public enum ShopType
    {
        Base,
        Field,
        Chest
    }
}
