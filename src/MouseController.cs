/*
 * Mouse implementation of PointerController. Each frame, the left button's down, held and up
 * states become Began, Moved and Ended phases for pointer 0, and each is also passed to
 * PointerRecorder when one exists. While pointer 0 is active, hold is raised every frame and drag
 * start is raised once after half a second. Keys Q, W and E activate skills 0 to 2, or upgrade
 * them with Left Shift held; A and S use consumables; Return triggers AutoDraw. Pointer events are
 * forwarded to OnPointerUp, OnPointerDown and OnPointerHold with only the position.
 */
using UnityEngine;

public class MouseController : PointerController
{
	private bool skill1AxisInUse = false;
	
	private bool skill2AxisInUse = false;
	
	private bool skill3AxisInUse = false;

	private void OnEnable()
	{
		eventPointerUp += OnMouseUp;
		eventPointerDown += OnMouseDown;
		eventPointerHold += OnMouseHold;
	}

	private void OnDisable()
	{
		eventPointerUp -= OnMouseUp;
		eventPointerDown -= OnMouseDown;
		eventPointerHold -= OnMouseHold;
	}

	private void OnMouseUp(int pointerID, Vector2 position)
	{
		OnPointerUp(position);
	}

	private void OnMouseDown(int pointerID, Vector2 position)
	{
		OnPointerDown(position);
	}

	private void OnMouseHold(int pointerID, Vector2 position)
	{
		OnPointerHold(position);
	}

	/// <summary>
	/// Does nothing for mouse input.
	/// </summary>
	public override void CalculateScroll()
	{
	}

	protected override void Update()
	{
		base.Update();

		Vector2 position = Vector2.zero;
		// Input.mousePosition is a Vector3, and assigning it here drops z.
		position = Input.mousePosition;

		if (Input.GetMouseButtonDown(0))
		{
			if(PersistentSingleton<PointerRecorder>.instance)
				PersistentSingleton<PointerRecorder>.instance.RecordEvent(
					PointerPhase.Began,
					position);
			OnPhaseBegan(0, position);
		}

		// GetMouseButton is also true on the frame the button goes down, so a press frame runs
		// both Began and Moved.
		if (Input.GetMouseButton(0))
		{
            if(PersistentSingleton<PointerRecorder>.instance)
                PersistentSingleton<PointerRecorder>.instance.RecordEvent(
					PointerPhase.Moved,
					position);
			OnPhaseMoved(0, position);
		}

        if (Input.GetMouseButtonUp(0))
        {
            if(PersistentSingleton<PointerRecorder>.instance)
                PersistentSingleton<PointerRecorder>.instance.RecordEvent(
                    PointerPhase.Ended,
                    position);
            OnPhaseEnded(0, position);
        }

		// The mouse only uses slot 0 of currentPointers.
		PointerController.Pointer pointer = currentPointers[0];

        if(pointer != null)
        {
            RaiseEventPointerHold(0, position);
            // isDragging ensures drag start fires once. A press at 10.0 s fires it on the first
            // frame after 10.5 s.
            if (!pointer.isDragging && (Time.time - pointer.timeDown) > 0.5f)
			{
				RaiseEventPointerDragStart(0, position);
				pointer.isDragging = true;
			}
        }

        // Left Shift turns activation into an upgrade. The same pattern follows for W and E with
        // indices 1 and 2.
        if (Input.GetKeyDown(KeyCode.Q))
		{
			if (Input.GetKey(KeyCode.LeftShift))
			{
				UpgradeSkill(0);
			}
			else
			{
				ActivateSkill(0);
			}
		}
		
		
		if (Input.GetKeyDown(KeyCode.W))
		{
			if (Input.GetKey(KeyCode.LeftShift))
			{
				UpgradeSkill(1);
			}
			else
			{
				ActivateSkill(1);
			}
		}
		
		
		if (Input.GetKeyDown(KeyCode.E))
		{
			if (Input.GetKey(KeyCode.LeftShift))
			{
				UpgradeSkill(2);
			}
			else
			{
				ActivateSkill(2);
			}
		}
		
		
		// Consumable slots 0 and 1 have no Shift variant.
		if (Input.GetKeyDown(KeyCode.A))
		{
			UseConsumable(0);
		}
		
		
		if (Input.GetKeyDown(KeyCode.S))
		{
			UseConsumable(1);
		}
		
		if (Input.GetKeyDown(KeyCode.Return))
		{
			Singleton<DrawSkillCatcher>.instance.AutoDraw();
		}
	}
}
