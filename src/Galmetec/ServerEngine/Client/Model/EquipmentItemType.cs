/*
 * Equipment categories with None at 0 and Armor through Boots as 1 to 7.
 */
namespace Galmetec.ServerEngine.Client.Model
{
    public enum EquipmentItemType
    {
        None,
        Armor,
        Weapon,
        Potion,
        Bomb,
        Gloves,
        Belt,
        Boots
    }
}
