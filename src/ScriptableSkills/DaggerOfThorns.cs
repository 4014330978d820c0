/*
 * Skill script whose bullet deals one AP-scaled hit to an enemy non-minion and then force-explodes
 * if still live. Initialize reads the damage formula and subscribes to the hero's auto-attack
 * start. PostInitialize applies the three customization values and, one second later, builds an
 * attack boost. Each auto attack on a target beyond 5.5 units then reapplies that boost.
 */
using System;
using UnityEngine;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Effects.Skills.ScriptableSkills;

namespace ScriptableSkills
{
    public class DaggerOfThorns : ScriptableSkill, IMakesDamage
    {
        private string dmgStr;
        private IEntityControllable lastDryadTarget;

        private EntityBoost dryadSightBoost;
        private float customDmgScale;
        private float customRange;
        private float customCooldown;

        #region IMakesDamage Impementation
        /// <summary>
        /// Reports the same value that a bullet hit deals.
        /// </summary>
        float IMakesDamage.Damage
        {
            get { return CalcFullDmg(); }
        }
        #endregion

        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(0);

            ((Hero)hero.LocalEntity).OnAutoAttackStart += DryadSightUpdate;
        }

        public override void PostInitialize()
        {
            this.skillParent.RunFunAfterTime(InitDryadSight, 1f);
            // Customization value 0 is a damage bonus fraction: 0.2 gives a 1.2 multiplier.
            customDmgScale =   CustomizationValue(0) + 1;
            customRange =      CustomizationValue(1);
            customCooldown =   CustomizationValue(2);
            skillParent.Range += customRange;
            skillParent.ChangeCoolDown(-customCooldown);
        }

        private void InitDryadSight()
        {
            this.dryadSightBoost = new EntityBoost(0, true, BoostType.Attack, 1, hero, hero.GetSkill(3), "Dryad sight", this.skillParent.NameHashCode + 10, 1);
        }

        private void DryadSightUpdate(IAttackerControllable attacker, IEntityControllable target)
        {
            if(target != null && !hero.HasInRange(target, 5.5f))
            {
                // The boost value is recomputed on each such attack: a DamageBase of 60 gives 9.
                this.dryadSightBoost.val = 0.15f * hero.DamageBase;
                hero.Controller.HandleEntityBoost(this.dryadSightBoost);
            }
            this.lastDryadTarget = target;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            if (target.EntityTeam != hero.EntityTeam && target.EntityType != EType.Minion)
            {
                var mainDmg = CalcFullDmg();
                target.Controller.HandleHit(mainDmg, hero, skillParent);

                // Only a bullet that has not exploded yet is forced to explode, and only after the
                // damage is applied.
                if (lastBullet != null && !lastBullet.IsExploded)
                {
                    lastBullet.ForceExplode();
                }
            }
        }

        private float CalcFullDmg()
        {
            return ScaleToAP(CalcStr(dmgStr)) * customDmgScale;
        }
    }
}
