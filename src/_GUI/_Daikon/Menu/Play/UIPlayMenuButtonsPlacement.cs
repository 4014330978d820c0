/*
 * Keeps two containers placed around a divider whenever this control's size changes, and once more
 * at Start. ChangePosition waits one frame and then sets containerUp's y to the divider's y plus
 * buttonUp's height minus spaceLength, and containerDown's y to the divider's y minus the
 * divider's height plus spaceLength. Example: divider y −200, button height 60 and spacing 10 give
 * containerUp y −150.
 */
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu.Play;
using System.Collections;
using UnityEngine;

namespace _GUI._Daikon.Menu.Play
{
    public class UIPlayMenuButtonsPlacement : UIElement
    {
        public dfControl Divider;
        public dfControl buttonUp;
        public dfControl containerUp;
        public dfControl containerDown;
        public float spaceLength = 10;

        protected override void Start()
        {
            Control.SizeChanged += OnControlSizedChanged;
            OnControlSizedChanged(Control, Control.Size);
        }

        private void OnControlSizedChanged(dfControl control, Vector2 value)
        {
            StartCoroutine(ChangePosition());
        }

        private IEnumerator ChangePosition()
        {
            yield return null;

            Vector3 containerUpPosition = containerUp.Position;
            containerUpPosition.y = Divider.Position.y + buttonUp.Size.y - spaceLength;
            containerUp.Position = containerUpPosition;

            Vector3 containerDownPosition = containerDown.Position;
            containerDownPosition.y = Divider.Position.y - Divider.Size.y + spaceLength;
            containerDown.Position = containerDownPosition;
        }
    }
}
