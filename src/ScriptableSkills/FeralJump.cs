/*
 * A leap skill. Activate only slides the hero up to the target, and the slow and the damage land
 * later in OnBulletHit, when the skill's bullet hits.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class FeralJump : ScriptableSkill
    {
        private string dmgStr;
        private string slowFactorStr;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = commands[0];
            slowFactorStr = commands[1];
        }

        public override bool Activate(IEntityControllable target)
        {
            // The end point lies on the line from the target toward the hero, at the sum of both
            // radii from the target's center, so the hero stops touching the target rather than
            // overlapping it.
            hero.Controller.SlideToPosition(target.Position + (hero.Position - target.Position).normalized * (hero.Radius+target.Radius), 0.3f);
            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            if (target.IsMover)
            {
                float slowFactor = CalcStr(slowFactorStr);
                // The formula result is negated so that a positive slowFactor lowers movement
                // speed, for 4 seconds.
                EntityBoost boost = new EntityBoost(-slowFactor, false, BoostType.MSpeed, 4f, hero, skillParent);
                target.Controller.HandleEntityBoost(boost);
            }

            float dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            target.Controller.HandleHit(dmg, hero, skillParent);
        }
    }
}
