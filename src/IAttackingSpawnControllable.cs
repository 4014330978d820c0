/*
 * Combines the attacker and spawn contracts, adding a Skill and a UseSkill call.
 */
using Assets._Controllable.BasicEntity;

public interface IAttackingSpawnControllable : IAttackerControllable, ISpawnControllable
{
    Skill Skill { get; }
    void UseSkill();
}
