using System;
using System.Collections;
using System.Collections.Generic;
using Assets._GUI._Daikon.Menu.News;
using UnityEngine;

namespace Assets.DFGUI.Scripts.Controls.Galmetec
{
    [Serializable]
    [dfCategory("Basic Controls")]
    [dfHelp("http://www.daikonforge.com/docs/df-gui/classdf_scroll_panel.html")]
    [ExecuteInEditMode]
    [AddComponentMenu("Daikon Forge/User Interface/Containers/Roller Panel")]
    [dfTooltip("Implements auto scollable panel")]
    public class dfNewsMenuRoller : MonoBehaviour
    {
        #region Public fields

        /// <summary>
        /// Determines if the indexes in the scroll panel should be
        /// assigned in inverse order
        /// </summary>
        public bool InverseDirection = false;
        /// <summary>
        /// Scrollpanel for the content
        /// </summary>
        public dfScrollPanel ScrollPanel;
        /// <summary>
        /// Panel of buttons for the content
        /// </summary>
        public dfScrollPanel ButtonsScrollPanel;
        /// <summary>
        /// Panel of buttons with dots
        /// </summary>
        public dfScrollPanel DotButtonsScrollPanel;
        /// <summary>
        /// Visible sign the list goes left
        /// </summary>
        public dfSprite GoLeftSprite;
        /// <summary>
        /// Visible sign the list goes right
        /// </summary>
        public dfSprite GoRightSprite;
        /// <summary>
        /// The time between rolling items, if not changed manualy
        /// </summary>
        public float PanelSwitchTime = 2f;
        /// <summary>
        /// News tab prefab
        /// </summary>
        public NewsTab NewsPrefab;
        /// <summary>
        /// News button prefab
        /// </summary>
        public NewsButton NewsButtonPrefab;
        /// <summary>
        /// A button with dot
        /// </summary>
        public dfControl NewsDotButtonPrefab;

        #endregion

        #region Private fields

        /// <summary>
        /// The coroutine name for stop and start
        /// </summary>
        private static string RollItemsCoroutineName = "RollItems";
        /// <summary>
        /// A panel list without the parent panel
        /// </summary>
        public List<dfPanel> Panels { get; set; }
        /// <summary>
        /// A list of news buttons
        /// </summary>
        private List<dfButton> _newsButtons;
        /// <summary>
        /// A list of buttons with dot
        /// </summary>
        private List<dfButton> _dotButtons;
        /// <summary>
        /// An index for an active page
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// The loaded textures that will be unloaded when the GameObject is destroyed
        /// </summary>
        private List<Texture> loadedTextures;
        /// <summary>
        /// The loaded thumbnails that will be unloaded when the GameObject is destroyed
        /// </summary>
        private List<Texture> loadedThumbs;
        /// <summary>
        /// The urls of all news tabs
        /// </summary>
        private List<string> loadedURLs;
        /// <summary>
        /// Time passed since the last switch
        /// </summary>
        private float timer;
        #endregion

        /// <summary>
        /// do default setup, must run before Start
        /// </summary>
        public void Awake()
        {
            // Panels has to exist before Start, since SelectedIndex and OutOfIndex read its count.
            Panels = new List<dfPanel>();
        }
        /// <summary>
        /// run unity's start
        /// </summary>
        public void Start()
        {
            Initialize();
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // The component also runs in edit mode; returning here keeps prefab instances from
            // being added to the scene outside play mode.
            if (!Application.isPlaying)
            {
                return;
            }
            //Use the own scroll panel if the reference is empty
            if (ScrollPanel == null)
            {
                ScrollPanel = GetComponent<dfScrollPanel>();
            }
            // This runs before the lists below are gathered, so the instances it adds are already
            // among the children and buttons read next.
            CreateTestPrefabs();
            //Initialize lists
            _newsButtons = new List<dfButton>();
            //Add panels to a list
            foreach (Transform child in transform)
            {
                // Every direct child adds an entry, even one without a dfPanel, so the count
                // follows the child count.
                Panels.Add(child.GetComponent<dfPanel>());
            }
            //Use the own scroll panel if the reference is empty
            if (ScrollPanel == null)
            {
                ScrollPanel = GetComponent<dfScrollPanel>();
            }
            // Releasing the mouse over the content restarts the wait before the next automatic
            // switch.
            ScrollPanel.MouseUp += StartOnMouseUp;
            ScrollPanel.IsEnabledChanged += OnScrollPanelEnableChanged;
            ScrollPanel.ControlShown += OnScrollPanelShown;
            //Setup"Go left/right"
            ButtonsScrollPanel.ScrollPositionChanged += OnButtonsScrollPositionChanged;
            // Arrows are set once here, because no scroll event fires for the starting position.
            SetupButtonListIndicators(ButtonsScrollPanel, ButtonsScrollPanel.ScrollPosition);
            //Add buttons to a list and assign hover/exit methods
            _newsButtons = GetButtons(ButtonsScrollPanel);
            for (int i = 0; i < _newsButtons.Count; i++)
            {
                _newsButtons[i].Click += OnButtonClick;
                // Releasing the mouse on a thumbnail restarts the wait before the next automatic
                // switch.
                _newsButtons[i].MouseUp += OnMouseUpResetRoll;
                _newsButtons[i].LostFocus += OnButtonLostFocus;
                _newsButtons[i].MouseLeave += OnButtonMouseLeave;
            }
            _dotButtons = GetButtons(DotButtonsScrollPanel);
            for (int i = 0; i < _dotButtons.Count; i++)
            {
                // Dot buttons get no click handler; they only keep their highlight.
                _dotButtons[i].LostFocus += OnButtonLostFocus;
                _dotButtons[i].MouseLeave += OnButtonMouseLeave;
            }
            CenterDotButtons();
            //Let's start from the first panel
            MoveToIndex(SelectedIndex);
        }
        /// <summary>
        /// Centers the dot buttons.
        /// </summary>
        private void CenterDotButtons()
        {
            float height = 0;
            for (int i = 0; i < DotButtonsScrollPanel.Controls.Count; i++)
            {
                height += DotButtonsScrollPanel.Controls[i].Width;
            }
            // One gap of left plus right FlowPadding between neighbours. For example, 3 dots 20
            // wide with padding 2 and 2 give 60 + 2 * 4 = 68.
            height += (DotButtonsScrollPanel.Controls.Count - 1) * (DotButtonsScrollPanel.FlowPadding.right + DotButtonsScrollPanel.FlowPadding.left);
            DotButtonsScrollPanel.Width = height;
        }
        /// <summary>
        /// Gets buttons from scroll panel
        /// </summary>
        /// <param name="control"></param>
        /// <returns>List of buttons</returns>
        private List<dfButton> GetButtons(dfControl control)
        {
            var buttons = new List<dfButton>();
            for (int i = 0; i < control.Controls.Count; i++)
            {
                if (control.Controls[i] is dfButton)
                {
                    // Only direct children that are dfButton are taken, in Controls order. That
                    // order must match the order of the panels.
                    buttons.Add((dfButton)control.Controls[i]);
                }
            }
            return buttons;
        }
        private void CreateTestPrefabs()
        {
            loadedTextures = new List<Texture>
            {
                (Resources.Load("Textures/forumCommercial", typeof(Texture2D)) as Texture2D),
                (Resources.Load("Textures/newsArena", typeof(Texture2D)) as Texture2D),
                (Resources.Load("Textures/newsMonsters", typeof(Texture2D)) as Texture2D),
            };
            loadedThumbs = new List<Texture>
            {
                (Resources.Load("Textures/forumCommercialThumb", typeof(Texture2D)) as Texture2D),
                (Resources.Load("Textures/newsArenaThumb", typeof(Texture2D)) as Texture2D),
                (Resources.Load("Textures/newsMonstersThumb", typeof(Texture2D)) as Texture2D),
            };
            loadedURLs = new List<string>
            {
                "http://forums.studio.example/forums/120/",
                "http://boardgame.example/adventuregame/",
                "https://comics.example/browse/brand/390/",
            };
            for (int i = 0; i < 3; i++)
            {
                DotButtonsScrollPanel.AddPrefab(NewsDotButtonPrefab.gameObject);
                var panel = ButtonsScrollPanel.AddPrefab(NewsButtonPrefab.gameObject);
                NewsButton newsButton = panel.GetComponent<NewsButton>();
                newsButton.Setup(loadedThumbs[i], string.Empty);
                panel = ScrollPanel.AddPrefab(NewsPrefab.gameObject);
                NewsTab newsTab = panel.GetComponent<NewsTab>();
                newsTab.Setup(loadedTextures[i], string.Empty, string.Empty, loadedURLs[i]);
            }
        }
        private void OnDestroy()
        {
            if (loadedTextures != null)
            {
                foreach (var tex in loadedTextures)
                {
                    Resources.UnloadAsset(tex);
                }
                // Setting the list to null makes a repeated call skip the unloading.
                loadedTextures = null;
            }
            if (loadedThumbs != null)
            {
                foreach (var tex in loadedThumbs)
                {
                    Resources.UnloadAsset(tex);
                }
                loadedThumbs = null;
            }
            Resources.UnloadUnusedAssets();
        }
        /// <summary>
        /// Reset roller on mouse up 
        /// </summary>
        /// <param name="control"></param>
        /// <param name="mouseevent"></param>
        private void OnMouseUpResetRoll(dfControl control, dfMouseEventArgs mouseevent)
        {
            ResetRollItems();
        }
        /// <summary>
        /// Changes the indicators "go left/go right"
        /// </summary>
        /// <param name="control"></param>
        /// <param name="value"></param>
        private void OnButtonsScrollPositionChanged(dfControl control, Vector2 value)
        {
            SetupButtonListIndicators(control as dfScrollPanel, value);
        }
        private void OnScrollPanelShown(dfControl control, bool value)
        {
            if (value)
            {
                // The highlight is applied again from the content panel's own index when it is
                // shown.
                SelectButton(ScrollPanel.SelectedIndex, _newsButtons);
                SelectButton(ScrollPanel.SelectedIndex, _dotButtons);
            }
        }
        /// <summary>
        /// Setups the button list pushing signs.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="value">The value.</param>
        private void SetupButtonListIndicators(dfScrollPanel control, Vector2 value)
        {
            GoLeftSprite.IsVisible = value.x > 0;
            if (control != null)
            {
                // With no control the right arrow keeps whatever visibility it had.
                GoRightSprite.IsVisible = control.MaxXScrollPosition() > value.x;
            }
        }
        /// <summary>
        /// Setup the buttons to back.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private void OnScrollPanelEnableChanged(dfControl control, bool value)
        {
            if (value)
            {
                // The highlight is applied again from the content panel's own index when it
                // becomes enabled.
                SelectButton(ScrollPanel.SelectedIndex, _newsButtons);
                SelectButton(ScrollPanel.SelectedIndex, _dotButtons);
            }
        }

        #region Rolling methods

        /// <summary>
        /// Run RollItems method on enable
        /// </summary>
        public void OnEnable()
        {
            // StartCoroutine by name can only be stopped by name. Stopping first keeps a second
            // enable from running two rollers at once. RollItemsCoroutineName must match the
            // method name.
            StopCoroutine(RollItemsCoroutineName);
            StartCoroutine(RollItemsCoroutineName);
        }
        public void OnDisable()
        {
            StopCoroutine(RollItemsCoroutineName);
        }
        /// <summary>
        /// Rolls items by autoroll;
        /// Stop doing on interactions 
        /// </summary>
        public IEnumerator RollItems()
        {
            // The wait is a hundredth of PanelSwitchTime, so a switch takes about 100 ticks. With
            // the default 2 seconds each tick is 0.02 s. Clearing timer anywhere restarts the full
            // period.
            var time = PanelSwitchTime / 100;
            while (true)
            {
                yield return new WaitForSeconds(time);
                timer += time;
                if (timer >= PanelSwitchTime)
                {
                    // The timer is cleared even when the switch is skipped below, so a held mouse
                    // button delays the next switch by a whole PanelSwitchTime.
                    timer = 0;//Reset timer
                    //Pause tweaning on mouse events
                    if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
                    {
                        continue;
                    }
                    MoveToNextControll(InverseDirection);
                }

            }
        }
        private void MoveToNextControll(bool inverseDirection)
        {
            //Move to the next panel
            SelectedIndex += inverseDirection ? -1 : 1;
            MoveToIndex(SelectedIndex);
        }
        /// <summary>
        /// Moves to index and selects the related buttons
        /// </summary>
        /// <param name="selectedIndex">Index of the selected.</param>
        private void MoveToIndex(int selectedIndex)
        {
            SelectButton(selectedIndex, _newsButtons);
            SelectButton(selectedIndex, _dotButtons);
            // All three panels move to the same index so content, thumbnails and dots stay in
            // step.
            ScrollPanel.MoveToIndex(selectedIndex);
            ButtonsScrollPanel.MoveToIndex(selectedIndex);
            DotButtonsScrollPanel.MoveToIndex(selectedIndex);
        }
        /// <summary>
        /// Sets focus to the button with selected on index
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="_buttons"></param>
        private void SelectButton(int index, List<dfButton> _buttons)
        {
            // When Panels is empty the setter leaves the index at -1 or 0, and this check skips
            // selection in both cases.
            if (OutOfIndex(index))
            {
                return;
            }
            for (int i = 0; i < _buttons.Count; i++)
            {
                // Every other button is set back to Normal, so at most one button in the list is
                // in Focus state.
                _buttons[i].State = i == index ? dfButton.ButtonState.Focus : dfButton.ButtonState.Normal;
                if (_buttons[i].State == dfButton.ButtonState.Focus)
                {
                    _buttons[i].Focus();
                }
            }
        }
        /// <summary>
        /// Checks the selectedIndex is out of dfScrollPanel indexes
        /// </summary>
        /// <param name="selectedIndex">Index of the selected.</param>
        /// <returns></returns>
        private bool OutOfIndex(int selectedIndex)
        {
            // The bound is the panel count, not the button count. A button list must hold as many
            // entries as Panels, in the same order, for an index to mean the same item in both.
            return selectedIndex < 0 || selectedIndex >= Panels.Count;
        }
        /// <summary>
        /// The index of the active page.
        /// </summary>
        /// <remarks>Use it instead the simple field</remarks>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Indices wrap both ways. With 3 panels, stepping back from 0 gives 2 and stepping
                // on from 2 gives 0. Panels must be created first, as the count is read here.
                if (value < 0)
                {
                    _selectedIndex = Panels.Count - 1;
                }
                else if (value >= Panels.Count)
                {
                    _selectedIndex = 0;
                }
                else
                {
                    _selectedIndex = value;
                }
            }
        }
        /// <summary>
        /// Moves to the panel with the button clicked
        /// </summary>
        /// <param name="control"></param>
        /// <param name="mouseevent"></param>
        private void OnButtonClick(dfControl control, dfMouseEventArgs mouseevent)
        {
            // IndexOf gives -1 for a control outside _newsButtons, and the bounds check turns that
            // into no action.
            var index = _newsButtons.IndexOf(control as dfButton);
            if (OutOfIndex(index))
            {
                return;
            }
            // The property is set before moving, so the automatic roll continues from the clicked
            // panel.
            SelectedIndex = index;
            MoveToIndex(index);
            ResetRollItems();
        }

        /// <summary>
        /// Sets timer to 0
        /// </summary>
        private void ResetRollItems()
        {
            timer = 0;//Stop autoscroll on user interactions;
        }

        #endregion
        /// <summary>
        /// Called on scoll panel changes its index
        /// </summary>
        /// <param name="coverflow">The coverflow.</param>
        /// <param name="value">The value.</param>
        public void OnSelectedIndexChanged(dfScrollPanel coverflow, int value)
        {
            // ScrollPanel is not moved here. Only the two button strips and their highlight follow
            // the new value.
            SelectedIndex = value;
            ButtonsScrollPanel.MoveToIndex(value);
            DotButtonsScrollPanel.MoveToIndex(value);
            SelectButton(value, _newsButtons);
            SelectButton(value, _dotButtons);
        }
        /// <summary>
        /// Pauses the autoscroll.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="mouseevent">The mouse event.</param>
        private void StartOnMouseUp(dfControl control, dfMouseEventArgs mouseevent)
        {
            ResetRollItems();
        }
        #region Focus methods
        /// <summary>
        /// Called on mouse leave. Sets focus to the button
        /// </summary>
        /// <param name="control"></param>
        /// <param name="mouseevent"></param>
        private void OnButtonMouseLeave(dfControl control, dfMouseEventArgs mouseevent)
        {
            RetainFocus(control);
        }
        /// <summary>
        /// On losing focus button sets focus to thebutton agane
        /// </summary>
        /// <param name="control"></param>
        /// <param name="args"></param>
        private void OnButtonLostFocus(dfControl control, dfFocusEventArgs args)
        {
            RetainFocus(control);
        }
        /// <summary>
        /// Keeps focus to the button
        /// </summary>
        /// <param name="control"></param>
        private void RetainFocus(dfControl control)
        {
            dfButton button = control as dfButton;
            dfScrollPanel parent = control.Parent as dfScrollPanel;
            List<dfButton> buttons;
            // Buttons are told apart by the strip that holds them, because the same handlers serve
            // both lists.
            if (parent == ButtonsScrollPanel)
            {
                buttons = _newsButtons;
            }
            else if (parent == DotButtonsScrollPanel)
            {
                buttons = _dotButtons;
            }
            else
            {
                buttons = new List<dfButton>();
            }

            // Only the button matching the content panel's own index gets its focus back. A button
            // from any other parent searches an empty list and gets -1.
            if (button != null && ScrollPanel.SelectedIndex == buttons.IndexOf(button))
            {
                button.State = dfButton.ButtonState.Focus;
                // The thumbnail and the dot of a tab would take the focus back from each other
                // without end, so the one that lost it to the other keeps only its highlight.
                dfControl focused = dfGUIManager.GetFocusedControl();
                if (focused == null || focused.Parent != ButtonsScrollPanel && focused.Parent != DotButtonsScrollPanel)
                {
                    button.Focus();
                }
            }
        }
        #endregion
        /// <summary>
        /// Updates the selected buttons.
        /// </summary>
        public void UpdateSelectedButtons()
        {
            SelectButton(SelectedIndex, _newsButtons);
            SelectButton(SelectedIndex, _dotButtons);
        }
    }
}
