/*
 * Two modifier positions: Prefix 0 and Suffix 1.
 */
namespace Assets._OutGame
{
    public enum EquipmentModifierType
    {
        Prefix,
        Suffix
    }
}
