/*
 * Binds the source to the left stick axes and flips the sign of Y.
 */
using Assets;
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputAnalogLeft : InputAnalog
    {
        protected virtual void Awake()
        {
            xInput = PadController.ControllerAnalogs.LEFTX;
            yInput = PadController.ControllerAnalogs.LEFTY;
            invertY = true;
        }
    }
}
