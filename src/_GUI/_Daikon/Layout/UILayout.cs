/*
 * Base for GUI layouts that tracks visibility and mirrors it to the object's active state, caches
 * lookups of the dfInputManager, dfGUIManager and AudioEvents components, and adjusts
 * pad-dependent controls when the input type changes. Subclasses that override Awake or OnDestroy
 * must call the base so the input-type subscription is added and removed.
 */
using UnityEngine;

namespace _GUI._Daikon.Layout
{
    public class UILayout : MonoBehaviour
    {
        public bool IsVisible { get; private set; }

        private dfInputManager inputManager;
        /// <summary>
        /// Looked up on this object on first use and cached, and the lookup repeats while the
        /// result is null; the two getters below work the same way, AudioEvents searching children
        /// too.
        /// </summary>
        public dfInputManager dfInputManager
        {
            get
            {
                if (inputManager == null)
                {
                    inputManager = GetComponent<dfInputManager>();
                }
                return inputManager;
            }
        }

        private dfGUIManager guiManager;
        public dfGUIManager dfGUIManager
        {
            get
            {
                if (guiManager == null)
                {
                    guiManager = GetComponent<dfGUIManager>();
                }
                return guiManager;
            }
        }

        private AudioEvents audioEvents;
        public AudioEvents AudioEvents
        {
            get
            {
                if (audioEvents == null)
                {
                    audioEvents = gameObject.GetComponentInChildren<AudioEvents>();
                }
                return audioEvents;
            }
        }

        private UIPadDependant[] padDependantsControls;

        protected virtual void Awake()
        {
            // IsVisible starts from the object's own active flag, so Show only activates it when
            // it is not already marked visible.
            IsVisible = gameObject.activeSelf;
            Show();
            Destroy(collider);
            // Includes inactive children, so controls hidden now still follow later input type
            // changes.
            padDependantsControls = gameObject.GetComponentsInChildren<UIPadDependant>(true);

            InputManager.onInputTypeChanged += OnInputTypeChanged;
        }

        protected virtual void OnDestroy()
        {
            InputManager.onInputTypeChanged -= OnInputTypeChanged;
        }

        private void OnInputTypeChanged(InputType type)
        {
            foreach (var control in padDependantsControls)
            {
                control.AdjustToInputType(type);
            }
        }

        /// <summary>
        /// Show and Hide do nothing when the state already matches.
        /// </summary>
        public virtual void Show()
        {
            if (IsVisible)
            {
                return;
            }
            IsVisible = true;
            gameObject.SetActive(IsVisible);
        }

        public virtual void Hide()
        {
            if (!IsVisible)
            {
                return;
            }
            IsVisible = false;
            gameObject.SetActive(IsVisible);
        }

        public void DisableInput()
        {
            dfInputManager.UseMouse = false;
            dfInputManager.UseTouch = false;
        }

        public void EnableInput()
        {
            dfInputManager.UseMouse = true;
            dfInputManager.UseTouch = true;
        }
    }
}
