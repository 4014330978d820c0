/*
 * Generic hero animator bridge that writes entity state, cast skill id and speed; the Triss and
 * Yennefer controllers derive from it.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class StockCustomAnimController : HeroCustomAnimController {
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
