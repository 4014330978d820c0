/*
 * Defines one ribbon in a hero panel's list. It holds the ribbon item it stands for, a tier
 * sprite, a number label and a selection highlight. Clicking it passes its item to the callback
 * given at Init, unless it is already highlighted.
 */
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop
{
    public class UIShopSkinRibbon : MonoBehaviour
    {
        public dfSprite Ribbon;
        public dfSprite ActiveRibbon;
        public dfLabel Number;

        private ShopRibbonClicked delegateClicked = null;

        public UIShopSkinsRibbonItem RibbonItem { get; private set; }

        public dfControl Control
        {
            get
            {
                return GetComponent<dfControl>();
            }
        }

        /// <summary>
        /// An empty sprite name keeps the current sprite. The number label is optional and is set
        /// only if it is assigned. The highlight always starts off.
        /// </summary>
        public void Init(string ribbonTierTexture, UIShopSkinsRibbonItem shopsSkinsRibbonItem, ShopRibbonClicked delegateRibbonClicked, int number)
        {
            if (ribbonTierTexture != string.Empty)
            {
                Ribbon.SpriteName = ribbonTierTexture;
            }

            delegateClicked = delegateRibbonClicked;
            ActiveRibbon.IsVisible = false;

            RibbonItem = shopsSkinsRibbonItem;

            if (Number != null)
            {
              Number.Text = number.ToString();
            }
        }

        /// <summary>
        /// Only an unselected ribbon reports its item, so clicking the current ribbon does not
        /// reopen its page.
        /// </summary>
        public void Click(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (ActiveRibbon.IsVisible == false)
            {
                delegateClicked.Invoke(RibbonItem);
            }
        }

        public void Select()
        {
            ActiveRibbon.IsVisible = true;
        }

        public void Deselect()
        {
            ActiveRibbon.IsVisible = false;
        }

        /// <summary>
        /// Used by pad navigation to simulate a click with no event data.
        /// </summary>
        public void Click()
        {
            Click(null, null);
        }
    }
}
