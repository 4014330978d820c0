/*
 * Byte codes for entity actions: casting a skill, teleporting or using an item.
 */
namespace Assets._Network.Codes
{
    enum EntityAction : byte
    {
        CastSkill,
        Teleport,
        UseItem
    }
}
