/*
 * Yennefer's animator bridge extends the stock one with the slowed flag and a GoldenCageExplosion
 * trigger. The trigger fires when customAnimEnum times 100000 equals 1200000, i.e. a value of 12.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class YenneferAnimController : StockCustomAnimController {
        protected override void SetAnimatorFields() {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetIsSlowedDown(this);
            SetSkillTriggers();
            Defaults.SetSpeed(this);
        }

        void SetSkillTriggers() {
            SetGoldenCageExplosion();
        }

        void SetGoldenCageExplosion() {
            if (animState.customAnimEnum*100000 == 1200000)
                animator.SetTrigger("GoldenCageExplosion");
        }

        protected override void SetAttackShuffleFloat(float value) {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
