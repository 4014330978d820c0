/*
 * Serializable pairing of a menu type with a UIMenu instance.
 */
using _GUI._Daikon.Core;
using UnityEngine;

namespace _GUI._Daikon.Layout {
    [System.Serializable]
    public class UIMenuItem {

        public UIMenuType Type;
        public UIMenu Menu;
    }
}
