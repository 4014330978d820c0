/*
 * Area damage skill. Activate computes the AP-scaled damage once and stores it in dmg, and
 * OnBulletHit deals that stored value to each entity the bullet touches, so Activate has to run
 * before any hit arrives.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class FeralRoar : ScriptableSkill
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
            // Entities on the hero's own team, the hero included, take no damage.
            if (target.EntityTeam != hero.EntityTeam)
                target.Controller.HandleHit(dmg, hero, skillParent);
        }
    }
}
