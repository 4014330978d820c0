/*
 * Multiplies each value read from its source by scale, using the same factor for X, Y and the
 * vector.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputXYScale : InputXY, IInput, IInputChainable
    {
        public float scale = 0.1f;
        private InputXY inputXY;

        public override float GetX()
        {
            return inputXY.GetX() * scale;
        }

        public override Vector2 GetXY()
        {
            // In the controller's chains, scaling follows the dead zone: right stick 0.5 with
            // scale 3 becomes 1.5, and the threshold stays in raw stick units.
            return inputXY.GetXY() * scale;
        }

        public override float GetY()
        {
            return inputXY.GetY() * scale;
        }

        public IInputChainable SetSource(IInput input)
        {
            inputXY = input as InputXY;
            return inputXY as IInputChainable;
        }
    }
}
