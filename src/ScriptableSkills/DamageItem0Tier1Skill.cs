/*
 * On each auto-attack the hero releases, this skill reapplies a stacking attack boost whose value
 * grows with the boost's current stack count.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class DamageItem0Tier1Skill : ScriptableSkill
    {
        EntityBoost _damageBoost;
        int _maxDamageStacks = 3;
        int _damageBoostActiveTime = 5;
        int _baseDamage = 10;
        public DamageItem0Tier1Skill()
            : base()
        {

        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // The stack cap _maxDamageStacks and the active time are passed to the boost
            // constructor, and the value is set on each hit.
            _damageBoost = new EntityBoost(0, true, BoostType.Attack, _damageBoostActiveTime, hero, skillParent, skillParent.name, skillParent.NameHashCode + 666, _maxDamageStacks);
            ((Hero)hero.LocalEntity).OnAutoAttackRelease += OnHitDamageBoost;
        }

        void OnHitDamageBoost(IAttackerControllable attacker, IEntityControllable target)
        {
            // The value is set before reapplying, from the count already held: with 2 stacks it
            // becomes 20.
            _damageBoost.val = _baseDamage * _damageBoost.stackCount;
            hero.Controller.HandleEntityBoost(_damageBoost);
        }
    }
}
