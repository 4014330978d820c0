/*
 * Keeps an ability power boost that grows with the share of life the hero is missing. The loop
 * starts in OnEnableSkill and reapplies the boost every _boostDuration seconds.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class MagicItem1Tier1Skill : ScriptableSkill
    {
        int _hpMissPercentrage = 5;
        int _powerGain = 10;
        float _boostDuration = 1f;
        EntityBoost _powerBoost;

        public MagicItem1Tier1Skill()
            : base()
        {

        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            _powerBoost = new EntityBoost(0f, true, BoostType.AbilityPower, _boostDuration, hero, skillParent, skillParent.name, skillParent.NameHashCode + 778);
        }

        void PowerForMana()
        {
            // This is the percent of life lost, floored: 230 lost out of 1000 gives 23.
            int hp = Mathf.FloorToInt(((hero.LostLife / hero.MaxLife)) * 100f);
            // The boost is whole 5% steps times 10: 23 gives 4 steps, so 40.
            _powerBoost.val = (hp / _hpMissPercentrage) * _powerGain;
            hero.Controller.HandleEntityBoost(_powerBoost);
            skillParent.RunFunAfterTime(PowerForMana, _boostDuration);
        }

        public override void OnEnableSkill(Skill skill)
        {
            base.OnEnableSkill(skill);
            // This runs once straight away and then keeps rescheduling itself.
            PowerForMana();
        }
    }
}
