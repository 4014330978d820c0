/*
 * A PVP play menu that picks a map from a map roller, switches between ranked and unranked through
 * a room tag, and requests a quickgame room when Play is clicked. The selected map and its button
 * live on the parent UIPlayMenu through two forwarding properties, so both menus share them. Show
 * subscribes to the roller's MapChanged and refreshes the maps, while Hide unsubscribes and
 * unfocuses the option buttons. Start also registers two debug console commands and enables or
 * disables the play button as the parent enters or leaves matchmaking.
 */
using System.Collections.Generic;
using Assets._Debug;
using Assets._Manager;
using Assets._Network;
using Assets.maps;
using MatchmakingClient;
using QuickgameData;
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;


namespace _GUI._Daikon.Menu.Play
{
    public class UIPVPMenu : UIMenu
    {
        public static UIPVPMenu instance;
        public dfControl ContainerForResizeEvent;
        public dfButton playGameButton;
        public dfButton spectateGameButton;
        public dfControl DevButtonControl;
        public dfControl SpectateButtonControl;
        public List<string> AvailableMaps;
        public UIMapManager MapsContainer;
        private bool extendWaitPopupDisplayed;
        public dfControl optionsContainer;
        private UIPlayMenuOptionButton[] optionButtons;
        /// <summary>
        /// Defaults to PVP. SetRankedGame and SetNoRankedGame change it, and OnPlay both caches it
        /// in PlayerManager and sends it with the room request.
        /// </summary>
        private RoomTag _roomTag = RoomTag.PVP;
        public static string mapName = "Arena CP";
        /// <summary>
        /// Reads and writes go to the parent UIPlayMenu, so this menu must sit under one.
        /// </summary>
        private dfButton selectedMapButton {
            get { return Parent.As<UIPlayMenu>().selectedMapButton; }
            set { Parent.As<UIPlayMenu>().selectedMapButton = value; }
        }
        private Map selectedMap {
            get { return Parent.As<UIPlayMenu>().selectedMap; }
            set { Parent.As<UIPlayMenu>().selectedMap = value; }
        }

        
        protected override void Awake()
        {
            base.Awake();
            instance = this;
            // Passing true also collects inactive option buttons, so Hide unfocuses hidden ones
            // too.
            optionButtons = optionsContainer.GetComponentsInChildren<UIPlayMenuOptionButton>(true);
        }

        protected override void Start()
        {
            base.Start();

            OnAspectRatioChange();
            Hide();

            ContainerForResizeEvent.SizeChanged += OnSizeChange;
            DebugConsole.RegisterCommand("testroom", TestRoom);    
            DebugConsole.RegisterCommand("nobots", NoBots);
            UIPlayMenu.instance.onMatchmakingEnter += DisableStartGame;
            UIPlayMenu.instance.onMatchmakingExit +=  EnableStartGame;
        }

        public void SetRankedGame()
        {
            _roomTag = RoomTag.RankedPVP;
        }
        public void SetNoRankedGame()
        {
            _roomTag = RoomTag.PVP;
        }

        private void EnableStartGame()
        {
            playGameButton.Enable();
        }
        private void DisableStartGame()
        {
            playGameButton.Disable();
        }

        /// <summary>
        /// Console command that stops the lobby from adding bots and turns off the bots debug
        /// option; the returned string is the command's console output.
        /// </summary>
        private static object NoBots( string[] args )
        {
            Assets._Network.Actions.Lobby.addBots = false;
            Assets._Debug.DebugManager.options[DebugOption.bots] = false;
            return "nobots";
        }
        private static object TestRoom( string[] args )
        {
            // The argument at index 1 disables bots when it contains "nobots" in any letter case,
            // e.g. "testroom NoBots".
            if( args.Length > 1 && args[ 1 ].Contains( "nobots", System.StringComparison.OrdinalIgnoreCase ) )
            {
                Assets._Network.Actions.Lobby.addBots = false;
            }
            Assets._Debug.DebugManager.options[ DebugOption.testroom ] = true;
            // The test room uses the map currently selected in this menu, so the instance and
            // selectedMap must both be set when the command runs.
            QuickgameData.RoomData roomData = new QuickgameData.RoomData() { Name = "TestRoom", Map = UIPVPMenu.instance.selectedMap.mapName };
            RoomLobbyLogic.RoomData = roomData;
            GameStateManager.GoToState(GameStateType.ConnectingRoom, false);
            NetworkManager.instance.JoinHeadlessRoom(roomData, true);
            return "testroom";
        }

        /// <summary>
        /// When true, OnPlay calls RequestDevRoom instead of RequestRoom and passes the flag on to
        /// EnterMatchmaking.
        /// </summary>
        public bool Development { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            playGameButton.Click += OnPlay;
            spectateGameButton.Click += OnSpectate;
        }

        private void SelectFirstMap()
        {
            MapsContainer.RefreshMaps(AvailableMaps);
        }

        protected void OnDestroy()
        {
            instance = null;
            ContainerForResizeEvent.SizeChanged -= OnSizeChange;
            if( UIPlayMenu.instance != null )
            {
                UIPlayMenu.instance.onMatchmakingEnter -= DisableStartGame;
                UIPlayMenu.instance.onMatchmakingExit -= EnableStartGame;
            }
        }

        /// <summary>
        /// Deselects the previously selected map button, if any, then stores the new button's
        /// dfButton and its map on the parent.
        /// </summary>
        public void ChangeSelectedMap( UIPlayMenuMapButton mapButton )
        {
            if( selectedMapButton != null )
            {
                selectedMapButton.GetComponentInChildren<UIPlayMenuMapButton>().Deselect();
            }

            selectedMapButton = mapButton.GetComponentInChildren<dfButton>();
            selectedMap = mapButton.MapObject;
        }

        private void OnPlay(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            // The order is: lock the map roller, check the session, enter matchmaking, cache the
            // room tag, then send the room request for the selected map.
            LockScrollList();
            DebugManager.LogCommand( this );

            DebugManager.Log( "Requesting QuickGame map:  " + selectedMap.mapName );
            PersistentSingleton<ServiceManager>.instance.CheckSession();
            QuickgameData.PlayerData playerData = PlayerManager.GetPlayerData();

            UIPlayMenu.instance.EnterMatchmaking( MatchmakingMode.PVP, Development );
            PlayerManager.CachedRoomTag = this._roomTag;
            if (!Development)
            {
                QuickGameClient.Instance.RequestRoom(playerData, selectedMap.mapName, _roomTag);
            }
            else
            {
                QuickGameClient.Instance.RequestDevRoom(playerData, selectedMap.mapName, _roomTag);
            }
        }
      
        private void LockScrollList()
        {
            MapsContainer.mapRoller.Lock();
        }

        public override void Show()
        {
            // The early return keeps a repeated Show from subscribing ChangeSelectedMap to
            // MapChanged a second time.
            if( IsVisible )
            {
                return;
            }

            base.Show();

            // The dev button shows in every update stage except PRODUCTION.
            if (UpdateManager.instance.Stage != Stage.PRODUCTION)
            {
                DevButtonControl.IsVisible = true;
            }
            else
            {
                DevButtonControl.IsVisible = false;
            }

            MapsContainer.mapRoller.MapChanged += ChangeSelectedMap;
            SelectFirstMap();

        }

        public override void Hide()
        {
            base.Hide();

            foreach( UIPlayMenuOptionButton optionButton in optionButtons )
            {
                optionButton.Unfocus();
            }

            // Only unsubscribes when both the container and its roller exist, so Hide does not
            // touch a missing roller.
            if (MapsContainer != null && MapsContainer.mapRoller != null)
            {
                MapsContainer.mapRoller.MapChanged -= ChangeSelectedMap;
            }
        }

        private void OnSpectate( dfControl dfControl, dfMouseEventArgs mouseevent )
        {
            NetworkManager.instance.JoinSpectateGame();
        }

        private void OnSizeChange( dfControl dfControl, Vector2 value )
        {
            OnAspectRatioChange();
        }

        private void OnAspectRatioChange()
        {
            AdaptMenuForAspectRatio();
        }

        private void AdaptMenuForAspectRatio()
        {
        }
    }
}
