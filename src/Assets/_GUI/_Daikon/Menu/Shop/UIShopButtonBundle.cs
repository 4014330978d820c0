/*
 * Shop buttons that show an item icon and mark selection by disabling the button and showing the
 * Blood sprite. The bundle variant keeps the EquipmentItem it was given and fits the icon into a
 * 150-unit box while keeping the icon's aspect ratio. It reports clicks to the delegate that was
 * passed to Init.
 */
using Assets._OutGame;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop
{
    public abstract class UIShopButton : MonoBehaviour
    {
        public dfTextureSprite Icon;

        public dfSprite Blood;

        public dfButton Buton;

        public abstract void Select(dfControl control, dfMouseEventArgs mouseEvent);

        public void Select()
        {
            Buton.Disable();
            this.Blood.IsVisible = true;
        }

        public void Deselect()
        {
            Buton.Enable();
            this.Blood.IsVisible = false;
        }
    }

    public class UIShopButtonBundle : UIShopButton
    {
        public EquipmentItem equipmentItem;
        private ShopButtonBundleClicked delegateClicked;

        int maxItemSize = 150;

        public void Init(EquipmentItem equipmentItem, ShopButtonBundleClicked delegateClicked)
        {
            this.equipmentItem = equipmentItem;
            this.delegateClicked = delegateClicked;
            Icon.Texture = equipmentItem.Texture;
            SetTextureSize();
            Blood.IsVisible = false;
        }

        private void SetTextureSize()
        {
            if (Icon.Texture != null)
            {
                // Ratio is width divided by height. Example: a 200x100 texture gives 2, so the
                // size becomes 150 by 75.
                float ratio = (float)Icon.Texture.width / (float)Icon.Texture.height;
                // A texture taller than it is wide gives a ratio below 1, so a 100x200 texture
                // gives 0.5 and a size of 75 by 150. A square texture gets 150 by 150, and a null
                // texture leaves Size unchanged.
                if (Icon.Texture.height != Icon.Texture.width)
                { if (Icon.Texture.width > Icon.Texture.height)
                        Icon.Size = new Vector2(maxItemSize, maxItemSize / ratio);
                    else
                        Icon.Size = new Vector2(maxItemSize * ratio, maxItemSize);
                }
                else
                    Icon.Size = new Vector2(maxItemSize, maxItemSize);
            }
        }

        /// <summary>
        /// Click handler that passes this button to the delegate stored by Init, so Init must run
        /// before any click arrives.
        /// </summary>
        public override void Select(dfControl control, dfMouseEventArgs mouseEvent)
        {
            delegateClicked(this);
        }

        /// <summary>
        /// These hide the base methods with identical bodies, so a call made through a UIShopButton
        /// reference runs the base versions instead.
        /// </summary>
        public new void Select()
        {
            Buton.Disable();
            this.Blood.IsVisible = true;
        }

        public new void Deselect()
        {
            Buton.Enable();
            this.Blood.IsVisible = false;
        }
    }
}
