using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pad and keyboard navigation between controls. While this object's control has the focus, a
/// direction moves the focus to the control set for that side, and the confirm button acts on the
/// control as confirmAction says. selectAction names the mouse event that selects it (read by
/// UISectionControl).
/// </summary>
public class ControlNavigation : MonoBehaviour
{
    public dfControl SelectOnUp;
    public dfControl SelectOnDown;
    public dfControl SelectOnLeft;
    public dfControl SelectOnRight;

    /// <summary>
    /// When set, a neighbour up or down that cannot take the focus gives way to the first of its
    /// alternatives that can.
    /// </summary>
    public bool UseAlternativeControls;
    public List<dfControl> SelectOnUpAlts = new List<dfControl>();
    public List<dfControl> SelectOnDownAlts = new List<dfControl>();

    public ControlAction selectAction = ControlAction.None;
    public ControlAction confirmAction = ControlAction.Click;
    public bool FocusOnMouseEnter;

    /// <summary>
    /// One move a frame: the control that gets the focus must not take the same key press again.
    /// </summary>
    private static int lastMoveFrame = -1;

    private dfControl control;
    public dfControl Control
    {
        get
        {
            if (control == null)
            {
                control = GetComponent<dfControl>();
            }
            return control;
        }
    }

    protected virtual void Awake()
    {
        if (Control != null)
        {
            Control.MouseEnter += OnMouseEnterFocus;
        }
    }

    protected virtual void OnDestroy()
    {
        if (Control != null)
        {
            Control.MouseEnter -= OnMouseEnterFocus;
        }
    }

    protected virtual void Update()
    {
        PerformCheck();
    }

    protected void PerformCheck()
    {
        if (Control == null || !Control.HasFocus || lastMoveFrame == Time.frameCount || InputController.ControlFocusUsed)
        {
            return;
        }

        if (IsPressed(PadController.ControllerButtons.UP, PadController.ControllerButtons.LEFTSTICK_UP, KeyCode.UpArrow))
        {
            Move(SelectOnUp, SelectOnUpAlts);
        }
        else if (IsPressed(PadController.ControllerButtons.DOWN, PadController.ControllerButtons.LEFTSTICK_DOWN, KeyCode.DownArrow))
        {
            Move(SelectOnDown, SelectOnDownAlts);
        }
        else if (IsPressed(PadController.ControllerButtons.LEFT, PadController.ControllerButtons.LEFTSTICK_LEFT, KeyCode.LeftArrow))
        {
            Move(SelectOnLeft, null);
        }
        else if (IsPressed(PadController.ControllerButtons.RIGHT, PadController.ControllerButtons.LEFTSTICK_RIGHT, KeyCode.RightArrow))
        {
            Move(SelectOnRight, null);
        }
        else if (IsPressed(PadController.ControllerButtons.BUTA, PadController.ControllerButtons.BUTA, KeyCode.Return))
        {
            Confirm();
        }
    }

    protected virtual void Select(dfControl control)
    {
        lastMoveFrame = Time.frameCount;
        control.Focus();
    }

    private void Move(dfControl target, List<dfControl> alternatives)
    {
        if (UseAlternativeControls && alternatives != null && !CanFocus(target))
        {
            target = alternatives.Find(CanFocus);
        }
        if (CanFocus(target))
        {
            Select(target);
        }
    }

    private void Confirm()
    {
        lastMoveFrame = Time.frameCount;
        switch (confirmAction)
        {
            case ControlAction.None:
                break;
            case ControlAction.Focus:
                Control.Focus();
                break;
            default:
                Control.DoClick();
                break;
        }
    }

    private static bool CanFocus(dfControl target)
    {
        return target != null && target.IsVisible && target.IsEnabled;
    }

    /// <summary>
    /// A pad press also marks the input as used until the pad button is released.
    /// </summary>
    private static bool IsPressed(PadController.ControllerButtons button, PadController.ControllerButtons stick, KeyCode key)
    {
        PadController pad = InputManager.instance == null ? null : InputManager.instance.padController;
        if (pad != null && (pad.isPressed(button) || pad.isPressed(stick)))
        {
            InputController.ControlFocusUsed = true;
            return true;
        }
        return Input.GetKeyDown(key);
    }

    private void OnMouseEnterFocus(dfControl sender, dfMouseEventArgs args)
    {
        if (FocusOnMouseEnter && !Control.HasFocus)
        {
            Control.Focus();
        }
    }
}
