/*
 * Animator bridge for Vabjorn's bear form, which writes entity state, cast skill id and the
 * sped-up flag on each update and uses the default attack shuffle.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class VabjornBearAnimController : HeroCustomAnimController {
        public RuntimeAnimatorController executorRuntimeAnimatorController;

        protected override void SetAnimatorFields() {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetIsSpedUp(this);
        }

        protected override void SetAttackShuffleFloat(float value) {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
