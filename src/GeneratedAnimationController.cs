using Assets._Animations;
using UnityEngine;

/// <summary>
/// Drives an animator controller generated with one state per summary id: the animator's State
/// parameter gets the id of the state to play.
/// </summary>
public class GeneratedAnimationController : AbstractAnimationController
{
    protected override void PlayState(int state, float speed, int specialId, int stance, AnimStateBoosts animStateBoost)
    {
        base.PlayState(state, speed, specialId, stance, animStateBoost);
        if (animator == null)
            return;
        animator.SetInteger("State", CalculateStateSummaryId(state, specialId, stance, (int)animStateBoost));
        animator.speed = speed;
    }
}
