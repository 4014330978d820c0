/*
 * Eases X, Y and the vector toward the source separately, each with its own remembered last value.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputXYSmoothy : InputXY, IInput, IInputChainable
    {
        /// <summary>
        /// There is no default, so a lerpValue of 0 freezes output at its start value; the
        /// controller sets this field every frame.
        /// </summary>
        public float lerpValue;
        private InputXY inputXY;
        /// <summary>
        /// The histories are separate, so reading GetX, GetY and GetXY on one instance gives three
        /// independently smoothed results.
        /// </summary>
        private float lastX;
        private float lastY;
        private Vector2 lastXY;

        public override float GetX()
        {
            return lastX = Mathf.Lerp(lastX, inputXY.GetX(), Time.deltaTime * lerpValue);
        }

        public override Vector2 GetXY()
        {
            return lastXY = Vector2.Lerp(lastXY, inputXY.GetXY(), Time.deltaTime * lerpValue);
        }

        public override float GetY()
        {
            return lastY = Mathf.Lerp(lastY, inputXY.GetY(), Time.deltaTime * lerpValue);
        }

        public IInputChainable SetSource(IInput input)
        {
            inputXY = input as InputXY;
            return inputXY as IInputChainable;
        }
    }
}
