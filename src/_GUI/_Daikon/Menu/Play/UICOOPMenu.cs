/*
 * Drives the co-op play screen that sits inside the parent play menu, along with its option
 * buttons. UICOOPMenu keeps the chosen map and map button on the parent UIPlayMenu and follows the
 * map roller while shown. On Play it locks the roller, enters co-op matchmaking and requests a
 * room whose tag follows the current bot difficulty. The play button is disabled and re-enabled by
 * the parent's matchmaking enter and exit events, which Start subscribes and OnDestroy removes.
 * UIPlayMenuOptionButton ties a button to a checkbox, shows the pressed sprite while checked, and
 * shows a circle sprite on selection for touch input or on focus or hover otherwise.
 */
namespace _GUI._Daikon.Menu.Play
{
    using System.Collections.Generic;

    using Assets.maps;

    using Core;

    using LinqTools;

    using MatchmakingClient;

    using UnityEngine;

    using Assets._Debug;
	using Assets._Manager;
    using Assets._Network;

    public class UICOOPMenu : UIMenu
    {
        /// <summary>
        /// Static handle set in Awake and cleared in OnDestroy; it holds only the most recent
        /// instance to wake.
        /// </summary>
        public static  UICOOPMenu instance;

        public dfControl ContainerForResizeEvent;

        public dfButton playGameButton;
        public dfButton spectateGameButton;

        public dfControl DevButtonControl;
        public List<string> AvailableMaps;

        public UIMapManager MapsContainer;
        private        bool extendWaitPopupDisplayed;

        public static string mapName = "Arena CP";
        public        dfControl optionsContainer;

        /// <summary>
        /// Reads and writes the selection stored on the parent, so Parent must be a UIPlayMenu or
        /// the cast throws InvalidCastException; this menu keeps no copy of its own.
        /// </summary>
        private dfButton selectedMapButton
        {
            get
            {
                return ((UIPlayMenu) Parent).selectedMapButton;
            }
            set
            {
                ((UIPlayMenu) Parent).selectedMapButton = value;
            }
        }

        /// <summary>
        /// Forwards to the parent like selectedMapButton; OnPlay reads mapName from this value, so
        /// a null selection throws there.
        /// </summary>
        private Map selectedMap
        {
            get
            {
                return ((UIPlayMenu) Parent).selectedMap;
            }
            set
            {
                ((UIPlayMenu) Parent).selectedMap = value;
            }
        }
        private UIPlayMenuOptionButton[] optionButtons;

        protected override void Awake()
        {
            base.Awake();
            
            instance = this;

            // Passing true includes inactive children, so buttons under disabled objects are still
            // unfocused by Hide.
            optionButtons = optionsContainer.GetComponentsInChildren<UIPlayMenuOptionButton>(true);
        }

        protected override void Start ()
        {
            base.Start();

            // The menu starts hidden; Hide also runs its unsubscribe step here, which does nothing
            // harmful since removing a handler that was never added has no effect.
            OnAspectRatioChange();
            Hide();

            ContainerForResizeEvent.SizeChanged += OnSizeChange;
            
            DebugConsole.RegisterCommand("nobots", NoBots);

            // While matchmaking runs the play button stays disabled, so Play cannot send a second
            // room request until the exit event fires.
            UIPlayMenu.instance.onMatchmakingEnter += DisableStartGame;
            
            UIPlayMenu.instance.onMatchmakingExit += EnableStartGame;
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
        /// Debug console command that turns off bot filling for lobbies and the bots debug option;
        /// the string is returned as the command's result.
        /// </summary>
        private static object NoBots(string[] args)
        {
            Assets._Network.Actions.Lobby.addBots = false;
            DebugManager.options[DebugOption.bots] = false;
            return "nobots";
        }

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

        /// <summary>
        /// The parent's events are removed only if the parent instance still exists, since it may
        /// be destroyed first.
        /// </summary>
        protected void OnDestroy()
        {
            instance = null;
            ContainerForResizeEvent.SizeChanged -= OnSizeChange;

            if (UIPlayMenu.instance != null)
            {
                UIPlayMenu.instance.onMatchmakingEnter -= DisableStartGame;
                UIPlayMenu.instance.onMatchmakingExit -= EnableStartGame;
            }

        }

        /// <summary>
        /// Called through the map roller's MapChanged event while shown; the first dfButton under
        /// the map button's object becomes the selected button.
        /// </summary>
        public void ChangeSelectedMap(UIPlayMenuMapButton mapButton)
        {
            selectedMapButton = mapButton.GetComponentInChildren<dfButton>();

            selectedMap = mapButton.MapObject;
        }

        /// <summary>
        /// The roller is locked first, then the session is checked, the parent enters COOP
        /// matchmaking, which disables Play through its event, and finally one room is requested.
        /// </summary>
        private void OnPlay(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            LockScrollList();
            DebugManager.LogCommand(this);
            DebugManager.Log("Requesting QuickGame map:  " + selectedMap.mapName);
            ServiceManager.instance.CheckSession();

            QuickgameData.PlayerData playerData = PlayerManager.GetPlayerData();
			UIPlayMenu.instance.EnterMatchmaking(MatchmakingMode.COOP);

            // Default tag: a difficulty outside the three cases sends no request but still caches
            // COOP_EASY.
            QuickgameData.RoomTag roomTagToBeUsed = QuickgameData.RoomTag.COOP_EASY;

            // Example: Medium difficulty sends RequestRoom with COOP_MEDIUM and caches
            // COOP_MEDIUM, so in each case the cached tag matches the request made.
            switch (BotManager.instance.CurrentBotsDifficulty)
            {
                case BotManager.BotsDifficulty.Easy:
                    QuickGameClient.Instance.RequestRoom(playerData, selectedMap.mapName, QuickgameData.RoomTag.COOP_EASY, null);
                    roomTagToBeUsed = QuickgameData.RoomTag.COOP_EASY;
                    break;
                case BotManager.BotsDifficulty.Medium:
                    QuickGameClient.Instance.RequestRoom(playerData, selectedMap.mapName, QuickgameData.RoomTag.COOP_MEDIUM, null);
                    roomTagToBeUsed = QuickgameData.RoomTag.COOP_MEDIUM;
                    break;
                case BotManager.BotsDifficulty.Hard:
                    QuickGameClient.Instance.RequestRoom(playerData, selectedMap.mapName, QuickgameData.RoomTag.COOP_HARD, null);
                    roomTagToBeUsed = QuickgameData.RoomTag.COOP_HARD;
                    break;
            }

            PlayerManager.CachedRoomTag = roomTagToBeUsed;
        }

        private void LockScrollList()
        {
            MapsContainer.mapRoller.Lock();
        }



        public override void Show()
        {
            // The early return keeps MapChanged from being subscribed twice when Show is called on
            // a menu that is already visible.
            if (IsVisible)
            {
                return;
            }

            base.Show();

            // The developer button control is shown on every stage except PRODUCTION.
            if (UpdateManager.instance.Stage != Stage.PRODUCTION)
            {
                DevButtonControl.IsVisible = true;
            }
            else
            {
                DevButtonControl.IsVisible = false;
            }

            // Subscribed only while visible and removed in Hide, so roller changes update the
            // parent's selection only while this menu is open.
            MapsContainer.mapRoller.MapChanged += ChangeSelectedMap;
            SelectFirstMap();
        }

        public override void Hide()
        {
            base.Hide();

            foreach (var optionButton in optionButtons)
            {
                optionButton.Unfocus();
            }

            // Guards against a missing container or roller, so Hide does not throw in those cases.
            if (MapsContainer != null && MapsContainer.mapRoller != null)
            {
                MapsContainer.mapRoller.MapChanged -= ChangeSelectedMap;
            }
        }

        /// <summary>
        /// Spectating skips map selection and matchmaking and goes straight to NetworkManager.
        /// </summary>
        private void OnSpectate(dfControl dfControl, dfMouseEventArgs mouseevent)
        {
            NetworkManager.instance.JoinSpectateGame();
        }

        /// <summary>
        /// A resize of ContainerForResizeEvent reruns the aspect-ratio layout step.
        /// </summary>
        private void OnSizeChange(dfControl dfControl, Vector2 value)
        {
            OnAspectRatioChange();
        }
        
        private void OnAspectRatioChange ()
        {
            AdaptMenuForAspectRatio();
        }

        private void AdaptMenuForAspectRatio ()
        {

        }
    }
}

[System.Serializable]
public class UIPlayMenuOptionButton : _GUI._Daikon.Core.UIButton, System.IComparable<UIPlayMenuOptionButton>
{
    public dfSprite   circleSprite;
    public dfCheckbox checkbox;
    private string defaultSprite;
    
    /// <summary>
    /// Each frame sets the circle: with touch input it follows IsSelected; otherwise it follows
    /// whether the control has focus or the mouse is over it.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (InputManager.InputType == InputType.Touch)
        {
            if (IsSelected)
            {
                ShowCircle();
            }
            else
            {
                HideCircle();
            }
        }
        else
        {
            if (Control.ContainsFocus || Control.ContainsMouse)
            {
                ShowCircle();
            }
            else
            {
                HideCircle();
            }
        }
        
    }

    /// <summary>
    /// The unpressed sprite is captured before any Select can overwrite it; the checkbox's current
    /// state is then applied so the sprites and IsSelected start in sync.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        defaultSprite = button.BackgroundSprite;

        CheckboxOnCheckChanged(null, checkbox.IsChecked);
    }

    /// <summary>
    /// The button may not be set yet when OnEnable runs, so it is fetched here; the handlers are
    /// paired with the removals in OnDisable, which avoids duplicates when the button is enabled
    /// again.
    /// </summary>
    private void OnEnable()
    {
        if (button == null)
        {
            button = GetComponent<dfButton>();
        }

        button.MouseDown += OnMouseDown;
        checkbox.CheckChanged += CheckboxOnCheckChanged;
    }

    private void OnDisable()
    {
        button.MouseDown -= OnMouseDown;
        checkbox.CheckChanged -= CheckboxOnCheckChanged;
    }

    /// <summary>
    /// A press only ever checks the box, never unchecks it; the CheckChanged event then calls
    /// Select.
    /// </summary>
    protected void OnMouseDown(dfControl control, dfMouseEventArgs args)
    {
        checkbox.IsChecked = true;
    }

    private void CheckboxOnCheckChanged(dfControl control, bool value)
    {
        if (value)
        {
            Select();
        }
        else
        {
            Deselect();
        }
    }

    /// <summary>
    /// All three sprites become the pressed sprite, so the button looks pressed whether idle,
    /// hovered or focused.
    /// </summary>
    public void Select()
    {
        IsSelected = true;

        button.BackgroundSprite = button.PressedSprite;
        button.HoverSprite = button.PressedSprite;
        button.FocusSprite = button.PressedSprite;
    }

    /// <summary>
    /// Restores the sprite captured in Initialize to all three states.
    /// </summary>
    public void Deselect()
    {
        IsSelected = false;

        button.BackgroundSprite = defaultSprite;
        button.HoverSprite = defaultSprite;
        button.FocusSprite = defaultSprite;
    }

    public void ShowCircle()
    {
        circleSprite.Show();
    }

    public void HideCircle()
    {
        circleSprite.Hide();
    }

    /// <summary>
    /// Orders option buttons by the render order of their controls, lowest first.
    /// </summary>
    public int CompareTo(UIPlayMenuOptionButton other)
    {
        return Control.RenderOrder.CompareTo(other.Control.RenderOrder);
    }
}
