/*
 * Succubus animator bridge that derives blink, Sucking and Ulti animator values from animState. It
 * reads the animator's previous EntityState before overwriting it, so the EntityStateChanged
 * trigger fires only on a real change. Stance 1 or 3 means sucking and stance 2 or 3 means Ulti,
 * so stance 3 sets both. Speed is pinned to 1 while sucking in entity state 1.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class SuccubusAnimController : HeroCustomAnimController {
        const int BlinkSkillID = 0;

        protected override void SetAnimatorFields() {
            var previousEntityState = animator.GetInteger("EntityState");
            Defaults.SetEntityState(this);
            SetBlinkTrigger();
            SetSucking();
            SetUlti();
            SetEntityStateChangedTrigger(previousEntityState);
            SetSpeed();
        }

        void SetBlinkTrigger() {
            if (animState.skillId == BlinkSkillID) {
                // This runs after Defaults.SetEntityState, so whenever skillId is 0 the forced
                // value 2 wins.
                animator.SetInteger("EntityState", 2);
                animator.SetTrigger("Blink");
            }
        }

        void SetSpeed() {
            if (IsSucking() && animState.entityState == 1) {
                animator.speed = 1f;
            } else {
                animator.speed = animState.speed;
            }
        }

        void SetEntityStateChangedTrigger(int previousEntityState) {
            // Compares against animState.entityState rather than the animator value, so the forced
            // 2 from a blink does not by itself fire this trigger.
            if (previousEntityState != animState.entityState) {
                animator.SetTrigger("EntityStateChanged");
            }
        }

        void SetUlti() {
            if (animState.stance == 2 || animState.stance == 3)
                animator.SetBool("Ulti", true);
            else
                animator.SetBool("Ulti", false);
        }

        void SetSucking() {
            if (IsSucking())
                animator.SetBool("Sucking", true);
            else
                animator.SetBool("Sucking", false);
        }

        bool IsSucking() {
            return animState.stance == 1 || animState.stance == 3;
        }

        protected override void SetAttackShuffleFloat(float value) {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
