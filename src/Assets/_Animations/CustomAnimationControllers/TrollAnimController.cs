/*
 * Troll's animator bridge writes state, the slowed flag, a range-attack bool, one-shot skill
 * triggers and speed on each update. Skill ids 0 to 2 each fire their own trigger, and three
 * customAnimEnum values fire the charge, ground-hit and resurrect triggers. The attack shuffle is
 * reduced to two attack variants.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class TrollAnimController : HeroCustomAnimController {
        protected override void SetAnimatorFields() {
            Defaults.SetEntityState(this);
            Defaults.SetIsSlowedDown(this);
            SetIsRangeAttacking();
            SetSkillTriggers();
            Defaults.SetSpeed(this);
        }

        void SetSkillTriggers() {
            SetStoneTossUsed();
            SetEarthquakeUsed();
            SetJaggedStoneUsed();
            SetTrollCharge();
            SetGroundHit();
            SetTrollRessurect();
        }

        void SetGroundHit() {
            // Each of these checks scales customAnimEnum by 100000, e.g. 9 gives 900000 for
            // UltiGroundHit.
            if (animState.customAnimEnum*100000 == 900000)
                animator.SetTrigger("UltiGroundHit");
        }

        void SetTrollCharge() {
            if (animState.customAnimEnum*100000 == 300000)
                animator.SetTrigger("UltiChargeStarted");
        }

        void SetTrollRessurect() {
            if (animState.customAnimEnum*100000 == 1300000)
                animator.SetTrigger("TrollRessurect");
        }

        void SetJaggedStoneUsed() {
            if (animState.skillId == 2)
                animator.SetTrigger("JaggedStoneUsed");
        }

        void SetEarthquakeUsed() {
            if (animState.skillId == 1)
                animator.SetTrigger("EarthquakeUsed");
        }

        void SetStoneTossUsed() {
            if (animState.skillId == 0)
                animator.SetTrigger("StoneTossUsed");
        }

        void SetIsRangeAttacking() {
            // True only for stance 0 and false for every other stance.
            animator.SetBool("IsRangeAttacking", animState.stance == 0);
        }

        protected override void SetAttackShuffleFloat(float value) {
            // Maps the shuffle to 0 or 1: 0.3*2 truncates to 0 and 0.7*2 to 1, so values from 0.5
            // upward pick the second attack.
            animator.SetFloat("AttackNumber", Mathf.Clamp01((int)(value * 2)));
        }
    }
}
