/*
 * Activate computes the AP-scaled damage once per cast and keeps it in dmg, and each bullet hit on
 * an entity of another team deals that stored amount, so hits rely on Activate having run first.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class FeralSwipe : ScriptableSkill
    {
        private string dmgStr;
        private float dmg;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = commands[0];
        }

        public override bool Activate()
        {
            dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);

            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            // Same-team entities are skipped, the hero included.
            if (target.EntityTeam != hero.EntityTeam)
                target.Controller.HandleHit(dmg, hero, skillParent);
        }
    }
}
