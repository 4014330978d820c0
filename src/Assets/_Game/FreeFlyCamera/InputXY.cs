/*
 * Base for two-axis input links, read as X, Y or a combined vector.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    abstract class InputXY : MonoBehaviour, IInput
    {
        public abstract float GetX();
        public abstract Vector2 GetXY();
        public abstract float GetY();
    }
}
