/*
 * Holds the widgets for one player on the loading screen. With PositionOnEvents, it lays the slot
 * out as one of three columns in its parent. Each parent resize starts a coroutine that waits a
 * frame, sets the width to a third of the parent's, and moves the slot to the column given by its
 * ZOrder. For example, parent width 900 and ZOrder 2 give width 300 at x 600.
 */
using System.Collections;
using _GUI._Daikon.Core;
using UnityEngine;

namespace _GUI._Daikon.Common
{
    public class UILoadingScreenPlayerSlot : UIElement
    {
        public dfTextureSprite playerAvatar;
        public dfTextureSprite playerPortrait;
        public dfLabel playerName;
        public dfLabel statusLabel;
        public float loadProgress;
        public dfSprite selectHighlight;
        public dfSprite selectHighlightFrame;
        public bool PositionOnEvents;

        protected override void Start()
        {
            base.Start();

            if (this.PositionOnEvents)
            {
                Control.Parent.SizeChanged += OnSizeChangedEvent;
                this.OnSizeChangedEvent(Control, Control.Size);
            }
        }
        private void OnSizeChangedEvent(dfControl control, Vector2 value)
        {
            StartCoroutine(this.ChangeSizeCoroutine());
        }

        private IEnumerator ChangeSizeCoroutine()
        {
            yield return null;
            Control.Width = Control.Parent.Width / 3;
            this.Control.RelativePosition = new Vector3(Control.Width * Control.ZOrder, Control.RelativePosition.y, Control.RelativePosition.z);
        }

        public void SetLoadingProgress(float progress)
        {
            loadProgress = progress;
        }
    }
}
