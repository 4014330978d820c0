/*
 * Abstract mover with two single-value rotation calls, implemented by RawRotator and
 * RotatorDeadZone.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    abstract class Rotator : MonoBehaviour
    {
        public abstract void RotateLocalXZ(float value);
        public abstract void RotateLocalYZ(float value);
    }
}
