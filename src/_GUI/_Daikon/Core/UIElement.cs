/*
 * Base for GUI screens that wraps the dfControl on the same GameObject, with show, hide and focus
 * calls that also enable, disable and move focus.
 */
using UnityEngine;

namespace _GUI._Daikon.Core
{
    public class UIElement : MonoBehaviour
    {
        private bool isInitialized;

        public bool IsVisible
        {
            get
            {
                return Control.IsVisible;
            }
        }

        private dfControl control;
        public dfControl Control
        {
            get
            {
                // this != null uses Unity's destroyed-object check, so a destroyed element skips
                // GetComponent and returns the cached or null control.
                if (control == null && this != null)
                {
                    control = GetComponent<dfControl>();
                }

                return control;
            }
        }

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            if (!isInitialized)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Start calls this only when it has not run yet; overrides must call the base to set the
        /// flag.
        /// </summary>
        public virtual void Initialize()
        {
            isInitialized = true;
        }

        public virtual void Show()
        {
            Control.Show();
            Control.Enable();
        }

        public virtual void Hide()
        {
            Unfocus();
            Control.Hide();
            Control.Disable();
        }

        public virtual void Focus()
        {
            Show();

            if (!Control.ContainsFocus)
            {
                Control.Focus();
            }
        }

        public virtual void Unfocus()
        {
            if (Control.ContainsFocus)
            {
                Control.Unfocus();
            }
        }
    }
}
