/*
 * Kinds of inventory items, including mutagens, consumables and three synergy-related types.
 */
namespace Assets._Inventory.New
{
    public enum ItemType
    {
        Item,
        Mutagen,
        ConsumableItem,
        CoatingSynergyItem,
        SynergyItem,
        Synergy
    }
}
