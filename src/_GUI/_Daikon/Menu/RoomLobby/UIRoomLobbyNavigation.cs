/*
 * Controls backing out of the room lobby: going back with no previous lobby menu leaves the room
 * and returns to the main menu, recording that in the static BackToPlayMenu flag.
 */
using Assets;
using Assets._Debug;
using Assets.game;
using _GUI._Daikon.Core;
using System;

namespace _GUI._Daikon.Menu.RoomLobby
{
	public class UIRoomLobbyNavigation : UIMenuNavigation 
	{
        public static bool BackToPlayMenu;

	    #region Components

	    private UIRoomLobby roomLobby;

	    #endregion
		
		#region Mono

	    public override void Initialize()
	    {
	        base.Initialize();

			// Reset on each Initialize so that only a later exit from the lobby sets it.
			BackToPlayMenu = false;

			roomLobby = Menu.GetComponent<UIRoomLobby>();

	        DebugManager.Assert(roomLobby != null);
	    }


        public override void GoBack()
        {
            if (RoomLobbyLogic.instance.IsGameStarted) { return; }
            base.GoBack();

            if (previousMenu == null)
            {
                try
                {
                    // Returning here still runs the finally block, so a running multiplayer game
                    // skips only QuitRoom; a failure in QuitRoom is logged and the main menu is
                    // still entered.
                    if (NetworkManager.instance.isMultiplayer && NetworkManager.instance.CurrentRoom.IsGameRunning)
                        return;

                    GameManager.instance.QuitRoom();
                }
                catch (Exception e)
                {
                    DebugManager.LogError(e.Message);
                }
                finally
                {
                    BackToPlayMenu = true;
                    GameStateManager.GoToState(GameStateType.MainMenu, false);
                }
            }
        }

        public override void Push(UIMenu currentMenu, UIMenu nextMenu)
        {
            base.Push(currentMenu, nextMenu);

            //set visible only to first room lobby menu
            if (previousMenu == null)
            {
                BackButton.Show();
            }
        }

	    #endregion
	}
}
