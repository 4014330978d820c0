/*
 * Attacker contract with a SiegeSkill and a UseSkill call that takes a target position.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

public interface ISiegeControllable : IAttackerControllable
{
    void UseSkill(Vector3 position);
    Skill SiegeSkill { get; }
}
