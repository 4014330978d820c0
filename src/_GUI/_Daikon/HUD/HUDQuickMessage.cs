/*
 * Shows a text message on the HUD for a set time, or until it is hidden. Update hides the message
 * once its deadline has passed.
 */
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDQuickMessage : HUDElement
    {
        public dfLabel labelMessage;
        private float hideTime;

        protected override void Start()
        {
            Hide();
        }

        public void Show(float time, string message)
        {
            // A duration of PositiveInfinity keeps the message until Hide is called directly.
            if (time != float.PositiveInfinity)
            {
                hideTime = Time.time + time;
            } else
            {
                hideTime = float.PositiveInfinity;
            }
            
            labelMessage.Text = message;
            Show();
        }

        public override void Hide()
        {
            // Clearing the text lets Update tell that no message is pending.
            labelMessage.Text = string.Empty;
            base.Hide();
        }

        private void Update()
        {
            if (!IsVisible) return;

            // The text-length check stops Hide from running again once the message is cleared.
            if (hideTime < Time.time && labelMessage.Text.Length > 0)
            {
                Hide();
            }
        }
    }
}
