/*
 * Letho's animator bridge swaps in the executor controller at Start when the weapon name contains
 * Executioner. On each update it writes state, cast skill id, the sped-up flag, the cleave trigger
 * and speed.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class LethoAnimController : HeroCustomAnimController {
        public RuntimeAnimatorController executorRuntimeAnimatorController;

        protected override void Start() {
            base.Start();

            if (Hero.HeroProfileParams.weapon != null && Hero.HeroProfileParams.weapon.Contains("Executioner")) {
                animator.runtimeAnimatorController = executorRuntimeAnimatorController;
            }
        }

        protected override void SetAnimatorFields() {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetIsSpedUp(this);
            SetCleaveTrigger();
            Defaults.SetSpeed(this);
        }

        void SetCleaveTrigger() {
            // Fires OnCleave only when customAnimEnum times 100000 equals 400000, e.g. a value of
            // 4.
            if (animState.customAnimEnum*100000 == 400000)
                animator.SetTrigger("OnCleave");
        }

        protected override void SetAttackShuffleFloat(float value) {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
