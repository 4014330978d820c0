/*
 * List entry for one network room. Init stores the room, the button and a click callback, and
 * writes the room's display name, its player count over its maximum, and its map's name into the
 * labels. A mouse-up counts as a click only when no drag began since the last mouse-up, so
 * dragging the list does not select a room.
 */
namespace _GUI._Daikon.Menu.Play
{
    using Assets._Network;
    using Assets.maps;

    using Core;

    using UnityEngine;

    public class UIGameScrollListItem : UIElement
    {
        private Assets._Network.Room      room;
        private dfButton                  button;
        private OnClickDelegate           onClickDelegate;
        private bool                      dragged;

        public dfLabel playerLabel;
        public dfLabel mapLabel;

        public delegate void OnClickDelegate(Assets._Network.Room room, dfButton button);

        public void Init(dfButton button, Assets._Network.Room room, OnClickDelegate onClick)
        {
            this.room = room;
            this.button = button;

            this.playerLabel.Text = room.displayName + "  " + room.PlayerCount + "/" + room.MaxPlayers;
            this.mapLabel.Text = MapManager.instance.GetMap(room.mapName).mapName;

            onClickDelegate = onClick;
            dragged = false;
        }

        private void OnClick(dfControl sender, dfMouseEventArgs args)
        {
            // Marks the event as used before passing the room and button to the callback.
            args.Use();
            onClickDelegate(room, button);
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
        /// Takes the button from this object; a later Init replaces it with the button passed in.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            button = GetComponent<dfButton>();
        }
    }
}
