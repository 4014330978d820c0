/*
 * Defines a clickable ribbon for an equipment type, shown as selected through the ActiveRibbon
 * sprite. Init stores the click callback and starts the ribbon deselected. A click invokes the
 * callback only while the ribbon is not already selected.
 */
using System;
using UnityEngine;
using Galmetec.ServerEngine.Client.Model;

namespace Assets._GUI._Daikon.Menu.Shop
{
    public class UIShopItemsRibbon : MonoBehaviour
    {
        public dfSprite ActiveRibbon;
        public EquipmentItemType Type;

        private Action<UIShopItemsRibbon> delegateClicked = null;

        public dfControl Control
        {
            get
            {
                return GetComponent<dfControl>();
            }
        }

        public void Init(Action<UIShopItemsRibbon> delegateRibbonClicked)
        {
            delegateClicked = delegateRibbonClicked;
            ActiveRibbon.IsVisible = false;
        }

        /// <summary>
        /// Repeated clicks on the selected ribbon are ignored; this assumes Init has set the
        /// callback.
        /// </summary>
        public void Click(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (ActiveRibbon.IsVisible == false)
            {
                delegateClicked.Invoke(this);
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
        /// Lets code trigger the same path as a mouse click, with no event data.
        /// </summary>
        public void Click()
        {
            Click(null, null);
        }
    }
}
