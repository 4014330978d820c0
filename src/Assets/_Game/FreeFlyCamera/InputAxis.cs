/*
 * Combines two analog inputs, by default the right and left triggers, into one signed value:
 * positive minus negative.
 */
using Assets;
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputAxis : InputFloat
    {
        public PadController.ControllerAnalogs positiveAxis = PadController.ControllerAnalogs.RT;
        public PadController.ControllerAnalogs negativeAxis = PadController.ControllerAnalogs.LT;

        public override float GetAxisValue()
        {
            // For example, RT 0.8 and LT 0.3 give 0.5, and both fully pressed cancel to 0.
            var result = Singleton<InputManager>.instance.padController.getAnalog(positiveAxis);
            result -= Singleton<InputManager>.instance.padController.getAnalog(negativeAxis);
            return result;
        }
    }
}
