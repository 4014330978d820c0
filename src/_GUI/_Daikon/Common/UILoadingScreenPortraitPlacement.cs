/*
 * Keeps a control inside the border sprite with the margins it had at Start. Start records the
 * offset from the border's top-left corner and the gap to its right and bottom edges. After each
 * border resize or Show, one frame later, the control is moved and resized to restore those
 * margins.
 */
using System.Collections;
using _GUI._Daikon.Core;
using UnityEngine;

namespace _GUI._Daikon.Common
{
    public class UILoadingScreenPortraitPlacement : UIElement
    {
        public dfSlicedSprite border;

        private float xPosition;
        private float yPosition;
        private float offsetX;
        private float offsetY;

        protected override void Start()
        {
            base.Start();
            this.xPosition = this.border.Position.x - this.Control.Position.x;
            this.yPosition = this.border.Position.y - this.Control.Position.y;
            this.offsetX = (this.border.Position.x + this.border.Width) - (this.Control.Position.x + this.Control.Width);
            this.offsetY = (this.border.Position.y + this.border.Height) - (this.Control.Position.y + this.Control.Height);

            this.border.SizeChanged += this.HandleSizeChanged;
            this.HandleSizeChanged(this.border, this.border.Size);
        }

        private void HandleSizeChanged(dfControl control, Vector2 value)
        {
            StartCoroutine(this.ChangeSizeCoroutine());
        }

        public override void Show()
        {
            base.Show();
            this.HandleSizeChanged(this.border, this.border.Size);
        }

        private IEnumerator ChangeSizeCoroutine()
        {
            yield return null;

            this.Control.Position = new Vector3(this.border.Position.x - this.xPosition, this.border.Position.y - this.yPosition,
                this.Control.Position.z);
            // Example: border x 10 width 200 and control x 20 width 180 at Start give xPosition
            // -10 and offsetX 10. If the border widens to 300, the control stays at x 20 and
            // becomes 280 wide.
            this.Control.Size = new Vector2((this.border.Position.x + this.border.Width) - this.Control.Position.x - this.offsetX,
                (this.border.Position.y + this.border.Height) - this.Control.Position.y - this.offsetY);
        }
    }
}
