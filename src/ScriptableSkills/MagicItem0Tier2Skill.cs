/*
 * A passive item effect with two parts. A self-rescheduling loop reapplies, each second, a mana
 * regeneration boost worth 25% of the hero's current mana regen. An onSkillUse handler, with a 25%
 * chance, backdates a used skill's activation time by half its cooldown. The handler is
 * unsubscribed in OnSkillDestroy.
 */
using UnityEngine;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class MagicItem0Tier2Skill : ScriptableSkill
    {
        private EntityBoost _resourceRegenBoost;
        private float _boostDurationTime = 1f;
        private float _cooldownReduceChance = 0.25f;
        private float _baseResourceRegen = 0.25f;
        private float _cooldownReduceRatio = 0.5f;
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // One boost object with a fixed name and id offset is reused on every tick; only its
            // value changes.
            _resourceRegenBoost = new EntityBoost(0f, true, BoostType.ManaRegen, _boostDurationTime, hero, skillParent, skillParent.name, skillParent.NameHashCode + 865);
            ((Hero)hero.LocalEntity).onSkillUse += OnSkillUse;
            skillParent.RunFunAfterTime(RegenBoost, _boostDurationTime);               
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();
            ((Hero)hero.LocalEntity).onSkillUse -= OnSkillUse;
        }

        private void RegenBoost()
        {
            // The value is read from hero.ManaRegen on each tick, so a regen of 4 gives a boost of
            // 1.
            _resourceRegenBoost.val = hero.ManaRegen * _baseResourceRegen;
            hero.Controller.HandleEntityBoost(_resourceRegenBoost);
            skillParent.RunFunAfterTime(RegenBoost, _boostDurationTime);
        }

        private void OnSkillUse(Hero _hero,Skill _skill) 
        {
            if (hero.RandomGenerator.NextDouble() <= _cooldownReduceChance)
            {
                // With a 10 second cooldown and a server time of 50, ActivationTime becomes 50 -
                // 10 * 0.5 = 45.
                _skill.ActivationTime = NetworkManager.instance.ServerTimeInSeconds - _skill.CoolDown * _cooldownReduceRatio;
        }
     }
  }
}
