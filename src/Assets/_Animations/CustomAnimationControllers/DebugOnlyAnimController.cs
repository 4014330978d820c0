/*
 * Lets one animator controller pick, through four bool flags, which shared Defaults setters run on
 * each SetAnimatorFields call, while attack shuffle values always go to the shared AttackShuffle
 * float.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers
{
    class DebugOnlyAnimController : CustomAnimControllerBase
    {
        public bool attachEntityState;
        public bool attachIsSlowedDown;
        public bool attachCastSkillID;
        public bool attachStance;

        public DebugOnlyAnimController() { }

        protected override void SetAnimatorFields()
        {
            if (attachEntityState)
            {
                // Entity state and animator speed share one flag, so there is no way to push speed
                // alone from this controller.
                Defaults.SetEntityState(this);
                Defaults.SetSpeed(this);
            }
            if (attachIsSlowedDown)
                Defaults.SetIsSlowedDown(this);
            if (attachCastSkillID)
                Defaults.SetCastSkillId(this);
            if (attachStance)
                Defaults.SetStance(this);
        }

        protected override void SetAttackShuffleFloat(float value)
        {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
