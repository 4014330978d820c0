/*
 * Builds a tree of menus from the Unity transform hierarchy, where each menu tracks which child
 * menu is active. BringIn climbs through Parent so that each ancestor dismisses its previous
 * child, records this menu as current, selects its button and becomes visible, and then descends
 * into InitialChild. Initialize collects the buttons under each button container and wires focus
 * to the tooltip label. It also wires mouse-down or click to bring in the button's target menu.
 * Dismiss hides the active child branch before hiding the menu itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace _GUI._Daikon.Core
{
    public class UIMenu : UIPanel
    {
        public dfLabel Tooltip;
        public bool AutoShow;
        protected UIMenuButtonContainer[] MenuButtonContainers;
        public UIMenu InitialChild;
        public GameStateType GameStateType;
        protected GameState GameState;
        protected List<UIMenuButton> MenuButtons;

        /// <summary>
        /// Cached on the first successful read of Parent; while the immediate transform parent has
        /// no UIMenu it stays null and the lookup repeats on every read.
        /// </summary>
        private UIMenu parent;
        private UIMenu currentChild;
        public UIMenu CurrentChild
        {
            get
            {
                return currentChild;
            }
            // The event fires before assignment, so handlers still see the old child through
            // CurrentChild, and it fires even when the value is unchanged.
            set
            {
                if (onChildMenuChange != null)
                {
                    onChildMenuChange(currentChild, value);
                }
                currentChild = value;
            }
        }
        public UIMenu Parent
        {
            get
            {
                if (parent == null)
                {
                    parent = transform.parent.GetComponent<UIMenu>();
                }

                return parent;
            }
        }

        public static event Action<UIMenu> onMenuShow;

        /// <summary>
        /// Hard cast, so it throws InvalidCastException when this menu is not a T.
        /// </summary>
        public T As<T>() where T : UIMenu
        {
            return (T)this;
        }

        public delegate void OnChildMenuChange(UIMenu currentChild, UIMenu nextChild);

        public event OnChildMenuChange onChildMenuChange;

        /// <summary>
        /// Example: calling B.BringIn, where B sits under A and B.InitialChild is C, shows B as A's
        /// current child, then C.BringIn makes C B's current child.
        /// </summary>
        public virtual void BringIn()
        {
            BringInSelf();
            if (InitialChild != null)
            {
                InitialChild.BringIn();
            }
            else
            {
                // InitialChild is null here, so this clears the current child and raises
                // onChildMenuChange(old, null) without dismissing the old child.
                CurrentChild = InitialChild;
            }
        }

        public virtual void BringInSelf()
        {
            if (Parent != null)
            {
                // Skipping the dismissal when this menu is already current keeps it from hiding
                // itself.
                if (Parent.CurrentChild != this)
                {
                    Parent.DismissCurrentChild();
                }
                Parent.CurrentChild = this;
                Parent.SelectButtonForMenu(this);

                // The recursion keeps climbing until it reaches a visible ancestor or the root,
                // registering each level as its parent's current child.
                if (!Parent.IsVisible)
                {
                    Parent.BringInSelf();
                }
            }

            // This runs before Show so subclasses can prepare content before the menu becomes
            // visible and onMenuShow fires.
            BringInInitialization();
            Show();
        }

        protected virtual void BringInInitialization()
        {
        }

        public virtual void Dismiss()
        {
            // Recursive, so the deepest active menu hides first. currentChild is left set.
            DismissCurrentChild();
            Hide();
        }

        public virtual void DismissCurrentChild()
        {
            if (CurrentChild != null)
            {
                CurrentChild.Dismiss();
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // GameState keeps its previous value when no item exists for GameStateType.
            GameStateItem gameStateItem = PersistentSingleton<GameStates>.instance.GetGameStateItem(GameStateType);
            if (gameStateItem != null)
            {
                GameState = gameStateItem.State;
            }

            MenuButtonContainers = GetComponentsInChildren<UIMenuButtonContainer>();

            if (Tooltip == null)
            {
                Tooltip = FindControl("Tooltip") as dfLabel;
            }

            if (Tooltip != null)
            {
                // Cleared so no stale text shows until a button receives focus.
                Tooltip.Text = string.Empty;
            }

            //
            // Menu buttons setup.
            //
            if (MenuButtonContainers.Length > 0)
            {
                MenuButtons = new List<UIMenuButton>();

                for (uint menuButtonContainerIterator = 0; menuButtonContainerIterator < MenuButtonContainers.Length; menuButtonContainerIterator++)
                {
                    MenuButtons.AddRange(MenuButtonContainers[menuButtonContainerIterator].GetComponentsInChildren<UIMenuButton>().ToList());
                    // Relies on UIMenuButton being comparable; List.Sort throws
                    // InvalidOperationException otherwise.
                    MenuButtons.Sort();
                    int menuButtonsCount = MenuButtons.Count;

                    for (int menuButtonIterator = 0; menuButtonIterator < menuButtonsCount; menuButtonIterator++)
                    {
                        UIMenuButton menuButton = MenuButtons[menuButtonIterator];

                        menuButton.Initialize();

                        // menuButton is declared inside the loop body, so each handler captures
                        // its own button.
                        menuButton.Control.EnterFocus += delegate(dfControl sender, dfFocusEventArgs args)
                        {
                            if (Tooltip != null)
                            {
                                Tooltip.Text = menuButton.Tooltip;
                            }
                        };

                        // Selectable buttons react on mouse press, the others only on a full
                        // click.
                        if (menuButton.IsSelectable)
                        {
                            menuButton.Control.MouseDown += delegate(dfControl sender, dfMouseEventArgs args)
                            {
                                // An event already consumed by another handler is ignored, and Use
                                // at the end marks it consumed for later handlers.
                                if (args.Used)
                                {
                                    return;
                                }

                                // Pressing the button of the menu that is already current does
                                // nothing.
                                if (menuButton.Menu != null && CurrentChild != menuButton.Menu)
                                {
                                    menuButton.Menu.BringIn();
                                }

                                args.Use();
                            };
                        }
                        else
                        {
                            menuButton.Control.Click += delegate(dfControl sender, dfMouseEventArgs args)
                            {
                                if (args.Used)
                                {
                                    return;
                                }

                                if (menuButton.Menu != null && CurrentChild != menuButton.Menu)
                                {
                                    menuButton.Menu.BringIn();
                                }

                                args.Use();
                            };
                        }
                    }
                }
            }

            // This shows the menu without BringIn, so the parent does not record it as its current
            // child.
            if (AutoShow)
            {
                Show();
            }
        }

        public override void Show()
        {
            // Navigation handlers are re-initialized on each Show, before the panel becomes
            // visible.
            UISectionNavigation _uiSectionNavigation = GetComponent<UISectionNavigation>();
            if (_uiSectionNavigation != null)
            {
                _uiSectionNavigation.InitializeEventHandler();
            }

            base.Show();

            if (onMenuShow != null)
            {
                onMenuShow(this);
            }
        }

        /// <summary>
        /// For each container, every button is walked; buttons targeting menu are selected and all
        /// others deselected. The container's UISection selection is updated only when the matching
        /// button lies under that container.
        /// </summary>
        public UIMenuButton SelectButtonForMenu(UIMenu menu)
        {
            if (MenuButtons != null)
            {
                foreach (UIMenuButtonContainer menuButtonContainer in MenuButtonContainers)
                {
                    UISection _uiSectionContainer = menuButtonContainer.GetComponent<UISection>();

                    foreach (UIMenuButton menuButton in MenuButtons)
                    {
                        if (menuButton.Menu != null && menuButton.Menu.Equals(menu))
                        {
                            if (_uiSectionContainer && menuButton.transform.IsChildOf(menuButtonContainer.transform))
                            {
                                _uiSectionContainer.selectedChild = menuButton.GetComponent<UISectionControl>();
                            }
                            menuButton.Select();
                        }
                        else
                        {
                            menuButton.Deselect();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The search starts at t.parent, so a UIMenu on t itself is ignored; it returns the
        /// nearest ancestor menu or null at the root.
        /// </summary>
        public static UIMenu FindParentMenu(Transform t)
        {
            if (t == null || t.parent == null)
            {
                return null;
            }
            
            UIMenu menu = t.parent.GetComponent<UIMenu>();
            if (menu)
            {
                return menu;
            }
            
            return FindParentMenu(t.parent);
        }
    }
}
