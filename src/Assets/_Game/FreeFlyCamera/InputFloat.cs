/*
 * Base for single-value input links, read through GetAxisValue.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    abstract class InputFloat : MonoBehaviour, IInput
    {
        public abstract float GetAxisValue();
    }
}
