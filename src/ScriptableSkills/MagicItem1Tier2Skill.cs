/*
 * A passive item effect that, once a second, reapplies a mana regeneration boost worth 10% of the
 * hero's current mana regen. RegenBoost reschedules itself through skillParent after each run, and
 * the first run comes one second after Initialize.
 */
using UnityEngine;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class MagicItem1Tier2Skill : ScriptableSkill
    {
        private EntityBoost _resourceRegenBoost;
        private float _boostDurationTime = 1f;
        private float _baseResourceRegen = 0.1f; // %10
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            _resourceRegenBoost = new EntityBoost(0f, true, BoostType.ManaRegen, _boostDurationTime, hero, skillParent, skillParent.name, skillParent.NameHashCode+2365);
            skillParent.RunFunAfterTime(RegenBoost, _boostDurationTime);               
        }

        private void RegenBoost()
        {
            // Recomputed on each tick from the current regen, so a regen of 5 gives a boost of
            // 0.5.
            _resourceRegenBoost.val = hero.ManaRegen * _baseResourceRegen;
            hero.Controller.HandleEntityBoost(_resourceRegenBoost);
            skillParent.RunFunAfterTime(RegenBoost, _boostDurationTime);
        }
    }
}
