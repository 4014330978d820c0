/*
 * Touch implementation of PointerController. Each frame, every touch's phase is fed to the base,
 * with Canceled handled like Ended. Hold is then raised for each finger that has a pointer entry,
 * and drag start is raised once per finger after 0.5 s. Pointer events reach OnPointerUp,
 * OnPointerDown and OnPointerHold only when exactly one finger is down and it is the main pointer.
 */
using UnityEngine;

public class TouchController : PointerController
{
	private void OnEnable()
	{
		eventPointerUp += OnFingerUp;
		eventPointerDown += OnFingerDown;
		eventPointerHold += OnFingerHold;
	}

	private void OnDisable()
	{
		eventPointerUp -= OnFingerUp;
		eventPointerDown -= OnFingerDown;
		eventPointerHold -= OnFingerHold;
	}

	private void OnFingerUp(int pointerID, Vector2 position)
	{
        // A second finger on screen suppresses forwarding, so multi-finger contact never counts as
        // a pointer action.
        if (Input.touchCount == 1 && pointerID == mainPointerId)
            OnPointerUp(position);
	}

	private void OnFingerDown(int pointerID, Vector2 position)
	{
        if (Input.touchCount == 1 && pointerID == mainPointerId)
            OnPointerDown(position);
	}

	private void OnFingerHold(int pointerID, Vector2 position)
	{
        if (Input.touchCount == 1 && pointerID == mainPointerId)
            OnPointerHold(position);
	}

	/// <summary>
	/// Does nothing for touch input.
	/// </summary>
	public override void CalculateScroll()
	{
	}
	protected override void Update()
	{
		base.Update();

		Vector2 position = Vector2.zero;

		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				position = touch.position;

				switch (touch.phase)
				{
					case TouchPhase.Began:
						OnPhaseBegan(touch.fingerId, position);
						break;

					case TouchPhase.Moved:
						OnPhaseMoved(touch.fingerId, position);
						break;

					case TouchPhase.Ended:
						OnPhaseEnded(touch.fingerId, position);
						break;
                
					// Treating a cancel as an end releases the finger's pointer state instead of
					// leaving it held.
					case TouchPhase.Canceled:
						OnPhaseEnded(touch.fingerId, position);
						break;
				}

				// Entries are indexed by Unity's fingerId rather than by the touch's position in
				// the list.
				PointerController.Pointer pointer = currentPointers[touch.fingerId];

				if (pointer != null)
				{
					RaiseEventPointerHold(touch.fingerId, position);
					// isDragging ensures drag start fires once per finger, on the first frame
					// after half a second.
					if (!pointer.isDragging && (Time.time - pointer.timeDown) > 0.5f)
					{
						RaiseEventPointerDragStart(touch.fingerId, position);
						pointer.isDragging = true;
					}

				}
			}
		}
	}
}
