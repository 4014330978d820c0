/*
 * Keeps an ability power boost that grows with the share of mana the hero is missing. A
 * self-rescheduling loop recomputes and reapplies it every _boostDuration seconds.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class MagicItem0Tier1Skill : ScriptableSkill
    {
        int _manaMissPercentrage = 10;
        int _powerGain = 5;
        float _boostDuration = 1f;
        EntityBoost _powerBoost;
        public MagicItem0Tier1Skill()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            _powerBoost = new EntityBoost(0f, true, BoostType.AbilityPower, _boostDuration, hero, skillParent, skillParent.name, skillParent.NameHashCode + 566);
            skillParent.RunFunAfterTime(PowerForMana, 0f);
        }

        void PowerForMana()
        {
            // This is the percent of mana lost, floored: 37 lost out of 100 gives 37.
            int mana = Mathf.FloorToInt(((hero.LostMana / hero.MaxMana)) * 100f);
            // Integer division counts whole 10% steps: 37 gives 3, and 3 times 5 is 15.
            _powerBoost.val = (mana / _manaMissPercentrage) * _powerGain;
            hero.Controller.HandleEntityBoost(_powerBoost);
            // The loop period equals the boost's duration.
            skillParent.RunFunAfterTime(PowerForMana, _boostDuration);
        }

        public override void OnEnableSkill(Skill skill)
        {
            base.OnEnableSkill(skill);
            PowerForMana();
        }
    }
}
