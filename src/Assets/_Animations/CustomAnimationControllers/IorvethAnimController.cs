/*
 * Iorveth's animator bridge writes entity state, cast skill id and speed on each update. At Start
 * it subscribes to the Vendetta skill's onReappear event, so each reappearance sets the
 * onVendettaAppear trigger.
 */
using ScriptableSkills;
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class IorvethAnimController : HeroCustomAnimController {
        const int VendettaId = 2;

        protected override void Start() {
            base.Start();

            AttachEventsToVendetta();
        }

        void AttachEventsToVendetta() {
            // If the skill is not a Vendetta, the as-cast yields null and the subscription throws
            // NullReferenceException, which is caught and logged so Start still completes.
            try {
                var vendetta = Hero.GetSkill(VendettaId).ScriptableSkill as Vendetta;
                vendetta.onReappear += vendetta_onReappear;
            }
            catch (System.NullReferenceException) {
                UnityMock.Debug.LogError("[IorvethAnimCtrl] I can't attach to my skill event.", this);
            }
        }

        private void vendetta_onReappear(Vendetta obj) {
            animator.SetTrigger("onVendettaAppear");
        }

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
