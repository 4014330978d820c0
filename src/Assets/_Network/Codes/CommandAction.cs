/*
 * Byte codes for commands, from None at 0 through movement, attack, skill, teleport, item buy, use
 * and sell, joystick and queue actions. Codes follow declaration order, so inserting a member
 * shifts every later code.
 */
namespace Assets._Network.Codes
{
    enum CommandAction : byte
    {
        None,
        MoveToPositionOnMap,
        AttackOrFollow,
        UseSkill,
        IncreaseSkillLvl,
        AttackNextTarget,
        Teleport,
        BuyItem,
        UseItem,
        SellItem,
        MoveJoystick,
        SellAndBuyItem,
        RemoveSkillInQueue,
        AttackNextTargetInDirection,
        SlashScreenCounter
    }
}
