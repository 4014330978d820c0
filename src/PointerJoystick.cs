/*
 * Touch joystick that follows only the first touch. A new touch latches its finger if the joystick
 * type currently allows input and the touch misses the GUI layers. The latch becomes the active
 * finger once it moves far enough or 0.4 s pass after the pointer controller's last click, which
 * updates the tap count and raises Down. While active, position is the touch location mapped to
 * -1..1 around the screen centre and Hold is raised. Ending that touch resets the joystick and
 * raises Up.
 */
using UnityEngine;

public class PointerJoystick : Joystick 
{
    /// <summary>
    /// Window in seconds within which successive activations count as repeated taps.
    /// </summary>
    private static float tapTimeDelta = 0.3F;

    private int tapCount = 0;

    private float tapTimeWindow = 0.0f;

    /// <summary>
    /// Finger waiting to become active, or -1 for none. lastFingerId is the finger currently
    /// driving the joystick, also -1 when none.
    /// </summary>
    private int fingerToLatch = -1;

    private int lastFingerId = -1;

    private Vector2 touchOffset;
    private Vector3 tmppos;

    private Vector2 lastClickDownPos;

	private Vector3 defaultPosition = Vector3.zero;

	private Boundary boundary = new Boundary();

	public override void Init()
	{
        // With defaultPosition at zero, the boundary is the square from -1 to 1 on both axes.
        touchOffset = new Vector2(1f, 1f);
        boundary.min.x = defaultPosition.x - touchOffset.x;
		boundary.max.x = defaultPosition.x + touchOffset.x;
		boundary.min.y = defaultPosition.y - touchOffset.y;
		boundary.max.y = defaultPosition.y + touchOffset.y;
    }

    public override void Reset()
	{
		base.Reset();
		fingerToLatch = -1;
        lastFingerId = -1;
    }

    protected override void Update()
    {
        if (!IsEnabled || InputManager.PointerController == null)
        {
            return;
        }

        int count = Input.touchCount;

        // The window shrinks by frame time, and once it runs out the tap count starts from zero.
        if (tapTimeWindow > 0)
            tapTimeWindow -= Time.deltaTime;
        else
            tapCount = 0;

        if(count == 0) 
        {
            // With no touches, Reset clears both finger ids and the position.
            Reset();
        }
        else
        {
            // Only the first touch is examined, so extra fingers never steer the joystick.
            Touch touch = Input.touches[0];
            if (touch.phase == TouchPhase.Began)
            {
                OnJoystickDown(touch.fingerId, touch.position);
            }
            // Hold also runs on the Began and Ended frames, so a touch can activate and update in
            // the same frame it starts or ends.
            OnJoystickHold(touch.fingerId, touch.position, touch.tapCount);
            if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
            {
                OnJoystickUp(touch.fingerId);
            }
        }

        // Running the base last lets its reset and confusion scrambling override the position
        // computed this frame.
        base.Update();
	}

    private void OnJoystickDown(int fingerID, Vector2 pos)
    {
        Vector3 pointerPos = PersistentSingleton<GUIManager>.instance.guiCamera.ScreenToWorldPoint(pos);
        if ((Type == JoystickType.Move && CanMove) || (Type == JoystickType.Cast && CanCast))
        {
            fingerToLatch = fingerID;
            lastClickDownPos = pos;
            Ray ray = PersistentSingleton<GUIManager>.instance.guiCamera.ScreenPointToRay(pos);
            RaycastHit hit;

            // Each layer index is shifted into its own bit. A hit on any GUI layer cancels the
            // latch so UI taps never move the joystick.
            int layerMask = (1 << LayerMask.NameToLayer("GUI")) | (1 << LayerMask.NameToLayer("GUI Game")) | (1 << LayerMask.NameToLayer("GUI Common"));
            if (Physics.Raycast(ray, out hit, 1000f, layerMask))
            {
                fingerToLatch = -1;
                return;
            }
        }
    }

    private void OnJoystickHold(int fingerID, Vector2 pos, int touchTapCount = 0)
    {
        Vector3 pointerPos = PersistentSingleton<GUIManager>.instance.guiCamera.ScreenToWorldPoint(pos);

        if (fingerToLatch == fingerID)
        {
            if ((Type == JoystickType.Move && CanMove) || (Type == JoystickType.Cast && CanCast))
            {
                // Activation needs a squared distance above twice minSqrMoveHold; with 100 that is
                // more than 200, about 14 pixels. Otherwise 0.4 s must have passed since the last
                // click.
                if ((lastClickDownPos - pos).sqrMagnitude > InputManager.PointerController.minSqrMoveHold * 2f
                    || InputManager.PointerController.LastClickDown + 0.4f < Time.time)
                {
                    fingerToLatch = -1;
                    lastFingerId = fingerID;
                    Init();
                    // Two activations 0.2 s apart give tapCount 2, and an activation after the
                    // window restarts at 1 with a fresh 0.3 s.
                    if (tapTimeWindow > 0)
                        tapCount++;
                    else
                    {
                        tapCount = 1; tapTimeWindow = tapTimeDelta;
                    }
                    RaiseEventJoystickDown();
                }
            }
        }

		if (lastFingerId == fingerID)
		{
            // Keeps the larger of this count and Unity's own tap count for the touch.
            if (touchTapCount > tapCount)
            {
                tapCount = touchTapCount;
            }

            tmppos = defaultPosition;
            tmppos.x = Mathf.Clamp(pointerPos.x, boundary.min.x, boundary.max.x);
            tmppos.y = Mathf.Clamp(pointerPos.y, boundary.min.y, boundary.max.y);
            tmppos = GetConstrainedPosition(defaultPosition, pointerPos);

            // Maps screen pixels to -1..1. On a 1000-pixel-wide screen, x 750 gives 0.5.
            position.x = ((pos.x / Screen.width) - 0.5f) * 2.0f;
            position.y = ((pos.y / Screen.height) - 0.5f) * 2.0f;

			// Dead zone for movement only: Move input below 0.2 from the centre counts as no
			// input, while Cast keeps small offsets.
			if (Type == JoystickType.Move && position.magnitude < 0.2f)
				position = Vector2.zero;

            RaiseEventJoystickHold();
		}
	}

	private void OnJoystickUp(int fingerID)
	{
		// A latched finger that never became active raises no Up.
		if (lastFingerId == fingerID)
		{
            Reset();
            RaiseEventJoystickUp();
		}
	}

    Vector2 GetConstrainedPosition(Vector2 midPoint, Vector2 endPoint)
    {
        // Limits endPoint to a circle of radius |touchOffset|, about 1.41, around midPoint, so
        // (3,0) from the origin becomes (1.41,0).
        if (Vector2.Distance(midPoint, endPoint) > (touchOffset.magnitude))
        {
            Vector2 vector = endPoint - midPoint;
            vector.Normalize();
            return (vector * (touchOffset.magnitude)) + midPoint;
        }
        return endPoint;
    }

}
