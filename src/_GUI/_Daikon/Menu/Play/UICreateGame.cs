/*
 * Fills a scroll list with every 3x3 map followed by every 5x5 map, selects the first one, and on
 * mouse-down of Play creates a custom room for the selected map. Selecting a map disables and
 * focuses its button and re-enables the previous one, so at most one map button is inactive at a
 * time. Creating a room first switches the game state to ConnectingRoom, then asks NetworkManager
 * to create the room with the AddBots flag and the all-pick draft.
 */
namespace _GUI._Daikon.Menu.Play
{
    using System;


    using Assets.maps;

    using Core;

    using UnityEngine;

    public class UICreateGame : UIMenu
    {
        public dfScrollPanel mapList;
        public GameObject    mapListItemPrefab;
        public dfButton      playGameButton;

        private dfButton     selectedMapButton;
        private Map          selectedMap;

        public bool AddBots
        {
            get;
            set;
        }

        public override void Initialize()
        {
            base.Initialize();

            LoadAvailableMaps();

            playGameButton.MouseDown += OnCreate;
        }

        private void LoadAvailableMaps() 
        {
            mapList.Clear();

            // Cleared after the first map of either group is selected, so when there are no 3x3
            // maps the first 5x5 map is selected instead.
            var needSelect = true;
            
            foreach (Map map in MapManager.instance.GetMaps(MapType.Map3x3))
            {
                dfButton button = (dfButton)mapList.AddPrefab(mapListItemPrefab);
                UIMapScrollListItem listItem = button.gameObject.GetComponent<UIMapScrollListItem>();

                listItem.Init(button, map, onMapListItemClick);

                if (needSelect)
                {
                    onMapListItemClick(map, button);
                    needSelect = false;
                }
            }

            foreach (Map map in MapManager.instance.GetMaps(MapType.Map5x5))
            {
                dfButton button = (dfButton)mapList.AddPrefab(mapListItemPrefab);
                UIMapScrollListItem listItem = button.GetComponent<UIMapScrollListItem>();

                listItem.Init(button, map, onMapListItemClick);

                if (needSelect)
                {
                    onMapListItemClick(map, button);
                    needSelect = false;
                }
            }
        }

        private void onMapListItemClick(Map map, dfButton button)
        {
            if (selectedMapButton != null)
                selectedMapButton.Enable();

            selectedMapButton = button;
            button.Focus();
            button.Disable();
            selectedMap = map;
        }

        public void OnCreate(dfControl control, dfMouseEventArgs args) 
        {
            // Unity's integer Random.Range excludes the maximum, so names run from test_room100 to
            // test_room998.
            string roomName = "test_room" + UnityEngine.Random.Range(100, 999);

            // When no maps were loaded nothing is selected, and Play does nothing.
            if (selectedMap != null)
            {
                CreateGame(roomName, selectedMap, AddBots, DraftType.AllPick, QuickgameData.RoomTag.CUSTOMROOM);
            }
        }

        private void CreateGame(string serverName, Map map, bool addBots, DraftType draft, QuickgameData.RoomTag roomTag)
        {
            Debug.Log("Creating Custom Match: " + serverName + "  " + map.mapName);

            GameStateManager.GoToState(GameStateType.ConnectingRoom);
            NetworkManager.instance.CreateRoom(serverName, map, roomTag, addBots, draft);
        }

    }
}
