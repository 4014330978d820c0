/*
 * A targeted strike that pushes a movable target straight away from the hero and then deals
 * damage; both amounts come from formula strings given at setup, and the damage is scaled by
 * ability power.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class FeralBash : ScriptableSkill
    {
        private string dmgStr;
        private string pushRangeStr;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // commands needs at least two entries: the damage formula first, the push distance
            // second.
            dmgStr = commands[0];
            pushRangeStr = commands[1];
        }

        public override bool Activate(IEntityControllable target)
        {
            if (target.IsMover)
            {
                // The direction is target position minus hero position, normalized, so a range of
                // 2 moves the target 2 units farther out over 0.1 seconds.
                float pushRange = CalcStr(pushRangeStr);
                ((IMoverControllable)target).Controller.SlideToPosition(target.Position + (target.Position - hero.Position).normalized * pushRange, 0.1f);
            }

            float dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            target.Controller.HandleHit(dmg, hero, skillParent);
            return true;
        }
    }
}
