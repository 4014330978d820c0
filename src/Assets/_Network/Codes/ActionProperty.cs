/*
 * Byte keys for action message fields, running from ID at 0 and Time at 1 through skill, target,
 * position and item slot data.
 */
namespace Assets._Network.Codes
{
    enum ActionProperty : byte
    {
        ID,
        Time,
        ActionType,
        SkillId,
        SkillName,
        SkillLevel,
        AttackTarget,
        Position,
        StartPosition,
        EndPosition,
        CurvePoints,
        ItemId,
        ItemSlotId
    }
}
