/*
 * Skill script that hits the hero's attack target once, if it is targetable, and spawns an effect
 * at the target's position.
 */
using System;
using UnityEngine;

using Assets._Controllable;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class Slash : ScriptableSkill
    {
        private string dmgStr;
        private float dmg;

        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Damage);
        }

        public override bool Activate()
        {
            if (hero.AttackTarget != null && hero.AttackTarget.IsTargetable)
            {
                var attack = hero.GetSkill(2);
                // Skill 2 must hold a WorldBreak script; its CustomDmgBoost plus 1 is the
                // multiplier, and that skill is also passed to CalcStr. Example: an AP-scaled 100
                // with a 0.2 boost gives 120.
                float dmgBoost = 1 + ((WorldBreak)attack.ScriptableSkill).CustomDmgBoost;

                dmg = ScaleToAP(CalcStr(dmgStr, attack)) * dmgBoost;
                // The hit adds the hero's Damage: 120 plus 50 gives 170.
                hero.AttackTarget.Controller.HandleHit(dmg + hero.Damage, hero, skillParent);
                EffectManager.CreateFxEffect<Transform>(
                    skillParent.FXEffects[0],
                    EffectManager.Transform,
                    hero.AttackTarget.Position,
                    Quaternion.identity);
            }

            return true;
        }
    }
}
