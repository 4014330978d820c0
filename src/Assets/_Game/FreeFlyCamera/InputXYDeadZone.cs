/*
 * Zeroes small input from its source before it goes on up the chain.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputXYDeadZone : InputXY, IInput, IInputChainable
    {
        public float deadZone = 0.1f;
        private InputXY inputXY;

        public override float GetX()
        {
            // Single axes use the per-axis test on absolute value, while GetXY tests the vector's
            // length. So (0.08, 0.08) with deadZone 0.1 is zeroed axis by axis but passes as a
            // vector, since its length is about 0.113.
            return DeadZoneFilter.DeadZone(inputXY.GetX(), deadZone);
        }

        public override Vector2 GetXY()
        {
            return DeadZoneFilter.DeadZone(inputXY.GetXY(), deadZone);
        }

        public override float GetY()
        {
            return DeadZoneFilter.DeadZone(inputXY.GetY(), deadZone);
        }

        public IInputChainable SetSource(IInput input)
        {
            inputXY = input as InputXY;
            return inputXY as IInputChainable;
        }
    }
}
