/*
 * Exposes an object's Unity Animator together with its current AnimState from
 * CustomAnimControllerBase.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers
{
    public interface IAnimDefaultable
    {
        Animator animator { get; }
        CustomAnimControllerBase.AnimState animState { get; }
    }
}
