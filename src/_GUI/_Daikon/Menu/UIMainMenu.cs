/*
 * The main menu root, which sets the static instance and starts hidden. Each Show first sends the
 * game to the ConnectingDB state when there is neither a user nor an out-game profile. It then
 * resets the header to player mode and tries a network reconnect, and clears the navigation stack
 * unless the room lobby asked to return to the play menu.
 */
using _GUI._Daikon.Core;
using UnityEngine;

namespace _GUI._Daikon.Menu
{
	public class UIMainMenu : UIMenu {

        public static UIMainMenu instance;
	    public UIHeader Header;
	    public UIMenuNavigation Navigation;

        public bool RefreshItemsOnShow;

	    protected override void Awake()
	    {
	        base.Awake();
	        instance = this;
	    }

		protected override void Start ()
		{
		    base.Start();
		    Hide();
        }

	    private void OnDestroy()
	    {
	        instance = null;
	    }

        public override void Show()
        {
            base.Show();
            if(ServiceManager.User == null && ServiceManager.OutGameUserProfile == null)
            {
                GameStateManager.GoToState(GameStateType.ConnectingDB);
            }
            
            Header.Init();
            Header.SwitchType(UIHeaderType.Player);
            NetworkManager.instance.TryReconnect();
            if (!RoomLobby.UIRoomLobbyNavigation.BackToPlayMenu)
            {
                Navigation.Clear();
            }

            // The level-up social login popup appears only at account level 2, when not logged in
            // to social, when social use is off and when the level-up popup is enabled.
            if (ServiceManager.OutGameUserProfile != null && ServiceManager.OutGameUserProfile.AccountLevel == 2
                && !PersistentSingleton<SocialManager>.instance.IsLoggedIn && !PlayerAccount.UseSocial && PlayerAccount.ShowPopupLevelUp)
            {
                PersistentSingleton<SocialManager>.instance.ShowOnLevelUpLoginPopup();
            }
        }
    }
}
