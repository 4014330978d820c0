/*
 * When the hero is hit, this skill may grant flat armor and magic resist boosts together, at most
 * once per _cooldown seconds. The handler is hooked in Initialize and removed in OnSkillDestroy.
 */
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class DefenseItem1Tier1Skill : ScriptableSkill
    {
        enum UsedFX
        {
            Hit = 0,
        }
        float _baseArmor = 0.1f;
        float _baseMagicResist = 0.1f;
        double _hitChance;
        float _workTime = 5f;
        float _cooldown = 5f;
        float _lastBoostOccurTime;
        EntityBoost _armorBoost;
        EntityBoost _magicResistBoost;
        public DefenseItem1Tier1Skill()
            : base()
        {

        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // Both boosts have fixed values of 0.1, last _workTime, and use different id offsets
            // (106 and 126).
            _magicResistBoost = new EntityBoost(_baseMagicResist, true, BoostType.MagicResist, _workTime, hero, skillParent, skillParent.name, skillParent.NameHashCode + 106);
            _armorBoost = new EntityBoost(_baseArmor, true, BoostType.Armor, _workTime, hero, skillParent, skillParent.name, skillParent.NameHashCode + 126);
            hero.Controller.onHandleHit += HandleHit;
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();
            hero.Controller.onHandleHit -= HandleHit;
        }

        void HandleHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            // _lastBoostOccurTime starts at 0, so nothing triggers before 5 seconds of game time.
            // After a trigger at 12, the next can come at 17.
            if (_lastBoostOccurTime + _cooldown <= Time.time)
            {
                if (hero.RandomGenerator.NextDouble() <= _hitChance)
                {
                    // The timestamp is set only on a successful roll, so a failed roll does not
                    // start the cooldown.
                    _lastBoostOccurTime = Time.time;
                    hero.Controller.HandleEntityBoost(_magicResistBoost);
                    hero.Controller.HandleEntityBoost(_armorBoost);
                }
            }
        }
    }
}
