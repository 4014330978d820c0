/*
 * Static helpers that copy values from a controller's animState onto named animator parameters or
 * onto the animator itself, so each controller subclass calls just the setters it needs.
 */
using Assets._Controllable.BasicEntity;

namespace Assets._Animations.CustomAnimationControllers
{
    public static class Defaults
    {
        public static void SetAttackShuffleFloat(IAnimDefaultable animCtrl, float value)
        {
            // This is the only setter here that checks for a missing animator; the others use
            // animator directly and fail if it is null.
            if (animCtrl.animator != null)
                animCtrl.animator.SetFloat("AttackShuffle", value);
        }

        public static void SetEntityState(IAnimDefaultable animCtrl)
        {
            animCtrl.animator.SetInteger("EntityState", animCtrl.animState.entityState);
        }

        public static void SetLastEntityState(IAnimDefaultable animCtrl, EntityState lastState)
        {
            animCtrl.animator.SetInteger("LastEntityState", (int)lastState);
        }

        public static void SetStance(IAnimDefaultable animCtrl)
        {
            animCtrl.animator.SetInteger("Stance", animCtrl.animState.stance);
        }

        public static void SetSpeed(IAnimDefaultable animCtrl)
        {
            // Sets playback speed on the Animator itself rather than a parameter, so it scales
            // every playing state.
            animCtrl.animator.speed = animCtrl.animState.speed;
        }

        public static void SetIsSlowedDown(IAnimDefaultable animCtrl)
        {
            // animStateBoost is tested for 1 here and for 2 in SetIsSpedUp, so one value drives
            // two bools that cannot both be true.
            animCtrl.animator.SetBool("IsSlowedDown", animCtrl.animState.animStateBoost == 1);
        }

        public static void SetIsSpedUp(IAnimDefaultable animCtrl)
        {
            animCtrl.animator.SetBool("IsSpedUp", animCtrl.animState.animStateBoost == 2);
        }

        public static void SetCastSkillId(IAnimDefaultable animCtrl)
        {
            animCtrl.animator.SetInteger("CastSkillId", animCtrl.animState.skillId);
        }
    }
}
