/*
 * Reads two gamepad analog axes through the InputManager singleton's pad controller and can flip
 * their sign. It is the raw source at the end of the stick chains; its axes are chosen by
 * subclasses or in the inspector.
 */
using Assets;
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputAnalog : InputXY
    {
        public bool invertX;
        public PadController.ControllerAnalogs xInput;
        public bool invertY;
        /// <summary>
        /// Only yInput has a default; xInput starts as the enum's default member.
        /// </summary>
        public PadController.ControllerAnalogs yInput = PadController.ControllerAnalogs.LEFTY;

        public override Vector2 GetXY()
        {
            // GetXY reads both axes in one call, while GetX and GetY each read a single axis.
            var result = Singleton<InputManager>.instance.padController.getAnalogVec2(xInput, yInput);
            if (invertX)
                result.x *= -1;
            if (invertY)
                result.y *= -1;
            return result;
        }

        public override float GetX()
        {
            var result = Singleton<InputManager>.instance.padController.getAnalog(xInput);
            if (invertX)
                result *= -1;
            return result;
        }

        public override float GetY()
        {
            var result = Singleton<InputManager>.instance.padController.getAnalog(yInput);
            if (invertY)
                result *= -1;
            return result;
        }
    }
}
