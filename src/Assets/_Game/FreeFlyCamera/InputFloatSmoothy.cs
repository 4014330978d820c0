/*
 * Eases its output toward its source's value, keeping the last output as state between calls.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputFloatSmoothy : InputFloat, IInput, IInputChainable
    {
        public float lerpValue = 0.1f;
        private InputFloat inputFloat;
        private float lastValue;

        public override float GetAxisValue()
        {
            // Mathf.Lerp clamps t to 0..1. With lerpValue 5 at 60 fps, t is about 0.083, so moving
            // from 0 toward 1 gives 0.083, then about 0.16. A t of 1 or more jumps straight to the
            // input.
            return lastValue = Mathf.Lerp(lastValue, inputFloat.GetAxisValue(), Time.deltaTime * lerpValue);
        }

        public IInputChainable SetSource(IInput input)
        {
            inputFloat = input as InputFloat;
            return inputFloat as IInputChainable;
        }
    }
}
