/*
 * Gives each released auto-attack a chance to deal an extra hit to its target, equal to the
 * attacker's base damage times _criticalDamageRatio.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class DamageItem0Tier2Skill : ScriptableSkill
    {
        double _baseChance = (1f / 3f);
        float _criticalDamageRatio = 1.0f;
        public DamageItem0Tier2Skill()
            : base()
        {

        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            ((Hero)hero.LocalEntity).OnAutoAttackRelease += Critical;

        }

        void Critical(IAttackerControllable attacker, IEntityControllable target)
        {
            // NextDouble returns a value in [0, 1), so about one attack in three passes this
            // check.
            if (hero.RandomGenerator.NextDouble() <= _baseChance)
            {
                target.Controller.HandleHit(attacker.DamageBase * _criticalDamageRatio, attacker, skillParent);
            }
        }
    }
}
