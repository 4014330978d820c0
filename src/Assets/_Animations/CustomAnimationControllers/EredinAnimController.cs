/*
 * Hero animator controller that also pushes stance to the animator and exposes a trigger for
 * leaving the horse.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers
{
    class EredinAnimController : HeroCustomAnimController
    {
        public EredinAnimController() { }

        protected override void SetAnimatorFields()
        {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetStance(this);
            Defaults.SetSpeed(this);
        }

        protected override void SetAttackShuffleFloat(float value)
        {
            Defaults.SetAttackShuffleFloat(this, value);
        }

        public void SetOutOfHorse()
        {
            // Hero is assigned in the base Start, so a call made before Start runs sets no
            // trigger.
            if (Hero != null)
                animator.SetTrigger("OutOfHorse");
        }
    }
}
