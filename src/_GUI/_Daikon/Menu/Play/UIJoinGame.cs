/*
 * Lists rooms to join, either lobby rooms or, in spectator mode, running games, and refreshes the
 * list about once a second while visible. Each refresh destroys the old entries, rebuilds them and
 * selects the first room, and the join button is enabled only while a room is selected. Joining
 * switches to the ConnectingRoom state and then joins the selected room by its id name.
 */
namespace _GUI._Daikon.Menu.Play
{
    using System.Collections.Generic;

    using Assets._Network;

    using Core;

	using UnityEngine;

    public class UIJoinGame : UIMenu
    {
        public dfScrollPanel roomsList;
        public GameObject    gameListItemPrefab;

        public dfButton      joinButton;

		public dfLabel labelNoRooms;
        public dfLabel labelRefreshing;
        private Room         currentRoom;
        private dfButton     currentRoomButton;
        private float lastUpdateTime;

        /// <summary>
        /// The flag is stored on NetworkManager; setting it rebuilds the list at once so the other
        /// room collection is shown.
        /// </summary>
        public bool SpectatorMode
        {
            get
            {
				return NetworkManager.instance.Spectator;
            }
            set
            {
				NetworkManager.instance.Spectator = value;
                LoadAvailableGames();
            }
        }
        const float upInterval = 1f;

        public override void Initialize()
        {
            base.Initialize();

            labelNoRooms.IsVisible = false;
            // The refreshing label stays visible until the first load completes, which hides it.
            labelRefreshing.IsVisible = true;
        }

        public void OnJoinClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (currentRoom == null)
                return;
                        
            GameStateManager.GoToState(GameStateType.ConnectingRoom);
            NetworkManager.instance.JoinRoom(currentRoom.idName);
        }

        void Update()
        {
            if(!IsVisible)
            {
                return;
            }

            // Example: after a load at time 10.0, the next one runs on the first frame after 11.0.
            if (lastUpdateTime + upInterval < Time.time)
            {
                LoadAvailableGames();
            }

            // Keeps the join button in step with whether a room is selected, toggling it only when
            // its state differs.
            if (currentRoom != null && !joinButton.IsEnabled)
            {
                joinButton.Enable();
            }
            if (currentRoom == null && joinButton.IsEnabled)
            {
                joinButton.Disable();
            }
        }

        public void LoadAvailableGames()
        {
            if (!IsVisible)
            {
                return;
            }
     
            // Rebuilding resets currentRoom and reselects the first room each time, so a choice
            // other than the first is replaced on the next refresh.
            Clear(roomsList);

            var needSelect = true;
            currentRoom = null;


			List<Room> rooms = NetworkManager.instance.Spectator ? NetworkManager.instance.GetRoomGamesCollection() : NetworkManager.instance.GetRoomLobbyCollection();
            foreach (var room in rooms)
            {
				var button = (dfButton) roomsList.AddPrefab(gameListItemPrefab);
                UIGameScrollListItem listItem = button.GetComponent<UIGameScrollListItem>();

                listItem.Init(button, room, onRoomListItemClick);

                if (needSelect)
                {
                    onRoomListItemClick(room, button);
                    needSelect = false;
					labelNoRooms.IsVisible = false;
                }
            }

            // currentRoom is still null here only when the room list came back empty.
            if (currentRoom == null)
            {
                labelNoRooms.IsVisible = true;
            }

            if (labelRefreshing.IsVisible)
            {
                labelRefreshing.IsVisible = false;
            }

            lastUpdateTime = Time.time;
        }

        private void onRoomListItemClick(Assets._Network.Room room, dfButton button)
        {
            if (currentRoomButton != null)
                currentRoomButton.Enable();

            currentRoomButton = button;
            button.Focus();
            button.Disable();
            currentRoom = room;

        }

        /// <summary>
        /// Removes the first child until none remain; DestroyImmediate destroys each object in this
        /// frame, before the new entries are added.
        /// </summary>
        private void Clear(dfScrollPanel list)
        {
            while (list.Controls.Count > 0)
            {
                dfControl control = list.Controls[0];

                list.RemoveControl(control, false);

                
                DestroyImmediate(control.gameObject);
            }

        }

    }
}
