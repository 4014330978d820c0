/*
 * Saskia's animator bridge writes entity state, cast skill id and speed on each update, and uses
 * the default attack shuffle.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class SaskiaAnimController : HeroCustomAnimController {
        protected override void SetAnimatorFields() {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetSpeed(this);
        }

        protected override void SetAttackShuffleFloat(float value) {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
