/*
 * Binds the source to the right stick axes, leaving both inversion flags unset.
 */
using Assets;
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class InputAnalogRight : InputAnalog
    {
        protected virtual void Awake()
        {
            xInput = PadController.ControllerAnalogs.RIGHTX;
            yInput = PadController.ControllerAnalogs.RIGHTY;
        }
    }
}
