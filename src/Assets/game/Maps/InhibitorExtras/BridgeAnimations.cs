/*
 * Drives a bridge and its rope through three stages by setting the same two bool parameters, Shake
 * and Fall, on both animators. OnEnable puts both animators back to the resting stage each time
 * the object is enabled. SetActiveLev maps a stage to parameters: 0 clears both, 1 sets only
 * Shake, and 2 sets Shake and Fall.
 */
using UnityEngine;

namespace Assets.Game.Maps.InhibitorExtras
{
    public class BridgeAnimations : HeroAnimationEvents
    {
        public Animator bridgeAnim;
        public Animator ropeAnim;
        /// <summary>
        /// The numeric values matter: the enum overload casts to int, so Active, AboutToFall and
        /// Fall reach the int overload as 0, 1 and 2.
        /// </summary>
        public enum AnimState
        {
            Active,
            AboutToFall,
            Fall
        }
        
        void OnEnable()
        {
            bridgeAnim.SetBool("Shake", false);
            bridgeAnim.SetBool("Fall", false);
            ropeAnim.SetBool("Shake", false);
            ropeAnim.SetBool("Fall", false);
        }

        public void SetActiveLev(AnimState state)
        {
            SetActiveLev((int)state);
        }

        /// <summary>
        /// Setup animations for each possible states
        /// </summary>
        public void SetActiveLev(int id)
        {
            // Any id other than 0, 1 or 2 matches no branch and leaves both animators as they
            // were.
            if (id == 0)
            {
                bridgeAnim.SetBool("Shake", false);
                bridgeAnim.SetBool("Fall", false);
                ropeAnim.SetBool("Shake", false);
                ropeAnim.SetBool("Fall", false);
            }
            else if (id == 1)
            {
                bridgeAnim.SetBool("Shake", true);
                bridgeAnim.SetBool("Fall", false);
                ropeAnim.SetBool("Shake", true);
                ropeAnim.SetBool("Fall", false);
            }
            else if (id == 2)
            {
                bridgeAnim.SetBool("Shake", true);
                bridgeAnim.SetBool("Fall", true);
                ropeAnim.SetBool("Shake", true);
                ropeAnim.SetBool("Fall", true);
            }
        }
    }
}
