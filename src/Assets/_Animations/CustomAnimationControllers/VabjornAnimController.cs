/*
 * Vabjorn's animator bridge swaps in executorRuntimeAnimatorController after base Start when the
 * weapon name contains Executioner. On each update it writes state, cast skill id, the sped-up
 * flag and speed.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class VabjornAnimController : HeroCustomAnimController {
        public RuntimeAnimatorController executorRuntimeAnimatorController;

        protected override void Start() {
            base.Start();
            // The null check keeps heroes with no weapon name on the default controller.
            if (Hero.HeroProfileParams.weapon != null && Hero.HeroProfileParams.weapon.Contains("Executioner")) {
                animator.runtimeAnimatorController = executorRuntimeAnimatorController;
            }
        }

        protected override void SetAnimatorFields() {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetIsSpedUp(this);
            Defaults.SetSpeed(this);
        }

        protected override void SetAttackShuffleFloat(float value) {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
