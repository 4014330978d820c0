/*
 * Multiplies its source's value by scale; a trigger input of 1 with scale 0.1 gives 0.1.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputFloatScale : InputFloat, IInput, IInputChainable
    {
        public float scale = 0.1f;
        private InputFloat inputFloat;

        public override float GetAxisValue()
        {
            return inputFloat.GetAxisValue() * scale;
        }

        public IInputChainable SetSource(IInput input)
        {
            // Returns the source as chainable so the caller can bind the next link; a source that
            // is not chainable yields null.
            inputFloat = input as InputFloat;
            return inputFloat as IInputChainable;
        }
    }
}
