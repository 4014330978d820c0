/*
 * Hero-only animator helpers for the bomb and potion triggers and the stun bool; when a stun
 * starts on a HeroCustomAnimController, a coroutine is started on that controller.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers
{
    public static class DefaultsHero
    {
        public static void SetBombUsedTrigger(IAnimDefaultable animCtrl)
        {
            animCtrl.animator.SetTrigger("BombUsed");
        }

        public static void SetIsStunned(IAnimDefaultable animCtrl, bool isStunned)
        {
            animCtrl.animator.SetBool("IsStunned", isStunned);
            if (isStunned)
            {
                var heroCtrl = animCtrl as HeroCustomAnimController;
                // The 'as' cast gives null for any other IAnimDefaultable, so only hero
                // controllers start the coroutine, and Unity's bool conversion also skips a
                // destroyed controller.
                if (heroCtrl)
                    heroCtrl.StartCoroutine(CheckStunForEnd(heroCtrl));
            }
        }

        static IEnumerator CheckStunForEnd(HeroCustomAnimController c)
        {
            // Waits at least one frame, then polls once per frame until Hero.IsStunned turns
            // false; the loop changes no animator state.
            do yield return null;
            while (c.Hero.IsStunned);
        }

        public static void SetPotionUsedTrigger(IAnimDefaultable animCtrl)
        {
            animCtrl.animator.SetTrigger("PotionUsed");
        }

    }
}
