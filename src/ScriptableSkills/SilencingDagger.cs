/*
 * An on-hit dagger. Activate evaluates the damage and silence duration for the cast. OnBulletHit
 * applies bleeding, silence and that damage to enemy heroes only; any other target gets only the
 * base hit handling.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class SilencingDagger : ScriptableSkill
    {
        private EntityBoost bleeding;
        private EntityBoost silence;

        private float dmg;
        private string dmgStr;
        private string silenceTimeStr;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = commands[0];
            silenceTimeStr = commands[1];

            bleeding = new EntityBoost(1, false, BoostType.Bleeding, 3, hero, skillParent);
            // The silence duration starts at 0 and is set by each Activate.
            silence = new EntityBoost(1, false, BoostType.Silenced, 0, hero, skillParent);
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            dmg = CalcStr(dmgStr);

            dmg = ScaleToAP(dmg);
            silence.activeTime = CalcStr(silenceTimeStr);
            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            // Both boosts are applied before the damage.
            if (target.EntityTeam != hero.EntityTeam && target.EntityType == EType.Hero)
            {
                target.Controller.HandleEntityBoost(bleeding);
                target.Controller.HandleEntityBoost(silence);
                target.Controller.HandleHit(dmg, hero, skillParent);
            }
        }
    }
}
