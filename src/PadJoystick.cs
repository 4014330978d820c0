/*
 * Feeds gamepad input into the joystick base class. Each Update picks the mode: Cast while a curve
 * skill is being drawn, Attack while the local hero has an attack target, and Move otherwise. It
 * then refreshes the target direction from the sticks. When the mode allows, it reads the
 * Horizontal and Vertical axes into position and raises down, hold and up events as the input
 * leaves or returns to zero, before calling the base Update.
 */
using _GUI._Daikon.HUD;
using Assets._Manager;

using UnityEngine;

public class PadJoystick : Joystick
{
    #region Fields

    Vector2 targetDirection;

    Vector2 lastPosition = Vector2.zero;

    #endregion Fields

    #region Properties

    public override bool CanMove
    {
        get
        {
            // Moving needs camera character centering without swipe centering, with no curve skill
            // being drawn, no target being caught, and the HUD options hidden. A missing
            // HUDOptions instance counts as hidden.
            return (CameraController.instance.CharacterCentering && !CameraController.instance.SwipeCenteringMode && !DrawSkillCatcher.instance.IsDrawingCurveSkillStarted && !PingTargetManager.instance.IsCatchingTarget && 
                (HUDOptions.instance == null ||
                (HUDOptions.instance != null && !HUDOptions.instance.IsVisible)));
        }
    }

    public override Vector2 TargetDirection
    {
        get
        {
            return targetDirection;
        }
    }

    public override Vector2 MoveDirection
    {
        get
        {
            // While the local hero has an attack target, no movement is reported.
            if (PlayerManager.instance.LocalHero == null || PlayerManager.instance.LocalHero.AttackTarget == null)
            {
                return base.MoveDirection;
            }

            return Vector2.zero;
        }
    }

    #endregion Properties

    #region Methods

    protected override void Update()
    {
        if (!IsEnabled)
        {
            return;
        }

        if (DrawSkillCatcher.instance.IsDrawingCurveSkillStarted && Type != JoystickType.Cast)
        {
            SetType(JoystickType.Cast);
        }
        else if (!DrawSkillCatcher.instance.IsDrawingCurveSkillStarted && PlayerManager.instance.LocalHero != null && PlayerManager.instance.LocalHero.AttackTarget != null)
        {
            if (Type != JoystickType.Attack)
            {
                SetType(JoystickType.Attack);
            }
        }
        else if (!DrawSkillCatcher.instance.IsDrawingCurveSkillStarted && Type != JoystickType.Move)
        {
            SetType(JoystickType.Move);
        }

        UpdateTargetDirection();

        if ((Type == JoystickType.Move && CanMove) || (Type == JoystickType.Cast && Joystick.CanCast))
        {
            position.x = Input.GetAxis("Horizontal");
            position.y = Input.GetAxis("Vertical");

            // The 0.2 dead zone applies only in Move mode; for example, axes (0.1, 0.1) have a
            // magnitude of about 0.14 and become zero, while Cast mode keeps such small values.
            if (Type == JoystickType.Move && position.magnitude < 0.2F)
            {
                position = Vector2.zero;
            }

            // Comparing with the previous read turns the axes into edge events: down once when
            // input leaves zero, hold on every frame it stays away, and up once when it returns.
            if (lastPosition.magnitude <= float.Epsilon && position.magnitude > float.Epsilon)
            {
                RaiseEventJoystickDown();
            }

            if (position.magnitude > float.Epsilon)
            {
                RaiseEventJoystickHold();
            }

            if (lastPosition.magnitude > float.Epsilon && position.magnitude <= float.Epsilon)
            {
                RaiseEventJoystickUp();
            }

            // lastPosition only changes while input is being read, so after a mode switch the next
            // read is compared with the last value read before it.
            lastPosition = position;
        }

        base.Update();
    }

    private void UpdateTargetDirection()
    {
        var targetInput = InputManager.instance.padController.getAnalogVec2(PadController.ControllerAnalogs.RIGHTX, PadController.ControllerAnalogs.RIGHTY);
        // The right stick is used when either of its axes is beyond 0.2. Otherwise the left stick
        // is used with no dead zone, so small values pass through.
        if (Mathf.Abs(targetInput.x) > 0.2F || Mathf.Abs(targetInput.y) > 0.2F)
        {

            // Y is negated in both branches, so both sticks give targetDirection the same sign
            // convention.
            targetInput.y = -targetInput.y;

            targetDirection = targetInput;
        }
        else
        {
            var moveInput = InputManager.instance.padController.getAnalogVec2(PadController.ControllerAnalogs.LEFTX, PadController.ControllerAnalogs.LEFTY);
            moveInput.y = -moveInput.y;
            targetDirection = moveInput;
        }
    }
    #endregion Methods
}
