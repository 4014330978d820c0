/*
 * Golem's animator bridge writes entity state, cast skill id, the slowed-down flag and speed into
 * the animator on each update, and uses the default attack shuffle.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class GolemAnimController : HeroCustomAnimController {
        protected override void SetAnimatorFields() {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetIsSlowedDown(this);
            Defaults.SetSpeed(this);
        }

        protected override void SetAttackShuffleFloat(float value) {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
