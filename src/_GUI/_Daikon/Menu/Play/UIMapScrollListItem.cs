/*
 * Map list entry that reports its map and button to a callback when clicked or when Select is
 * called. One Init looks up the map by the serialized mapName and uses the button on this object;
 * the other takes both as arguments and sets the button's text to the map name. A mouse-up that
 * follows a drag start is not treated as a click.
 */
namespace _GUI._Daikon.Menu.Play
{
    using Assets.maps;

    using Core;

    using UnityEngine;

    public class UIMapScrollListItem : UIElement
    {
        public string                     mapName;

        private Map                       map;
        private dfButton                  button;
        private OnClickDelegate           onClickDelegate;
        private bool                      dragged;

        public delegate void OnClickDelegate(Map map, dfButton button);

        public void Init(OnClickDelegate onClick)
        {
            map = MapManager.instance.GetMap(mapName);
            button = GetComponent<dfButton>();
            onClickDelegate = onClick;
            dragged = false;
        }

        public void Init(dfButton button, Map map, OnClickDelegate onClick)
        {
            this.map = map;
            this.button = button;

            this.button.Text = map.mapName;

            onClickDelegate = onClick;
            dragged = false;
        }

        /// <summary>
        /// Fires the callback as a click would; one of the Init methods must run first, or the null
        /// delegate throws NullReferenceException.
        /// </summary>
        public void Select()
        {
            onClickDelegate(map, button);
        }

        private void OnClick(dfControl sender, dfMouseEventArgs args)
        {
            args.Use();
            onClickDelegate(map, button);
        }

        private void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (!dragged)
            {
                OnClick(control, mouseEvent);
            }

            dragged = false;
        }

        private void OnDragStart(dfControl control, dfDragEventArgs dragEvent)
        {
            dragged = true;
        }

        /// <summary>
        /// Takes the button from this object; Init with explicit arguments replaces it.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            button = GetComponent<dfButton>();
        }
    }
}
