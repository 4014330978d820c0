/*
 * On each released auto-attack, this skill reapplies a stacking attack-speed boost to the hero,
 * sized from the hero's current attack speed.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class DamageItem1Tier1Skill : ScriptableSkill
    {
        float _attackSpeedDecrease = 0.1f;
        int _maxAttackSpeedStacks = 3;
        float _boostDurationTime = 5f;
        int _currentAttackSpeedStacks;
        EntityBoost _attackSpeedBoost;

        public DamageItem1Tier1Skill()
            : base()
        {

        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // The boost is built once with its duration and stack cap, and only its value changes
            // per attack.
            _attackSpeedBoost = new EntityBoost(0, true, BoostType.ASpeed, _boostDurationTime, hero, skillParent, skillParent.name, skillParent.NameHashCode + 777, _maxAttackSpeedStacks);
            ((Hero)hero.LocalEntity).OnAutoAttackRelease += AttackSpeed;
        }

        void AttackSpeed(IAttackerControllable attacker, IEntityControllable target)
        {
            // The value is 10% of current attack speed, recomputed before every reapplication: 1.5
            // gives 0.15.
            _attackSpeedBoost.val = hero.AttackSpeed * _attackSpeedDecrease;
            hero.Controller.HandleEntityBoost(_attackSpeedBoost);
        }

    }
}
