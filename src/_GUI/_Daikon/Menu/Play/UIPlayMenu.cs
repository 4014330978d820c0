/*
 * Play menu that also runs the quick-game matchmaking session. EnterMatchmaking locks the buttons,
 * disables the sub-menus' play buttons, switches the header and subscribes to QuickGameClient,
 * NetworkManager and SessionHelper events. ExitMatchmaking undoes each of these; it is also
 * reached from OnDestroy, a joined room, errors and popup callbacks. The handlers ignore results
 * once the header has left matchmaking mode, show popups for queue, error and party failures, and
 * offer a COOP or solo fallback on a long wait. On a successful room they hand it to the lobby
 * logic and join it. Each Enter adds handlers again, so two Enters need two Exits to remove them
 * all.
 */
namespace _GUI._Daikon.Menu.Play
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Assets.maps;
    using Assets._Debug;
    using Assets._Manager;
    using Assets._Network;

    using _GUI._Daikon.Core;
    using _GUI._Daikon.Popup;

    using Galmetec.ServerEngine.Client.Communication;
    using Galmetec.ServerEngine.Client;
    using QuickgameData;
    using MatchmakingClient;

	public class UIPlayMenu : UIMenu
    {

        #region Fields

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened menu.
        /// </summary>
        public static UIPlayMenu instance = null;
	
	    public dfButton[] buttonsOnline;
		
		public UIMenu menuOffline;
		
        public dfSprite logoIcon;

        public Map selectedMap = null;

        public dfButton selectedMapButton;

        public List<GameObject> particles;

        /// <summary>
        /// Enabled by LockButtons in EnterMatchmaking and disabled by UnlockButtons on Start, on
        /// exit and in EnablePlayButtons.
        /// </summary>
        public dfPanel ButtonsLocker;
        public dfButton PlayButton;
		
		/// <summary>
		/// Remembered from the last EnterMatchmaking call. It decides which fallback the long-wait
		/// dialog offers, and whether the PVP development flag is used when joining.
		/// </summary>
		private MatchmakingMode currentMode = MatchmakingMode.PVP;

		/// <summary>
		/// Reset on every EnterMatchmaking, so the long-wait dialog appears at most once per
		/// search.
		/// </summary>
		bool extendWaitPopupDisplayed = false;

		public Action onMatchmakingEnter;
		public Action onMatchmakingExit;

        #endregion Fields

        #region MonoBehaviours

        protected override void Awake()
        {
            base.Awake();
            instance = this;
        }
		
		protected override void Start()
		{
			base.Start();
			Hide();
            DisableParticles();
            UnlockButtons();
            PersistentSingleton<XmppClient>.instance.ClearInvitedFriends();
        }
		private void OnDestroy()
        {
            instance = null;
            // Exiting here removes this menu's handlers from the static and singleton event
            // sources, so they stop holding a destroyed menu.
            ExitMatchmaking();
        }
		#endregion

		#region Public

		public override void Show()
        {
            base.Show();
            logoIcon.Show();

            if (UIMainMenu.instance == null || UIMainMenu.instance.Navigation == null)
            {
                Debug.LogError("NUll UIMainMenu.instance || UIMainMenu.instance.Navigation");
            }
            else
            {
                // The menu is popped from the main navigation only when it is the most recent
                // entry; otherwise the stack is left as it is.
                if (UIMainMenu.instance.Navigation.LastPushed() == this)
                {
                    UIMainMenu.instance.Navigation.Pop();
                }
            }

            Singleton<NetworkManager>.instance.IsSoloMode = false;

            if (NetworkManager.isOfflineMode)
            {
                DisableOnlineButtons();
            }

            EnableParticles();

            if (Control != null)
            {
                // Old and new sizes are both the GUI manager's fixed size, so the control lays out
                // for that size with no real change of resolution.
                Control.OnResolutionChanged(new Vector2(Control.GUIManager.FixedWidth, Control.GUIManager.FixedHeight), new Vector2(Control.GUIManager.FixedWidth, Control.GUIManager.FixedHeight));
            }
        }

        public override void Hide()
        {
            base.Hide();
            logoIcon.Hide();
            DisableParticles();
        }

        public void DisableOnlineButtons()
        {
            // In offline mode the offline sub-menu becomes the initial child, and every online
            // button is disabled.
            InitialChild = menuOffline;

            Debug.Log("Disable online buttons!");
 
            foreach (dfButton button in buttonsOnline)
            {
                button.Disable();
            }
        }

        public void EnablePlayButtons()
        {
			// Enabling also unlocks, but DisablePlayButtons does not lock; EnterMatchmaking locks
			// separately. Each sub-menu is null-checked because any of them may not exist.
			UnlockButtons();
            if (UIPVPMenu.instance != null && UIPVPMenu.instance.playGameButton != null)
            {
                UIPVPMenu.instance.playGameButton.Enable();
            }

            if (UICOOPMenu.instance != null && UICOOPMenu.instance.playGameButton != null)
            {
                UICOOPMenu.instance.playGameButton.Enable();
            }

            if (UIOfflinePlay.instance != null && UIOfflinePlay.instance.playGameButton != null)
            {
                UIOfflinePlay.instance.playGameButton.Enable();
            }
        }

        public void DisablePlayButtons()
        {
            if (UIPVPMenu.instance != null && UIPVPMenu.instance.playGameButton != null)
            {
                UIPVPMenu.instance.playGameButton.Disable();
            }

            if (UICOOPMenu.instance != null && UICOOPMenu.instance.playGameButton != null)
            {
                UICOOPMenu.instance.playGameButton.Disable();
            }

            if (UIOfflinePlay.instance != null && UIOfflinePlay.instance.playGameButton != null)
            {
                UIOfflinePlay.instance.playGameButton.Disable();
            }
        }

		public void EnterMatchmaking(MatchmakingMode mode, bool dev = false)
		{
			LockButtons();
            currentMode = mode;
			extendWaitPopupDisplayed = false;
			DisablePlayButtons();
		    // In dev mode the header is not switched. OnRequestReturn and OnStatusUpdate then act
		    // only if the header is already in matchmaking mode, while OnRoomFound has no such
		    // check.
		    if (!dev)
		    {
                UIHeader.instance.SwitchType(UIHeaderType.Matchmaking);
            }
			
			// Handlers are added only when the client or manager exists; ExitMatchmaking uses the
			// same checks when removing them.
			if (QuickGameClient.Instance != null)
			{
			    QuickGameClient.Instance.OnRequestReturn += OnRequestReturn;
			    QuickGameClient.Instance.OnStatusUpdate += OnStatusUpdate;
			    QuickGameClient.Instance.OnRoomFound += OnRoomFound;
			}
			
			if (Singleton<NetworkManager>.instance != null)
			{
                Singleton<NetworkManager>.instance.JoinRoomCallback += OnRoomConnected;
			}
		    SessionHelper.OnSessionErrorAction += OnSessionErrorCallback;

            if (onMatchmakingEnter != null)
            {
                onMatchmakingEnter();
            }
        }
		
		public void ExitMatchmaking()
		{
		    ExitMatchmaking(false);
		}

        /// <summary>
        /// Removing a delegate that was never added has no effect, so this can run without a
        /// matching Enter, as it does from OnDestroy.
        /// </summary>
        public void ExitMatchmaking(bool cancelSearching)
        {
			UnlockButtons();
		    if (UIHeader.instance != null)
		    {
		        UIHeader.instance.SwitchType(UIHeaderType.Player);
		    }
			
			if (QuickGameClient.Instance != null)
			{
                // Only a cancel clears the team flag, sends RequestCancel and hides the friends
                // dialog.
                if (cancelSearching)
			    {
                    Singleton<NetworkManager>.instance.LocalPlayer.IsTeam = false;
			        QuickGameClient.Instance.RequestCancel();
			        UIFriendsConnectingDialog.instance.Hide();
			    }
				
			    QuickGameClient.Instance.OnRequestReturn -= OnRequestReturn;
			    QuickGameClient.Instance.OnStatusUpdate -= OnStatusUpdate;
			    QuickGameClient.Instance.OnRoomFound -= OnRoomFound;
			}
			
			if (Singleton<NetworkManager>.instance != null)
			{
                Singleton<NetworkManager>.instance.JoinRoomCallback -= OnRoomConnected;
			}
		    SessionHelper.OnSessionErrorAction -= OnSessionErrorCallback;
			
			EnablePlayButtons();

		    if (onMatchmakingExit != null)
            {
                onMatchmakingExit();
            }
        }
		
		private void LockButtons()
		{
			ButtonsLocker.Enable();
		}
		
		private void UnlockButtons()
		{
			ButtonsLocker.Disable();
		}
	
		#endregion

		#region Private
		
	    private void OnSessionErrorCallback()
	    {
		    ExitMatchmaking(true);
	    }
		
        private void OnRequestReturn(QuickgameOperationCodes operation, QuickgameStatus code, string gameId, string serverAddress)
        {
            DebugManager.Log("[MM] RequestReturn: " + code, null, null, DebugManager.LogType.Log);
            // Results that arrive after the header has left matchmaking mode are dropped.
            if (UIHeader.instance.CurrentType != UIHeaderType.Matchmaking)
            {
                return;
            }
			
            // From a request return, AtQueue is reported as no available servers, with
            // ExitMatchmaking passed as the popup's callback.
            if (code == QuickgameStatus.AtQueue)
            {
                UIPopup.instance.Show(UIPopup.PopupType.NO_AVAILABLE_SERVERS, null, ExitMatchmaking);
            }

            if (code == QuickgameStatus.Error)
            {
                // When friends are in the party, matchmaking exits at once and the party is reset.
                // Otherwise the exit is left to the can't-connect popup's callback.
                Singleton<NetworkManager>.instance.LocalPlayer.IsTeam = false;
                if (MatchmakingWithFriends.Instance != null && MatchmakingWithFriends.Instance.HasFriendsInParty)
                {
                    ExitMatchmaking();
                    UIPopup.instance.Show(UIPopup.PopupType.PARTY_CANCELED);
                    MatchmakingWithFriends.Instance.ResetAll();
                }
                else
                {
                    UIPopup.instance.Show(UIPopup.PopupType.CANT_CONNECT, null, ExitMatchmaking);
                }
            }
		}
		
		/// <summary>
		/// waitTimeInSeconds changes meaning with the status. It is the queue place for AtQueue and
		/// a contact key for NotInParty. A negative value with ExtendWait triggers the fallback
		/// offer.
		/// </summary>
		private void OnStatusUpdate(QuickgameStatus code, int waitTimeInSeconds)
		{
            if (code == QuickgameStatus.AtQueue)
            {
                DebugManager.Log("[MM] Status Update: " + code + ", queue place: " + waitTimeInSeconds, null, null, DebugManager.LogType.Log);
            }
            else
            {
                DebugManager.Log("[MM] Status Update: " + code + ", waitTime: " + waitTimeInSeconds, null, null, DebugManager.LogType.Log);
            }
			
            if (UIHeader.instance.CurrentType != UIHeaderType.Matchmaking)
            {
                return;
            }
					
			if (code == QuickgameStatus.Error)
			{
				// Unlike a request-return error, this path exits with cancelSearching true, so
				// RequestCancel is sent.
				UIPopup.instance.Show(UIPopup.PopupType.DISCONNECTED, null, () => {
					ExitMatchmaking(true);
				});
			}

            if (code == QuickgameStatus.NotInParty &&
                MatchmakingWithFriends.Instance != null &&
                MatchmakingWithFriends.Instance.HasFriendsInParty)
            {
                Singleton<NetworkManager>.instance.LocalPlayer.IsTeam = false;
                ExitMatchmaking();
                XmppContact contact;
                // The int is used as the contacts dictionary key to name the member who left. An
                // unknown key falls back to the generic party-cancelled popup.
                if (PersistentSingleton<XmppClient>.instance.Contacts.TryGetValue(waitTimeInSeconds, out contact))
                {
                    UIPopup.instance.ShowCustom(UIDialog.DialogType.OK, null, UIFriendsConnectingDialog.GetCancelPartyLocalizedMsg(contact.Name));
                }
                else
                {
                    UIPopup.instance.Show(UIPopup.PopupType.PARTY_CANCELED);
                }
                MatchmakingWithFriends.Instance.ResetAll();
            }
			
			// Example: the first ExtendWait with -1 in PVP mode, when the cached room tag is
			// neither PVP nor Training, hides any popup and asks about COOP. A later ExtendWait
			// with -5 shows nothing, because the flag is already set. In COOP mode the solo offer
			// appears only when a party object exists without friends in it.
			if (code == QuickgameStatus.ExtendWait && waitTimeInSeconds < 0 && !extendWaitPopupDisplayed)
			{
				extendWaitPopupDisplayed = true;
				UIDialog.OnButtonClick[] callBackData;
				switch (currentMode)
				{
					case MatchmakingMode.PVP:
						if (PlayerManager.CachedRoomTag != RoomTag.PVP &&
						    PlayerManager.CachedRoomTag != RoomTag.Training)
						{
							UIPopup.instance.Hide();
							// The first callback is OnRunCOOP and the second is OnSearchMore.
							// OnSearchMore does nothing, so choosing it leaves the search running.
							callBackData = new UIDialog.OnButtonClick[2] { OnRunCOOP, OnSearchMore };
							UIPopup.instance.Show(UIPopup.PopupType.DO_YOU_WANT_TO_PLAY_COOP, callBackData, false, true);
						}
				
						break;
					case MatchmakingMode.COOP:
						if (MatchmakingWithFriends.Instance != null && !MatchmakingWithFriends.Instance.HasFriendsInParty)
						{
							UIPopup.instance.Hide();
							callBackData = new UIDialog.OnButtonClick[2] { OnRunSolo, OnSearchMore };
							UIPopup.instance.Show(UIPopup.PopupType.DO_YOU_WANT_TO_PLAY_SOLO, callBackData, false, true);
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Ends the current search first, then opens the COOP menu and simulates a click on its
		/// play button.
		/// </summary>
		private void OnRunCOOP()
		{
            ExitMatchmaking();
            UICOOPMenu menu = (UICOOPMenu)UIMenuManager.GoToMenu(UIMenuType.COOPMenu);
			menu.playGameButton.DoClick();
		}
		
        private void OnRunSolo()
        {
            ExitMatchmaking();
            UIOfflinePlay menu = (UIOfflinePlay)UIMenuManager.GoToMenu(UIMenuType.PracticeMenu);
			menu.playGameButton.DoClick();
		}
		
		private void OnSearchMore()
		{
		}
		
        private void OnRoomFound(QuickgameStatus code, RoomData room)
        {
            DebugManager.Log("[MM] RoomFound: " + code, null, null, DebugManager.LogType.Log);
            // Any status other than Successful is reported as no available servers.
            if (code != QuickgameStatus.Successful)
			{
				UIPopup.instance.Show(UIPopup.PopupType.NO_AVAILABLE_SERVERS, null, ExitMatchmaking);
				return;
			}

			// The user appearing more than once across both teams counts as a conflict.
			if (IsConflictID(room, ServiceManager.User.UserId))
			{
				UIPopup.instance.Show(UIPopup.PopupType.ID_CONFLICT, null, ExitMatchmaking);
				return;
			}
			
            DebugManager.Log("Joining " + currentMode + " match: " + room.Name + ", map:  " + room.Map, null, null, DebugManager.LogType.Log);
            // Matchmaking is not exited here. OnRoomConnected exits it when NetworkManager raises
            // JoinRoomCallback. The development flag is read from the PVP menu only in PVP mode.
            RoomLobbyLogic.RoomData = room;
            GameStateManager.GoToState(GameStateType.ConnectingRoom);
            bool isDev = false;
            if (currentMode == MatchmakingMode.PVP)
            {
                isDev = UIPVPMenu.instance.Development;
            }
            Singleton<NetworkManager>.instance.JoinHeadlessRoom(room, isDev);
		}
		
        /// <summary>
        /// Counts how often userDbid occurs in both teams. Example: FirstTeam {5, 7} and SecondTeam
        /// {5} with user 5 gives 2, so true. A single occurrence or none gives false.
        /// </summary>
        private bool IsConflictID(RoomData room, int userDbid)
        {
            int count = 0;
            for (int i = 0; i < room.FirstTeam.Length; ++i)
            {
                if (room.FirstTeam[i] == userDbid)
                {
                    ++count;
                }
            }
            for (int i = 0; i < room.SecondTeam.Length; ++i)
            {
                if (room.SecondTeam[i] == userDbid)
                {
                    ++count;
                }
            }

            if (count > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Public and shaped to fit JoinRoomCallback. Exiting unsubscribes every handler and
        /// re-enables the play buttons once the room is joined.
        /// </summary>
        public void OnRoomConnected( object oSender, EventArgs oEventArgs )
		{
			ExitMatchmaking();
		}

        /// <summary>
        /// Particle objects are active only while the menu is shown; Start and Hide deactivate
        /// them.
        /// </summary>
        private void EnableParticles()
        {
            foreach (var particle in particles)
            {
                particle.SetActive(true);
            }
        }

        private void DisableParticles()
        {
            foreach (var particle in particles)
            {
                particle.SetActive(false);
            }
        }	
	
		#endregion
    }
}
