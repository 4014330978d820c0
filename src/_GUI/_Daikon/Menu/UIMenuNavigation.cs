/*
 * A back-navigation stack for one menu. Push is hooked to the menu's child changes and records the
 * menu being left, and GoBack pops the last one and brings it in. The back button, Escape and the
 * pad's BACK or B button all lead to GoBack, but several checks can stop it: item dragging, a
 * ranked room-lobby quit prompt, open dialogs, pad section focus, matchmaking mode and the friends
 * dialog.
 */
using System.Collections.Generic;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu.Play;
using _GUI._Daikon.Popup;
using Assets._Manager;
using QuickgameData;
using UnityEngine;

namespace _GUI._Daikon.Menu
{
    public class UIMenuNavigation : UIElement
    {
        public dfControl BackButton;
        public dfControl VerticalLine;
        public UIMenu Menu;

        /// <summary>
        /// The menu that GoBack last brought in. Push ignores a change to this menu, so a backward
        /// move does not add a new stack entry.
        /// </summary>
        protected UIMenu previousMenu;
        /// <summary>
        /// Cached result of the last UISectionNavigation lookup; GoBack and GoBackByKey both
        /// overwrite and read it.
        /// </summary>
        protected UISectionNavigation sectionNavigation;
        protected List<UIMenu> menuStack = new List<UIMenu>();

        public override void Initialize()
        {
            base.Initialize();
            Menu.onChildMenuChange += Push;

            Assets._Debug.DebugManager.Assert(BackButton != null);
            BackButton.Click += BackButtonOnClick;
        }

        private void OnDestroy()
        {
            if (Menu != null)
            {
                Menu.onChildMenuChange -= Push;
            }
            if (BackButton != null)
            {
                BackButton.Click -= BackButtonOnClick;
            }

        }

        /// <summary>
        /// Clicks do nothing while an equipment item is being dragged, or when the ranked-quit
        /// prompt has taken over.
        /// </summary>
        public void BackButtonOnClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (Assets._OutGame.EquipmentMenu.instance.IsDraggingItem)
                return;

            if (RoomLobbyQuitBlocker())
                return;

            UITutorialPopup.instance.HideOnBack();
            GoBack();
        }

        /// <summary>
        /// Returns true only in the room lobby of a multiplayer game in a RankedCoop or RankedPVP
        /// room. In that case it shows a yes/no prompt instead of leaving: yes calls GoBack and no
        /// does nothing.
        /// </summary>
        bool RoomLobbyQuitBlocker()
        {
            if (GameStateManager.Current.Type == GameStateType.RoomLobby)
            {
                if (NetworkManager.IsMultiplayer)
                {
                    if ((Singleton<NetworkManager>.instance.CurrentRoom.tag == RoomTag.RankedCoop)
                        || (Singleton<NetworkManager>.instance.CurrentRoom.tag == RoomTag.RankedPVP))
                    {
                        UIDialog.OnButtonClick[] onbutton = new UIDialog.OnButtonClick[]{   () => 
                                                                                            {
                                                                                                GoBack();
                                                                                            }, 
                                                                                            () => 
                                                                                            {
                                                                                                // No action
                                                                                            }};
                        UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.YOU_WILL_LOOSE_RANK_FOR_QUIT), UIDialog.DialogType.YES_NO, onbutton, true);
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual void GoBack()
        {
            if (Menu && Menu.CurrentChild)
            {
                sectionNavigation = Menu.CurrentChild.GetComponent<UISectionNavigation>();
            }

            if (sectionNavigation != null)
            {
                // Resets the child menu to its first section before leaving it.
                sectionNavigation.CurrentSection = 0;
            }
            // Pop yields null on an empty stack, in which case nothing is brought in.
            previousMenu = Pop();
            if (previousMenu != null)
            {
                previousMenu.BringIn();
            }
        }

        public virtual void GoBackByKey()
        {
            // Keyboard and pad back are ignored while the tutorial dialog, the shared dialog or
            // the mini friends menu is visible.
            if(UITutorialDialog.instance.IsVisible || UIDialog.instance.IsVisible || UIMiniFriendsMenu.instance.MiniFriendsMenuContainer.IsVisible)
                return;

            if (InputManager.InputType == InputType.Pad)
            {
                if (InputController.ControlFocusUsed)
                    return;
                if (Menu)
                {
                    if (Menu.CurrentChild)
                    {
                        sectionNavigation = Menu.CurrentChild.GetComponent<UISectionNavigation>();
                    }
                    // With a pad, back does nothing while the child menu or the menu itself is
                    // past its first section.
                    if (sectionNavigation != null && sectionNavigation.CurrentSection > 0)
                    {
                        return;
                    }

                    sectionNavigation = Menu.GetComponent<UISectionNavigation>();
                    if (sectionNavigation != null && sectionNavigation.CurrentSection > 0)
                    {
                        return;
                    }
                }
            }
            else
            {
                if(InputController.ControlFocusUsed)
                    return;
            }

            // Consumes the input: later calls return at the ControlFocusUsed checks above until
            // the flag is reset.
            InputController.ControlFocusUsed = true;

            // In matchmaking mode, back exits matchmaking instead of popping a menu.
            if(UIHeader.instance.CurrentType == UIHeaderType.Matchmaking)
            {
                UIPlayMenu.instance.ExitMatchmaking(true);
                return;
            }

            if(UIFriendsConnectingDialog.instance.IsVisible)
                return;

            GoBack();
        }

        public void Update()
        {
            if(!IsVisible)
                return;

            // A pad press and Escape in the same frame can both call GoBackByKey, but once the
            // first call sets ControlFocusUsed, the second returns early.
            if(InputManager.InputType == InputType.Pad)
            {
                if(InputManager.instance.padController.isPressed(PadController.ControllerButtons.BACK) ||
                    InputManager.instance.padController.isPressed(PadController.ControllerButtons.BUTB))
                {
                    GoBackByKey();
                }
            }
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                GoBackByKey();
            }
        }

        /// <summary>
        /// Going to the initial child empties the stack and hides the back controls. A change to
        /// previousMenu or to the current menu is ignored. If nextMenu is already stacked, it and
        /// every entry above it are dropped; otherwise the menu being left is pushed and the back
        /// controls are shown.
        /// </summary>
        public virtual void Push(UIMenu currentMenu, UIMenu nextMenu)
        {
            if( nextMenu == Menu.InitialChild )
            {
                menuStack.Clear();
                BackButton.Hide();
                VerticalLine.Hide();
                return;
            }
            if( nextMenu == previousMenu || nextMenu == currentMenu )
            {
                return;
            }

            if( menuStack.Contains( nextMenu ) )
            {
                for( int i = 0; i < menuStack.Count; i++ )
                {
                    if( menuStack[ i ] == nextMenu )
                    {
                        // Example: with stack [A, B, C], pushing to B removes range (1, 2) and
                        // leaves [A].
                        menuStack.RemoveRange( i, menuStack.Count - i );
                        break;
                    }
                }
            }
            else if( currentMenu != null )
            {
                menuStack.Add( currentMenu );
                BackButton.Show();
                VerticalLine.Show();
            }
        }

        /// <summary>
        /// Removes and returns the last stacked menu, or returns null when the stack is empty.
        /// </summary>
        public virtual UIMenu Pop()
        {
            if( menuStack.Count <= 0 )
            {
                return null;
            }

            UIMenu stackedMenu = menuStack[ menuStack.Count - 1 ];
            menuStack.RemoveAt( menuStack.Count - 1 );
            return stackedMenu;
        }

        /// <summary>
        /// Also forgets previousMenu, so a later Push to that menu is no longer ignored; the back
        /// button's visibility is left unchanged.
        /// </summary>
        public void Clear()
        {
            menuStack.Clear();
            previousMenu = null;
        }

        /// <summary>
        /// Peeks at the top of the stack without removing it; returns null when the stack is empty.
        /// </summary>
        public UIMenu LastPushed()
        {
            if( menuStack.Count > 0 )
            {
                return menuStack[ menuStack.Count - 1 ];
            }

            return null;
        }
    }
}
