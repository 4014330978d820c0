/*
 * Presents modal popups over the menu and game layouts through one child dialog. Awake registers
 * this object as the static instance and builds a table that maps each PopupType to a localization
 * key and a UIDialog button layout. Show looks up that pair, disables input on both layouts,
 * queues an optional hide callback and opens Dialog with HideDialogHandler as its close callback;
 * ShowCustom does the same with caller text and queues nothing. When the dialog closes,
 * HideDialogHandler hides the popup, re-enables layout input and drains the queued callbacks. Hide
 * closes everything from outside and can run one callback of its own.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using _GUI._Daikon.Core;
using Assets;
using Assets._Manager;
using Assets._Others.Tools;

namespace _GUI._Daikon.Popup
{
    public class UIPopup : UIElement
    {
        /// <summary>
        /// Every value needs an entry in CreatePopups. Show looks the value up in that table, and a
        /// missing key yields null from the Hashtable, so reading the tuple's Item1 would throw.
        /// </summary>
        public enum PopupType
        {
            RETRIEVING_DATA,
            OFFLINE_MODE,
            CONNECTING_DB,
            CONNECTING_ROOM,
            RECONNECTING_ROOM,
            CANT_CONNECT,
            LOGIN_ERROR,
            ROOM_FULL,
            ROOM_ALREADY_EXISTS,
            NO_AVAILABLE_SERVERS,
            DISCONNECTED,
            CRITICAL_SERVER_ERROR,
            CRITICAL_SERVER_ERROR_OFFLINE,
            RECONNECT_REQUEST,
            GAME_ENDED,
            PLAYER_NAME_EXISTS,
            UPDATE_FAILED,
            UPDATE_BY_3G,
            NOT_ENOUGH_DISK_SPACE,
            AWAY_FROM_DEVICE,
            CONNECTION_DISRUPTED,
            DO_YOU_WANT_TO_PLAY_COOP,
            INVALID_USERNAME,
            DO_YOU_WANT_TO_PLAY_SOLO,
            NEW_VERSION_AVAILABLE,
            DO_YOU_WANT_TO_QUIT,
            INCOMPATIBLE_DEVICE,
            QUALITY_CHANGE,
            GO_TO_WEBPAGE,
            CANT_CREATE_ACCOUNT,
            AUTH_CHECKING,
            AUTH_FAILED,
            AUTH_NOTAUTH,
            DO_YOU_WANT_TO_GO_TO_SHOP,
            NO_PREFS_FOR_ONLINE_PLAY,
            GAMECENTER_LOGIN_LEVELUP,
            CONNECTING_GAMECENTER,
            GAMECENTER_OVERRIDE,
            RETRIEVING_DATA_WITH_CANCEL,
            ID_CONFLICT,
            SESSION_EXPIRED,
            GAMESERVICES_LOGIN_LEVELUP,
            CONNECTING_GAMESERVICES,
            GAMESERVICES_OVERRIDE,
            DOWNLOAD_FAIL,
            GOOGLEPLAYSERV_LOGIN_FAILED,
            GOOGLEPLAYSERV_LOGIN_FAILED_TRY,
            ASSETS_REDOWNLOAD,
            LOADING,
            USERNAME_NULL_OR_EMPTY,
            USERNAME_TOO_LONG,
            USERNAME_TOO_SHORT,
            GAMECENTER_ACCOUNT_CONFLICT,
            GAMESERVICES_ACCOUNT_CONFLICT,
            PARTY_CANCELED,
            DO_YOU_WANT_TO_REMOVE_FRIEND,
            CANT_CHANGE_LANGUAGE_OFFLINE,
            INCOMPATIBLE_DEVICE_IOS
        }

        /// <summary>
        /// Type of the one-shot callback passed to Hide(OnPopupHideEvent).
        /// </summary>
        public delegate void OnPopupHideEvent();

        public static bool IsCurrentPopupBlocking = false;
        public static UIPopup instance;

        /// <summary>
        /// Child dialog that draws the text and buttons; Hide tolerates it being unassigned, but
        /// the Show methods call it directly.
        /// </summary>
        public UIDialog Dialog;

        /// <summary>
        /// Callback stored by the most recent Hide call and run at its end; Hide() stores null
        /// here.
        /// </summary>
        OnPopupHideEvent onPopupHideEvent;

        /// <summary>
        /// Not assigned in this class; Hide hides it only when it is set.
        /// </summary>
        private UIElement currentElement;
        /// <summary>
        /// Set only by the PopupType Show overloads; ShowCustom leaves it unchanged, so after a
        /// custom popup it still reports the previous type.
        /// </summary>
        private PopupType currentPopupType;
        /// <summary>
        /// Gains one entry, null included, for each PopupType Show call until the dialog closes. If
        /// several popups are shown before a close, that single close runs all of their handlers.
        /// </summary>
        private List<UIDialog.OnDialogHide> hideDialogHandlers = new List<UIDialog.OnDialogHide>();

        #region PopupList

        /// <summary>
        /// Keys are PopupType values and values are Tuple&lt;LocalizationKey,
        /// UIDialog.DialogType&gt;; the table is built once in Awake.
        /// </summary>
        private Hashtable popups;

        /// <summary>
        /// Builds the lookup used by Show. Hashtable.Add throws on a duplicate key, so each
        /// PopupType may appear only once. Several types share a message and differ only in layout:
        /// CRITICAL_SERVER_ERROR and CRITICAL_SERVER_ERROR_OFFLINE show the same text with RETRY
        /// and RETRY_OFFLINE, and INCOMPATIBLE_DEVICE_IOS reuses the INCOMPATIBLE_DEVICE text with
        /// the NONE layout.
        /// </summary>
        public Hashtable CreatePopups()
        {
            Hashtable pop = new Hashtable();
            //show message based on popup type
            pop.Add(PopupType.RETRIEVING_DATA, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_RETRIEVING_DATA, UIDialog.DialogType.LOADING));
            // CONNECTING_DB and CONNECTING_ROOM share one message and the LOADING layout, so the
            // two differ only in the value CurrentPopupType reports.
            pop.Add(PopupType.CONNECTING_DB, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CONNECTING, UIDialog.DialogType.LOADING));
            pop.Add(PopupType.CONNECTING_ROOM, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CONNECTING, UIDialog.DialogType.LOADING));
            pop.Add(PopupType.RECONNECTING_ROOM, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_RECONNECTING_ROOM, UIDialog.DialogType.LOADING));
            pop.Add(PopupType.OFFLINE_MODE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_OFFLINE_MODE, UIDialog.DialogType.OK));
            pop.Add(PopupType.CANT_CONNECT, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CANT_CONNECT, UIDialog.DialogType.OK));
            pop.Add(PopupType.LOGIN_ERROR, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_LOGIN_ERROR, UIDialog.DialogType.RETRY));
            pop.Add(PopupType.ROOM_FULL, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_ROOM_FULL, UIDialog.DialogType.OK));
            pop.Add(PopupType.ROOM_ALREADY_EXISTS, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_ROOM_ALREADY_EXISTS, UIDialog.DialogType.OK));
            pop.Add(PopupType.NO_AVAILABLE_SERVERS, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_NO_AVAILABLE_SERVERS, UIDialog.DialogType.OK));
            pop.Add(PopupType.DISCONNECTED, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_DISCONNECTED, UIDialog.DialogType.OK));
            pop.Add(PopupType.CRITICAL_SERVER_ERROR, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CRITICAL_SERVER_ERROR, UIDialog.DialogType.RETRY));
            pop.Add(PopupType.CRITICAL_SERVER_ERROR_OFFLINE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CRITICAL_SERVER_ERROR, UIDialog.DialogType.RETRY_OFFLINE));
            pop.Add(PopupType.RECONNECT_REQUEST, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_RECONNECT_REQUEST, UIDialog.DialogType.CANCEL_OK));
            pop.Add(PopupType.GAME_ENDED, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GAME_ENDED, UIDialog.DialogType.OK));
            pop.Add(PopupType.PLAYER_NAME_EXISTS, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_PLAYER_NAME_EXISTS, UIDialog.DialogType.OK));
            pop.Add(PopupType.UPDATE_FAILED, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_UPDATE_FAILED, UIDialog.DialogType.RETRY));
            pop.Add(PopupType.UPDATE_BY_3G, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_UPDATE_BY_3G, UIDialog.DialogType.OK));
            pop.Add(PopupType.NOT_ENOUGH_DISK_SPACE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_NOT_ENOUGH_DISK_SPACE, UIDialog.DialogType.OK));
			pop.Add(PopupType.AWAY_FROM_DEVICE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_AWAY_FROM_DEVICE, UIDialog.DialogType.OK));
			
            // CONNECTION_DISRUPTED uses the LOADING layout rather than one with buttons.
            pop.Add(PopupType.CONNECTION_DISRUPTED, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CONNECTION_DISRUPTED, UIDialog.DialogType.LOADING));
			pop.Add(PopupType.DO_YOU_WANT_TO_PLAY_COOP, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_DO_YOU_WANT_TO_PLAY_COOP, UIDialog.DialogType.CHANGE_MODE_OR_SEARCH));
			pop.Add(PopupType.DO_YOU_WANT_TO_PLAY_SOLO, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_DO_YOU_WANT_TO_PLAY_SOLO, UIDialog.DialogType.CHANGE_MODE_OR_SEARCH));
			
            pop.Add(PopupType.INVALID_USERNAME, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_INVALID_USERNAME, UIDialog.DialogType.OK));
			pop.Add(PopupType.NEW_VERSION_AVAILABLE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_NEW_VERSION_AVAILABLE, UIDialog.DialogType.OK));
			pop.Add(PopupType.DO_YOU_WANT_TO_QUIT, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_DO_YOU_WANT_TO_QUIT, UIDialog.DialogType.YES_NO));
			pop.Add(PopupType.INCOMPATIBLE_DEVICE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_INCOMPATIBLE_DEVICE, UIDialog.DialogType.OK));

            pop.Add(PopupType.QUALITY_CHANGE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_QUALITY_CHANGE, UIDialog.DialogType.OK));
            pop.Add(PopupType.GO_TO_WEBPAGE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GO_TO_WEBPAGE, UIDialog.DialogType.YES_NO));

            pop.Add(PopupType.CANT_CREATE_ACCOUNT, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CANT_CREATE_ACCOUNT, UIDialog.DialogType.OK));

            pop.Add(PopupType.AUTH_CHECKING, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_AUTH_CHECKING, UIDialog.DialogType.LOADING));
            pop.Add(PopupType.AUTH_FAILED, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_AUTH_FAILED, UIDialog.DialogType.CANCEL_RETRY));
            pop.Add(PopupType.AUTH_NOTAUTH, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_AUTH_NOTAUTH, UIDialog.DialogType.CANCEL_RETRY));

            //shop
            pop.Add(PopupType.DO_YOU_WANT_TO_GO_TO_SHOP, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GO_TO_SHOP, UIDialog.DialogType.OK_SHOP));

            pop.Add(PopupType.NO_PREFS_FOR_ONLINE_PLAY, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_NO_PREFS_IN_ONLINE_MODE, UIDialog.DialogType.NONE));


			pop.Add(PopupType.GAMECENTER_LOGIN_LEVELUP, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GAMECENTER_LOGIN_LEVELUP, UIDialog.DialogType.YES_NO));
			pop.Add(PopupType.CONNECTING_GAMECENTER, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CONNECTING_GAMECENTER, UIDialog.DialogType.LOADING));
			pop.Add(PopupType.GAMECENTER_OVERRIDE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GAMECENTER_OVERRIDE, UIDialog.DialogType.YES_NO));
			// Same text as RETRIEVING_DATA, but with the CANCEL_RETRY layout instead of LOADING.
			pop.Add(PopupType.RETRIEVING_DATA_WITH_CANCEL, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_RETRIEVING_DATA, UIDialog.DialogType.CANCEL_RETRY));

			pop.Add(PopupType.DOWNLOAD_FAIL, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_DOWNLOAD_FAIL, UIDialog.DialogType.RETRY));

            pop.Add(PopupType.GOOGLEPLAYSERV_LOGIN_FAILED, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.GOOGLEPLAYSERV_LOGIN_FAIL, UIDialog.DialogType.OK));
			pop.Add(PopupType.GOOGLEPLAYSERV_LOGIN_FAILED_TRY, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.GOOGLEPLAYSERV_LOGIN_FAIL_TRY, UIDialog.DialogType.OK));

            pop.Add(PopupType.ID_CONFLICT, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_ID_CONFLICT, UIDialog.DialogType.OK));

            pop.Add(PopupType.SESSION_EXPIRED, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_SESSION_EXPIRED, UIDialog.DialogType.RECONNECT));

            pop.Add(PopupType.GAMESERVICES_LOGIN_LEVELUP, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GAMESERVICES_LOGIN_LEVELUP, UIDialog.DialogType.YES_NO));
            pop.Add(PopupType.CONNECTING_GAMESERVICES, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CONNECTING_GAMESERVICES, UIDialog.DialogType.LOADING));
            pop.Add(PopupType.GAMESERVICES_OVERRIDE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GAMESERVICES_OVERRIDE, UIDialog.DialogType.YES_NO));
            pop.Add(PopupType.ASSETS_REDOWNLOAD, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_ASSETS_REDOWNLOAD, UIDialog.DialogType.YES_NO));
            pop.Add(PopupType.LOADING, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_LOADING, UIDialog.DialogType.LOADING));
            pop.Add(PopupType.USERNAME_NULL_OR_EMPTY, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_USERNAME_NULL_OR_EMPTY, UIDialog.DialogType.OK));
            pop.Add(PopupType.USERNAME_TOO_LONG, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_USERNAME_TOO_LONG, UIDialog.DialogType.OK));

            pop.Add(PopupType.USERNAME_TOO_SHORT, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_USERNAME_TOO_SHORT, UIDialog.DialogType.OK));
            pop.Add(PopupType.GAMECENTER_ACCOUNT_CONFLICT, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GAMECENTER_ACCOUNT_CONFLICT, UIDialog.DialogType.OK_RETRY));
            pop.Add(PopupType.GAMESERVICES_ACCOUNT_CONFLICT, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_GAMESERVICES_ACCOUNT_CONFLICT, UIDialog.DialogType.OK_RETRY));

            pop.Add(PopupType.PARTY_CANCELED, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.PARTY_CANCELED, UIDialog.DialogType.OK));
            pop.Add(PopupType.DO_YOU_WANT_TO_REMOVE_FRIEND, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_DO_YOU_WANT_TO_REMOVE_FRIEND, UIDialog.DialogType.YES_NO));
            pop.Add(PopupType.CANT_CHANGE_LANGUAGE_OFFLINE, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_CANT_CHANGE_LANGUAGE_OFFLINE, UIDialog.DialogType.OK));

            pop.Add(PopupType.INCOMPATIBLE_DEVICE_IOS, new Tuple<LocalizationKey, UIDialog.DialogType>(LocalizationKey.POPUP_INCOMPATIBLE_DEVICE, UIDialog.DialogType.NONE));
            

            return pop;
        }

        #endregion
		

        /// <summary>
        /// Last type passed to a PopupType Show overload; custom popups do not change it.
        /// </summary>
        public PopupType CurrentPopupType
        {
            get { return currentPopupType; }
        }

        protected override void Awake()
        {
            // Last popup to wake becomes the static instance; OnDestroy clears it, when it is this
            // one, so callers do not reach a destroyed object.
            instance = this;
         
            // Built here, before base.Awake and the first Hide, so the table exists by the time
            // any caller reaches Show.
            popups = CreatePopups();
            
            base.Awake();
            // Starts hidden by going through Hide(null), which also hides Dialog and re-enables
            // layout input.
            Hide();
        }

        void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }


        /// <summary>
        /// Plain popup: no button callbacks, no hide callback, no full-screen background, and
        /// notOverlap false.
        /// </summary>
        public void Show(PopupType popupType)
        {
            Show(popupType, null, null, false, false);
        }

        /// <summary>
        /// Same as the full overload with no hide callback; a null entry is still queued.
        /// </summary>
        public void Show(PopupType popupType, UIDialog.OnButtonClick[] buttonDelegates, bool showFullScreenBackground = false, bool notOverlap = false)
        {
            Show(popupType, buttonDelegates, null, showFullScreenBackground, notOverlap);
        }

        /// <summary>
        /// The popup frame is shown and layout input disabled before the dialog opens, and input
        /// stays disabled until HideSelf runs, either from the dialog closing or from a Hide call.
        /// Dialog always receives HideDialogHandler as its close callback, and the caller's handler
        /// waits in hideDialogHandlers to be run from there.
        /// </summary>
        public void Show(PopupType popupType, UIDialog.OnButtonClick[] buttonDelegates, UIDialog.OnDialogHide hideHandler, bool showFullScreenBackground = false, bool notOverlap = false)
        {
            base.Show();

			DisableLayoutsInput();

            currentPopupType = popupType;
            hideDialogHandlers.Add(hideHandler);

            // wyswietlenie popupa z odpowiednia wiadomoscia
            Tuple<LocalizationKey, UIDialog.DialogType> tuple = popups[popupType] as Tuple<LocalizationKey, UIDialog.DialogType>;
            // Example: LOGIN_ERROR resolves to POPUP_LOGIN_ERROR, localized through
            // LanguageManager and shown with the RETRY layout; buttonDelegates pass to the dialog
            // unchanged.
            Dialog.Show(LanguageManager.GetLocalizedString(tuple.Item1), tuple.Item2, buttonDelegates, HideDialogHandler, showFullScreenBackground, notOverlap);
        }

        /// <summary>
        /// Shows caller-supplied text with any layout. It queues no hide handler and leaves
        /// currentPopupType unchanged, but its close still drains handlers queued by earlier Show
        /// calls; notOverlap is always false here.
        /// </summary>
        public void ShowCustom(UIDialog.DialogType dialogType, UIDialog.OnButtonClick[] buttonDelegates, string msg, bool showFullScreenBackground = false)
        {
            base.Show();

			DisableLayoutsInput();

            Dialog.Show(msg, dialogType, buttonDelegates, HideDialogHandler, showFullScreenBackground, false);
        }

        /// <summary>
        /// Runs when the dialog closes; the list is copied and cleared before the calls so each
        /// handler runs once.
        /// </summary>
        private void HideDialogHandler()
        {
            // Iterating a copy lets a handler call Show again: the new handler goes into the
            // cleared list for the next close instead of changing the list during the loop, which
            // foreach would reject.
            List<UIDialog.OnDialogHide> handlers = new List<UIDialog.OnDialogHide>(hideDialogHandlers);
            hideDialogHandlers.Clear();

            // hide whole popup
            HideSelf();

            // HideSelf has already run by this point, so a handler that opens another popup leaves
            // that popup visible with input disabled; running the handlers first would let
            // HideSelf close it straight away.
            foreach (UIDialog.OnDialogHide hideHandler in handlers)
            {
                // Null entries come from Show calls made without a handler.
                if (hideHandler != null)
                {
                    hideHandler.Invoke();
                }
            }
        }

        public override void Hide()
        {
            Hide(null);
        }

        /// <summary>
        /// Hides the current element, the dialog and the popup frame, then runs hidePopupHandler if
        /// one is given. This method leaves hideDialogHandlers as it is.
        /// </summary>
        public void Hide(OnPopupHideEvent hidePopupHandler)
        {
            onPopupHideEvent = hidePopupHandler;

            if (currentElement != null)
            {
                currentElement.Hide();
            }

            // Unlike the Show methods, Hide tolerates an unassigned Dialog.
            if (Dialog != null)
            {
                Dialog.Hide();
            }

            HideSelf();

            if (onPopupHideEvent != null)
            {
                onPopupHideEvent();
            }
        }

        /// <summary>
        /// Hides only the popup frame and restores layout input, leaving Dialog and currentElement
        /// alone; HideDialogHandler calls it from the dialog's close callback.
        /// </summary>
        public void HideSelf()
        {
            base.Hide();
			
			EnableLayoutsInput();
        }
        
        /// <summary>
        /// The manager and each layout are null-checked separately, so this works when GUIManager
        /// is absent or only one of the menu and game layouts exists.
        /// </summary>
        private void EnableLayoutsInput()
        {
            if (PersistentSingleton<GUIManager>.instance != null)
            {
                if (PersistentSingleton<GUIManager>.instance.MenuLayout != null)
                {
                    PersistentSingleton<GUIManager>.instance.MenuLayout.EnableInput();
                }
                if (PersistentSingleton<GUIManager>.instance.GameLayout != null)
                {
                    PersistentSingleton<GUIManager>.instance.GameLayout.EnableInput();
                }
            }
        }
        
        /// <summary>
        /// Mirror of EnableLayoutsInput; every Show path calls it before the dialog appears.
        /// </summary>
        private void DisableLayoutsInput()
        {
            if (PersistentSingleton<GUIManager>.instance != null)
            {
                if (PersistentSingleton<GUIManager>.instance.MenuLayout != null)
                {
                    PersistentSingleton<GUIManager>.instance.MenuLayout.DisableInput();
                }
                if (PersistentSingleton<GUIManager>.instance.GameLayout != null)
                {
                    PersistentSingleton<GUIManager>.instance.GameLayout.DisableInput();
                }
            }
        }
		
    }
}
