/*
 * Holds one gamepad state as plain fields. Stick axes and trigger values are floats, while face
 * buttons, the d-pad, per-direction stick flags, bumpers, back and start are bools. GetButtonState
 * reads any ControllerButtons value as a float, so digital and analog inputs are queried the same
 * way. Copy returns a memberwise clone, which shares nothing with the original because every field
 * is a value type.
 */
using System;

[Serializable]
public class PadScheme
{
    /// <summary>
    /// The raw stick axes are never returned by GetButtonState. Only the per-direction bools below
    /// are reachable through it.
    /// </summary>
    public float leftStickX;

    public float leftStickY;

    public float rightStickX;

    public float rightStickY;

    public bool butX;

    public bool butY;

    public bool butA;

    public bool butB;

    public bool up;

    public bool down;

    public bool left;

    public bool right;

    /// <summary>
    /// Direction flags for the sticks, read by the LEFTSTICK_* and RIGHTSTICK_* cases.
    /// </summary>
    public bool leftStickUp;

    public bool leftStickDown;

    public bool leftStickLeft;

    public bool leftStickRight;

    public bool rightStickUp;

    public bool rightStickDown;

    public bool rightStickLeft;

    public bool rightStickRight;

    /// <summary>
    /// LB reads leftBottom and LTRIGGER reads the float leftTop. RB and RTRIGGER follow the same
    /// pairing on the right side.
    /// </summary>
    public bool leftBottom;

    public float leftTop;

    public bool rightBottom;

    public float rightTop;

    /// <summary>
    /// Read by BACK and START respectively.
    /// </summary>
    public bool back;

    public bool start;

    public float GetButtonState(PadController.ControllerButtons state)
    {
        switch (state)
        {
            case PadController.ControllerButtons.BUTA:
                // Every bool maps to 1 when pressed and 0 when released.
                return butA ? 1 : 0;
            case PadController.ControllerButtons.BUTB:
                return butB ? 1 : 0;
            case PadController.ControllerButtons.BUTX:
                return butX ? 1 : 0;
            case PadController.ControllerButtons.BUTY:
                return butY ? 1 : 0;
            case PadController.ControllerButtons.UP:
                return up ? 1 : 0;
            case PadController.ControllerButtons.DOWN:
                return down ? 1 : 0;
            case PadController.ControllerButtons.LEFT:
                return left ? 1 : 0;
            case PadController.ControllerButtons.RIGHT:
                return right ? 1 : 0;
            case PadController.ControllerButtons.LEFTSTICK_UP:
                return leftStickUp ? 1 : 0;
            case PadController.ControllerButtons.LEFTSTICK_DOWN:
                return leftStickDown ? 1 : 0;
            case PadController.ControllerButtons.LEFTSTICK_LEFT:
                return leftStickLeft ? 1 : 0;
            case PadController.ControllerButtons.LEFTSTICK_RIGHT:
                return leftStickRight ? 1 : 0;
            case PadController.ControllerButtons.RIGHTSTICK_UP:
                return rightStickUp ? 1 : 0;
            case PadController.ControllerButtons.RIGHTSTICK_DOWN:
                return rightStickDown ? 1 : 0;
            case PadController.ControllerButtons.RIGHTSTICK_LEFT:
                return rightStickLeft ? 1 : 0;
            case PadController.ControllerButtons.RIGHTSTICK_RIGHT:
                return rightStickRight ? 1 : 0;
            case PadController.ControllerButtons.BACK:
                return back ? 1 : 0;
            case PadController.ControllerButtons.START:
                return start ? 1 : 0;
            // Triggers return the stored float unchanged, so partial presses such as 0.4 pass
            // through.
            case PadController.ControllerButtons.LTRIGGER:
                return leftTop;
            case PadController.ControllerButtons.RTRIGGER:
                return rightTop;
            case PadController.ControllerButtons.LB:
                return leftBottom ? 1 : 0;
            case PadController.ControllerButtons.RB:
                return rightBottom ? 1 : 0;
            // NONE and any unlisted value read as 0, the same as a released button.
            case PadController.ControllerButtons.NONE:
                return 0;

            default: return 0;
                
        }
    }

    public PadScheme Copy()
    {
        // Callers get an independent snapshot, so later writes to either object do not affect the
        // other.
        return (PadScheme) MemberwiseClone();
    }
    
}
