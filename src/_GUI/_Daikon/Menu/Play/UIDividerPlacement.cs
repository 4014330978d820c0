/*
 * Keeps a divider sprite vertically centred in the gap between two containers, recalculating three
 * frames after the sprite is shown or resized. Example with useParent false: containerDown at y
 * 200 and containerUp at y 50 with height 100 give a gap of 50, so a divider 10 high goes to 200 -
 * 25 - 5 = 170, which centres it at 175 between 150 and 200.
 */
using UnityEngine;
using System.Collections;

namespace _GUI._Daikon.Menu.Play
{
    public class UIDividerPlacement : MonoBehaviour
    {

        public dfControl containerUp;
        public dfControl containerDown;

        private dfSprite Control;

        /// <summary>
        /// When true, the relative y of containerUp's parent is added to containerUp's own y when
        /// finding the top of the gap.
        /// </summary>
        public bool useParent = true;

        void Start()
        {
            Control = GetComponent<dfSprite>();
            Control.SizeChanged += OnControlSizedChangedEvent;
            Control.ControlShown += HandleControlShown;

            OnControlSizedChangedEvent(Control, Control.Size);
        }

        private void HandleControlShown(dfControl control, bool value)
        {
            OnControlSizedChangedEvent(Control, Control.Size);
        }

        private void OnControlSizedChangedEvent(dfControl control, Vector2 value)
        {
            StartCoroutine(ChangePosition());
        }

        IEnumerator ChangePosition()
        {
            // The measurement is delayed three frames after the triggering event, so positions are
            // read in a later frame rather than during the size change or show.
            yield return null;
            yield return null;
            yield return null;

            Vector3 controlPosition = Control.Position;

            float space = 0;

            if (useParent)
            {
                space = containerDown.RelativePosition.y - (containerUp.RelativePosition.y + containerUp.Parent.RelativePosition.y + containerUp.Height);
            }
            else
            {
                space = containerDown.RelativePosition.y - (containerUp.RelativePosition.y + containerUp.Height);
            }
            
            Control.RelativePosition = new Vector3(controlPosition.x, containerDown.RelativePosition.y - (space / 2) - (Control.Height / 2), controlPosition.z);

        }
    
    }
}
