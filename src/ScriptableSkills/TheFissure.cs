/*
 * Consumes TheBreach stacks on the enemies a projectile hits. Activate caches the scaled damage.
 * OnBulletHit acts only on a targetable enemy that is not a building and has at least one breach.
 * It removes the breaches, deals damage multiplied by their count and spawns a hit effect. Movers
 * also get a slow that grows with the count and is sized from their base move speed.
 */
using Assets._Controllable._EntityPreferences;
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Effects.Skills;
using Assets._Effects.Skills.ScriptableSkills;

namespace ScriptableSkills
{
    public class TheFissure : ScriptableSkill, IMakesDamage
    {
        private EntityBoost slow;
        private string dmgStr;

        private float dmg;

        private float customDmgScale;
        private float customSlow;
        private float customSlowUptime;

        #region IMakesDamage
        float IMakesDamage.Damage { get { return CalcFullDmg(); } }
        #endregion

        public TheFissure() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(0);
            // A single slow boost is shared by all targets. Its value is rewritten for each target
            // just before it is applied.
            slow = new EntityBoost(0.0f, false, BoostType.MSpeed, 3, hero, skillParent, string.Empty);
        }

        public override void PostInitialize()
        {
            base.PostInitialize();
            customDmgScale = CustomizationValue(0) + 1.0f;
            customSlow = CustomizationValue(1);
            customSlowUptime = CustomizationValue(2);
            // The extra uptime is added once, to the 3-second base duration.
            slow.activeTime +=  customSlowUptime;
        }

        public override bool Activate()
        {
            dmg = CalcFullDmg();
            return true;
        }


        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            if (!target.IsTargetable || target.EntityTeam == hero.EntityTeam || target.IsBuilding)
            {
                return;
            }

            // The count is read before the stacks are removed, because both the damage and the
            // slow depend on it.
            var breachCount = TheBreach.GetBreachesCount(hero, target);
            if (breachCount == 0)
            {
                return;
            }
            TheBreach.RemoveBreachStacks(hero, target);

            target.Controller.HandleHit(dmg*breachCount, hero, skillParent);

            var dummyEffect = skillParent.FXEffects[(int)UsedFX.HIT_FX];
            
            EffectManager.CreateFxEffect<Transform>(dummyEffect, EffectManager.instance.trans, target.Position, target.Rotation);

            if (!target.IsMover)
            {
                return;
            }
            // For example, 2 breaches with a customSlow of 0.05 give 0.1 + 0.4 + 0.05 = 0.55. With
            // a base speed of 4, the slow value becomes -2.2.
            var slowFactor = 0.1f + 0.2f * breachCount + customSlow;

            var mover = ((IMoverControllable)target);
            slow.val = -slowFactor*mover.MoveSpeedBaseValue;
            mover.Controller.HandleEntityBoost(slow);
        }

        private float CalcFullDmg()
        {
           return ScaleToAP(CalcStr(dmgStr)) * customDmgScale;
        }

        enum UsedFX
        {
            HIT_FX = 0,
        }
    }
}
