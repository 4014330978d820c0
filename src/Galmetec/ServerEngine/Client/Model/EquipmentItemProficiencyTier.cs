/*
 * Tiers whose name digits match their int values, Tier0 through Tier3.
 */
namespace Galmetec.ServerEngine.Client.Model
{
    public enum EquipmentItemProficiencyTier
    {
        Tier0,
        Tier1,
        Tier2,
        Tier3
    }
}
