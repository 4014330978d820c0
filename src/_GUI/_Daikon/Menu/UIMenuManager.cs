/*
 * Keeps a static Current menu item and switches menus. GoToMenu raises onMenuChange with the old
 * and new types, finds the item in GUIManager's MenuLayout, brings its menu in, and then raises
 * onMenuChanged with the new type. Current is reset to null when a game starts loading and when
 * the live instance is destroyed, so the next GoToMenu skips onMenuChange.
 */
using System;

using UnityEngine;

using _GUI._Daikon.Core;
using _GUI._Daikon.Layout;
using Assets._Debug;
using Assets._Manager;


namespace _GUI._Daikon.Menu
{
    public class UIMenuManager : PersistentSingleton<UIMenuManager>
    {
        public static UIMenuItem Current;

        public event Action<UIMenuType> onMenuChanged;
        public event OnMenuChange onMenuChange;

        private void Start()
        {
            GameStateManager.instance.onStateChanged += OnStateChanged;
        }

        private void OnStateChanged(GameStateType obj)
        {
            if (obj == GameStateType.LoadingGame)
            {
                Current = null;
            }
        }

        /// <summary>
        /// Opens a menu
        /// </summary>
        public static UIMenu GoToMenu(UIMenuType type)
        {
            //raise the entirely new signal
            if (instance.onMenuChange != null && Current != null)
            {
                // This fires before the layout check, so listeners hear of the change even when
                // GoToMenu then returns null. With no previous Current, it is skipped.
                instance.onMenuChange(Current.Type, type);
            }
            
            if (GUIManager.instance.MenuLayout == null)
            {
                return null;
            }
            
            // Current is replaced before the null check, so an unknown type leaves Current null
            // and the assert reports it.
            Current = GUIManager.instance.MenuLayout.GetUIMenuItem(type);
            DebugManager.Assert(Current != null, "No " + type + " menu found!");
            if (Current == null)
            {
                return null;
            }

            Current.Menu.BringIn();
            // onMenuChanged fires only after a menu was found and brought in.
            if (instance.onMenuChanged != null)
            {
                // Call view changed event, it would be easier for menu button behaviours.
                instance.onMenuChanged(type);
            }

            return Current.Menu;
        }

        public static UIMenu GetMenu(UIMenuType type)
        {
            // Like GoToMenu, this sets Current, but it raises no event and does not bring the menu
            // in.
            Current = GUIManager.instance.MenuLayout.GetUIMenuItem(type);
            return Current == null ? null : Current.Menu;
        }

        public static UIMenuItem GetUIMenuItem(UIMenuType type)
        {
            // A linear search that returns the first item of the given type, or null. It does not
            // change Current.
            foreach (UIMenuItem menuItem in GUIManager.instance.MenuLayout.menuItems)
            {
                if (menuItem.Type == type)
                {
                    return menuItem;
                }
            }
            return null;
        }

        public static UIMenuItem GetUIMenuItem(UIMenu menu)
        {
            foreach (UIMenuItem t in GUIManager.instance.MenuLayout.menuItems)
            {
                if (t.Menu == menu)
                {
                    return t;
                }
            }
            return null;
        }

        protected override void OnDestroy()
        {
            // Only the live singleton clears the shared Current and its state handler.
            if (instance == this)
            {
                Current = null;
                if (GameStateManager.instance != null)
                {
                    GameStateManager.instance.onStateChanged -= OnStateChanged;
                }
            }
            base.OnDestroy();
        }
    }
}
