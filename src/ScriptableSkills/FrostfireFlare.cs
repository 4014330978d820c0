/*
 * Damages each non-allied target its bullet hits, adding 20% per Ember stack on the target before
 * ability-power scaling. The class does not override Activate, so all of its work happens on hit.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class FrostfireFlare : ScriptableSkill
    {
        private string dmgStr;

        public FrostfireFlare()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = commands[0];
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            if (target.EntityTeam == hero.EntityTeam) return;

            int emberCount = GetStackCount("Ember", target.NonEffectBoosts);
            float dmgTotal = CalcStr(dmgStr);

            // Base 50 with 2 Ember stacks gives 50 * 1.4 = 70 before scaling.
            dmgTotal = dmgTotal * (1f + 0.2f * emberCount);

            dmgTotal = ScaleToAP(dmgTotal);

            target.Controller.HandleHit(dmgTotal, hero, skillParent);
        }
    }
}
