/*
 * Menu button that holds a target Menu and the parent menu found at Initialize. While enabled it
 * watches for focus loss and mouse leave, and puts the button back into the pressed state whenever
 * Menu is its parent's current child. Select and Deselect set the pressed or default state, focus,
 * and the IsSelected flag that UIButton.Update reads. With IsSelectable they also set the hover
 * and focus sprites.
 */
using System;
using UnityEngine;

namespace _GUI._Daikon.Core
{
    [Serializable]
    public class UIMenuButton : UIButton, IComparable<UIMenuButton>
    {	
        public UIMenu Menu;
        public bool IsSelectable = false;
        [HideInInspector]
        public UIMenu ParentMenu;

        public override void Initialize()
        {
            base.Initialize();

            ParentMenu = UIMenu.FindParentMenu(transform);
        }
		
		/// <summary>
		/// Fetches the button if Initialize has not stored it yet. OnDisable removes the same two
		/// handlers, so each enable adds them once.
		/// </summary>
		void OnEnable()
		{		
			if (this.button == null)
			{
				this.button = GetComponent<dfButton>();
			}
			this.button.LostFocus += OnLostFocus;
			this.button.MouseLeave += OnMouseLeave;
		}
		
		void OnDisable()
		{		
			if (this.button != null)
			{
				this.button.LostFocus -= OnLostFocus;
				this.button.MouseLeave -= OnMouseLeave;
			}
		}
		
        protected void OnLostFocus(dfControl control, dfFocusEventArgs args)
        {
            if (this.button != null && this.Menu != null && this.Menu.Parent != null && this.Menu.Parent.CurrentChild == Menu)
            {
                this.button.State = dfButton.ButtonState.Pressed;
            }
        }
		
        protected void OnMouseLeave(dfControl control, dfMouseEventArgs args)
        {
            if (this.button == null || Menu == null || Menu.Parent == null)
            {
                return;
            }
            
			if (Menu.Parent.CurrentChild == Menu)
			{
				this.button.State = dfButton.ButtonState.Pressed;
			}
        }
		
		public void Select()
		{
			this.IsSelected = true;
			this.Focus();
            this.button.State = dfButton.ButtonState.Pressed;
            if (IsSelectable)
            {
                this.button.HoverSprite = this.button.PressedSprite;
                this.button.FocusSprite = this.button.PressedSprite;
			}
		}
		
		public void Deselect()
		{
			this.IsSelected = false;
			this.Unfocus();
            this.button.State = dfButton.ButtonState.Default;
            if (IsSelectable)
            {
                this.button.HoverSprite = this.button.BackgroundSprite;
                this.button.FocusSprite = this.button.BackgroundSprite;
			}
		}


        /// <summary>
        /// Uses the same ordering as UIButton.CompareTo, typed for UIMenuButton lists: lower
        /// RenderOrder sorts first.
        /// </summary>
        public int CompareTo(UIMenuButton other)
        {
            return this.Control.RenderOrder.CompareTo(other.Control.RenderOrder);
        }
    }
}
