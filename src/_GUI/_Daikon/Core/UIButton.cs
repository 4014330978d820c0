/*
 * Button element that caches its dfButton on Initialize and orders buttons by render order through
 * CompareTo. With NoHover under touch input, Update makes the hover and focus sprites copy the
 * pressed sprite while the button is pressed or selected, and the background sprite otherwise.
 * Touch therefore shows no separate hover look.
 */
using System;
using UnityEngine;

namespace _GUI._Daikon.Core
{
    [Serializable]
    public class UIButton : UIElement, IComparable<UIButton>
    {
        public string Tooltip;
        public bool NoHover = false;
        protected dfButton button;
        protected bool IsSelected = false;

        public override void Initialize()
        {
            base.Initialize();

            this.button = GetComponent<dfButton>();
        }

        protected virtual void Update()
        {
            if(this.button && NoHover && InputManager.InputType == InputType.Touch)
            {
                if(this.button.State == dfButton.ButtonState.Pressed || IsSelected)
                {
                    this.button.FocusSprite = this.button.PressedSprite;
                    this.button.HoverSprite = this.button.PressedSprite;
                }
                else
                {
                    this.button.FocusSprite = this.button.BackgroundSprite;
                    this.button.HoverSprite = this.button.BackgroundSprite;
                }
            }
        }
        
		public int CompareTo(UIButton other)
		{
			return this.Control.RenderOrder.CompareTo(other.Control.RenderOrder);
		}
    }
}
