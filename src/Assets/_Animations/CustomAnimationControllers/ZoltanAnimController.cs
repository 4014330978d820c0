/*
 * Zoltan's animator bridge writes entity state, cast skill id, stance and speed on each update; it
 * is the only controller here that passes stance through Defaults.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class ZoltanAnimController : HeroCustomAnimController {
        protected override void SetAnimatorFields() {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetStance(this);
            Defaults.SetSpeed(this);
        }

        protected override void SetAttackShuffleFloat(float value) {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
