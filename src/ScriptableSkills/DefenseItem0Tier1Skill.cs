/*
 * Whenever this hero receives a hit, the skill rolls a chance. On success it damages every living
 * enemy hero within _skillRange and applies a bleeding boost to each. The hit handler is hooked in
 * Initialize and unhooked in OnSkillDestroy. The bleed boost is built in OnEnableSkill, so
 * enabling has to come before any successful roll.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using UnityEngine;
using QTree;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    /// <summary>
    /// When hit, may damage and bleed living enemy heroes near this hero.
    /// </summary>
    public class DefenseItem0Tier1Skill : ScriptableSkill
    {
        enum UsedFX
        {
            Hit = 0
        }
        float _skillRange = 2.75f;
        float _activeTime = 5f;
        float _entityMaxHPRatio = 0.05f;
        double _baseChance;
        EntityBoost _bleedingDeboost;

        public DefenseItem0Tier1Skill()
            : base()
        {

        }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            hero.LocalEntity.onRecieveHit += OnRecieveHit;
        }

        public override void OnEnableSkill(Skill skill)
        {
            base.OnEnableSkill(skill);
            // One bleed boost, with value 1 and an active time of 5, is reused for every target.
            _bleedingDeboost = new EntityBoost(1f, false, BoostType.Bleeding, _activeTime, hero, skillParent, skillParent.name, skillParent.NameHashCode + 106);
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();
            hero.LocalEntity.onRecieveHit -= OnRecieveHit;
        }

        void OnRecieveHit(IEntityControllable arg1, float arg2, IAttackerControllable arg3, Skill arg4)
        {
            // NextDouble returns a value in [0, 1), so _baseChance acts as the chance per hit
            // received.
            if (hero.RandomGenerator.NextDouble() <= _baseChance)
            {
                // The search is on the x/z plane around this hero, not around the attacker.
                List<Entity> bleedingTargets = QuadTreeFinder.FindCircle(new Vector2(hero.Position.x, hero.Position.z), _skillRange);
                for (int i = 0; i < bleedingTargets.Count; ++i)
                {
                    // Any living enemy hero in range qualifies.
                    if (bleedingTargets[i].EntityType == EType.Hero && bleedingTargets[i].EntityTeam != hero.EntityTeam && bleedingTargets[i].IsAlive)
                    {
                        // Damage is 5% of each target's own maximum life: 800 gives 40.
                        bleedingTargets[i].Controller.HandleHit(bleedingTargets[i].MaxLife * _entityMaxHPRatio, hero, skillParent);
                        bleedingTargets[i].Controller.HandleEntityBoost(_bleedingDeboost);
                    }
                }
            }
        }
    }
}
