/*
 * Item tiers from None through Basic and Advanced to Peak, numbered 0 to 3 in that order.
 */
namespace Assets._Inventory.New
{
    public enum ItemTier
    {
        None,
        Basic,
        Advanced,
        Peak
    }
}
