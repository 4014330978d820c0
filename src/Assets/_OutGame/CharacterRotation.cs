/*
 * Orbits the character-preview camera horizontally around the displayed character, driven by mouse
 * drag, touch, or the pad's right stick, with inertia. OnMouseDown and OnMouseUp only set flags
 * and refresh the stored pointer position. Update reads those flags each frame and computes a
 * horizontal offset: the pixel delta since the last frame for mouse and touch, or an
 * analog-derived value for the pad. It eases the rotation speed toward that offset, rotates the
 * camera about the world Y axis through SkinPosition, and re-aims it at the look-at point. When
 * input stops, the speed decays toward zero. Start must run first because it fetches the dfControl
 * that Update checks.
 */
using UnityEngine;

using _GUI._Daikon.Menu.Profile;
using Assets._Common;

namespace Assets._OutGame
{
	public class CharacterRotation : MonoBehaviour 
	{
        /// <summary>
        /// Scales the per-frame horizontal offset into the target rotation angle, in degrees per
        /// frame.
        /// </summary>
        public float rotationSpeed = 1f;

		bool isRotating;
        float _xOffset;

		Vector3 lastMousePosition;
		Vector3 resPosition;

        public UICharacterMenu characterMenu;

        dfControl control;

		/// <summary>
		/// Lerp factor used for both acceleration and decay. At 0.1, a speed of 10 decays to 9,
		/// then 8.1, and so on, until it falls within ±0.01.
		/// </summary>
		private float inertion = 0.1f;

		public Transform SkinPosition
		{
			get { return OutGameCharacterPreview.instance.transform; }
		}

		public Transform SkinCamera
		{
			get { return OutGameCharacterPreview.instance.camera.transform; }
		}

        private Transform lookAtPosition { get { return OutGameCharacterPreview.instance.LookAtPosition.transform; } }

        float rotationOffset = 25.2f;

		void Start ()
		{
			// Stores the camera's starting position before any rotation is applied.
			resPosition = SkinCamera.position;
			ResetRotation();
            control = GetComponent<dfControl>();
		}

        public void OnMouseDown()
		{
            // A multi-finger touch does not start a rotation.
            if (Input.touchCount > 1)
                return;

			SetLastMousePosition();

			isRotating = true;
			_mouseRotation = true;
		    // Marks a touch-driven drag so that Update can end it once every finger has lifted.
		    if (Input.touchCount > 0)
		    {
			    touchRotation = true;
		    }
		}

		void OnMouseUp()
		{
			SetLastMousePosition();

			isRotating = false;
			_mouseRotation = false;
		    touchRotation = false;
		}
        
        bool _mouseRotation;
        bool touchRotation;
	    private float currentRotationSpeed;

	    public void ResetRotation()
	    {
            currentRotationSpeed = 0;
            isRotating = false;
            _mouseRotation = false;

            // For the pad there is no pointer, so the baseline is zeroed. For mouse and touch, the
            // current position becomes the baseline so that the first drag frame has no jump.
            if (InputManager.InputType == InputType.Pad)
            {
                lastMousePosition = Vector3.zero;
            }
            else
            {
                lastMousePosition = Input.mousePosition;
            }
        }

        public void Update()
        {
            // While the owning control is hidden, nothing moves, including the inertia decay.
            if (!control.IsVisible)
                return;

            _xOffset = 0;
            // Holding the right stick left or right counts as active rotation, just like a mouse
            // drag.
            bool xMouseOffset = _mouseRotation || Singleton<InputManager>.instance.padController.isDown(PadController.ControllerButtons.RIGHTSTICK_RIGHT)
                            || Singleton<InputManager>.instance.padController.isDown(PadController.ControllerButtons.RIGHTSTICK_LEFT);
            foreach (Touch touch in Input.touches)
            {
                xMouseOffset = xMouseOffset || _mouseRotation && (touch.phase == TouchPhase.Began
                                                                    || touch.phase == TouchPhase.Moved
                                                                    || touch.phase == TouchPhase.Stationary);
            }
            
            // Ends a touch drag when no fingers remain, in case no mouse-up event arrived.
            if (touchRotation && Input.touchCount == 0)
            {
                OnMouseUp();
            }
            isRotating = xMouseOffset;
            
            

            // Rotation and decay only run while exactly one character object is in the preview.
            if (OutGameCharacterPreview.instance != null && OutGameCharacterPreview.instance.CurrentCharacterGameObjects.Count == 1)
            {

                // When idle or blocked by the menu, the baseline keeps tracking the pointer so
                // that a later drag starts from zero offset. The remaining speed coasts out.
                if (!isRotating || !characterMenu.CanRotateCharacter())
                {

                    SetLastMousePosition();

                    // Below ±0.01 degrees per frame, the spin stops being applied so that the
                    // decay can settle.
                    if (currentRotationSpeed > 0.01 || currentRotationSpeed < -0.01)
                    {
                        currentRotationSpeed = Mathf.Lerp(currentRotationSpeed, 0f, inertion);
                        SkinCamera.RotateAround(SkinPosition.position, new Vector3(0, 1, 0), currentRotationSpeed);
                        SkinCamera.LookAt(lookAtPosition);
                    }
                    return;
                }


            #region Mouse_rotation_
                // Offset is the horizontal pixel movement since the previous frame. For example, a
                // pointer at x = 112 after x = 100 gives 12.
                if (InputManager.InputType == InputType.Touch || InputManager.InputType == InputType.Mouse)
                    _xOffset = Input.mousePosition.x - lastMousePosition.x;
                else if (InputManager.InputType == InputType.Pad)
                {
                    // The stick offset is 20 × (analog ± 0.5). For example, with RIGHT held and an
                    // analog reading of 0.8, the offset is 20 × 0.3 = 6.
                    if (Singleton<InputManager>.instance.padController.isDown(PadController.ControllerButtons.RIGHTSTICK_RIGHT))
                        _xOffset = 20f * (Singleton<InputManager>.instance.padController.getAnalog(PadController.ControllerAnalogs.RIGHTX) - 0.5f);
                    else if (Singleton<InputManager>.instance.padController.isDown(PadController.ControllerButtons.RIGHTSTICK_LEFT))
                        _xOffset = 20f * (Singleton<InputManager>.instance.padController.getAnalog(PadController.ControllerAnalogs.RIGHTX) + 0.5f);
                }

                // The baseline is refreshed after reading it, so the next frame measures only new
                // movement.
                SetLastMousePosition();

                // Eases the speed toward the target. Starting from 0, with an offset of 12 and
                // rotationSpeed 1, the speed becomes 1.2 degrees this frame.
                currentRotationSpeed = Mathf.Lerp(currentRotationSpeed, _xOffset * rotationSpeed, inertion);
                // Rotates the camera about the vertical axis through the character, then faces it
                // toward the look-at point.
                SkinCamera.RotateAround(SkinPosition.position, new Vector3(0, 1, 0), currentRotationSpeed);
                SkinCamera.LookAt(lookAtPosition);
            }
            #endregion
        }

        private void SetLastMousePosition()
		{
			lastMousePosition = Input.mousePosition;
		}
	}
}
