/*
 * Damages each non-allied target the bullet hits, with bonus damage per Ember stack, and pushes
 * the target one unit away from the point Activate stored.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class FrostfireBlast : ScriptableSkill
    {
        private Vector3 targetPos;

        private string dmgStr;

        public FrostfireBlast()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = commands[0];
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            // Stored as the reference point for the push in OnBulletHit.
            targetPos = end;

            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            if (target.EntityTeam == hero.EntityTeam) return;

            int emberCount = GetStackCount("Ember", target.NonEffectBoosts);
            float dmgTotal = CalcStr(dmgStr);

            // Each Ember stack adds 20% before ability-power scaling: 100 base with 3 stacks gives
            // 160.
            dmgTotal = dmgTotal * (1f + 0.2f * emberCount);

            dmgTotal = ScaleToAP(dmgTotal);

            target.Controller.HandleHit(dmgTotal, hero, skillParent);

            // The push vector is normalized, so every push moves the target 1 unit over 0.25
            // seconds.
            Vector3 posOfPush = CalculatePushV(targetPos, target);

            // The cast throws for a target that is not an IMoverControllable. The catch lets such
            // a target take damage without being pushed.
            try
            {
                ((IMoverControllable)target).Controller.SlideToPosition(posOfPush.normalized * 1f + target.Position, 0.25f);
            }
            catch
            {
            }
        }
    }
}
