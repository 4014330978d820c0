/*
 * Pushes enemies away from the hero, then stuns, disarms and damages them. Activate ends the
 * hero's Garotte stealth and fixes the damage for this cast. OnBulletHit then uses that damage on
 * every target the projectile hits. Initialize reads the stat expressions and builds the reused
 * disarm boost. PostInitialize reads the customization values. Activate has to run before any hit,
 * because dmg is only set there.
 */
using System;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Common;
using UnityEngine;

namespace ScriptableSkills
{
    public class Aard : ScriptableSkill
    {
        /// <summary>
        /// These stat expressions are kept as strings and only evaluated by CalcStr when the skill
        /// fires or hits.
        /// </summary>
        private string pushRangeStr;
        private string stunTimeStr;
        private string dmgStr;

        /// <summary>
        /// A single disarm boost instance is built once and applied unchanged to every target hit.
        /// </summary>
        private EntityBoost disarmBoost;

        private float dmg;

        private float customDmgScale;
        private float customStun;
        private float customKnockback;

        public Aard() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            pushRangeStr = GetScriptableVal(SkillDescriptionStatisticType.Knockback);
            stunTimeStr = GetScriptableVal(SkillDescriptionStatisticType.Stun);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);

            disarmBoost = new EntityBoost(1, false, BoostType.Disarm, 3, hero, skillParent, string.Empty);
        }

        public override void PostInitialize()
        {
            base.PostInitialize();

            // Customization slot 0 is a bonus fraction added to 1. For example, 0.2 gives a damage
            // multiplier of 1.2.
            customDmgScale = 1.0f + CustomizationValue(0);
            customStun = CustomizationValue(1);
            customKnockback = CustomizationValue(2);

        }

        /// <summary>
        /// The movement-slot skill is cast to Garotte, so that slot must hold a Garotte. Otherwise
        /// the cast throws before dmg is set.
        /// </summary>
        public override bool Activate(Vector3 beg, Vector3 end)
        {
            ((Garotte)hero.GetSkill(SkillSlot.Movement).ScriptableSkill).BreakSkillUse();

            // The damage is cached here, so every hit from one activation deals the same amount.
            dmg = ScaleToAP(CalcStr(dmgStr)) * customDmgScale ;
            return true;
        }


        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            // Only enemy movers are affected. Allies and anything that cannot move return before
            // any push, stun or damage.
            if (!target.IsMover || target.EntityTeam == hero.EntityTeam)
            {
                return;
            }
            var dir = (target.Position - hero.Position);
            dir.Normalize();


            float pushRange = CalcStr(pushRangeStr);

            var mover = (IMoverControllable)target;

            // The push continues along the line from the hero through the target. For example,
            // with the hero at the origin, the target at (3,0,0), pushRange 2 and customKnockback
            // 1, the destination is (6,0,0).
            var dest = (target.Position + dir * (pushRange + customKnockback));
            
            const float flyTime = 0.15f;
            mover.Controller.SlideToPosition(dest, flyTime);

            float val = CalcStr(stunTimeStr);

            // The stun includes flyTime so it also covers the slide. For example, a base stun of 1
            // plus 0.15 plus a custom 0.5 gives 1.65 seconds.
            EntityBoost entityBoost = new EntityBoost(1, false, BoostType.Stunned, val + flyTime + customStun, hero, skillParent, string.Empty);
            target.Controller.HandleEntityBoost(entityBoost);
            target.Controller.HandleEntityBoost(disarmBoost);
            
            target.Controller.HandleHit(dmg, hero, skillParent);
        }
    }
}
