/*
 * Attacker contract exposing four read-only Skill properties: SkillOnSelectAndSee, SkillOnHit,
 * SkillOnSee and SkillOnLineColide.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public interface IEntityActivatorControllable : IAttackerControllable
{
    Skill SkillOnSelectAndSee { get; }
    Skill SkillOnHit { get; }
    Skill SkillOnSee { get; }
    Skill SkillOnLineColide { get; }
}
