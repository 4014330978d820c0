/*
 * On each bullet hit against a non-allied target, applies a "Burning Ember" boost twice and then
 * deals damage scaled by ability power.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class FrostfireApocalypse : ScriptableSkill
    {
        private string dmgStr;

        public FrostfireApocalypse()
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

            EntityBoost boost = new EntityBoost(1, false, BoostType.None, 4f, hero, skillParent, "Burning Ember", skillParent.NameHashCode + 10, 2);

            target.Controller.HandleEntityBoost(boost);
            target.Controller.HandleEntityBoost(boost);

            // Evaluated on every hit rather than once per cast, so the damage reflects values at
            // hit time.
            float dmgTotal = CalcStr(dmgStr);

            dmgTotal = ScaleToAP(dmgTotal);

            target.Controller.HandleHit(dmgTotal, hero, skillParent);
        }
    }
}
