/*
 * Menu layout that keeps a static instance and finds menu items by type or by menu instance; each
 * lookup is a linear scan that returns the first match or null.
 */
using System.Collections.Generic;
using _GUI._Daikon.Core;
using UnityEngine;

namespace _GUI._Daikon.Layout
{
    public class UIMenuLayout : UILayout
    {
        public static UIMenuLayout instance;

        public UIMenu MenuContainer;
        public UIMenuItem[] menuItems;
        public List<dfFont> MenuFonts;

        public UIMenuLayout()
        {
            instance = this;
        }

        public UIMenuItem GetUIMenuItem(UIMenuType type)
        {
            for (int i = 0, length = menuItems.Length; i < length; i++)
            {
                var item = menuItems[i];
                if (item.Type == type)
                {
                    return item;
                }
            }
            return null;
        }

        public UIMenuItem GetUIMenuItem(UIMenu menu)
        {
            foreach (var item in menuItems)
            {
                if (item.Menu == menu)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the static instance only if it still points here, so a newer layout stays
        /// registered, and base.OnDestroy removes the input-type handler.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
