/*
 * On each released auto-attack, this skill applies a stacking armor reduction to the target, sized
 * from that target's current armor.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class DamageItem1Tier2Skill : ScriptableSkill
    {
        float _armorBoostDuration = 5f;
        int _maxStacks = 3;
        float _baseArmorDecrease = 0.2f;
        EntityBoost _armorDeboost;
        public DamageItem1Tier2Skill()
            : base()
        {

        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // One boost object is passed to every target, and its value is overwritten before each
            // use.
            _armorDeboost = new EntityBoost(0, false, BoostType.Armor, _armorBoostDuration, hero, skillParent, skillParent.name, skillParent.NameHashCode + 444, _maxStacks);
            ((Hero)hero.LocalEntity).OnAutoAttackRelease += ArmorReduceOnHit;
        }

        void ArmorReduceOnHit(IAttackerControllable attacker, IEntityControllable target)
        {
            // The value is negative 20% of the target's armor: 50 armor gives -10.
            _armorDeboost.val = -target.Armor * _baseArmorDecrease;
            target.Controller.HandleEntityBoost(_armorDeboost);
        }
    }
}
