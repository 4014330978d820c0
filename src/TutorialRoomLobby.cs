/*
 * Shows the lobby hero-selection hint 0.1 seconds after the room lobby control is first shown.
 * Init returns false when no lobby exists. The handler unsubscribes at once, so later shows are
 * ignored, and OnTutorialFinish unsubscribes in case it never fired.
 */
using UnityEngine;
using Assets.game;
using _GUI._Daikon.Popup;
using Assets._Manager;
using _GUI._Daikon.Menu.RoomLobby;
using _GUI._Daikon.Menu;
using Assets._Controllable.BasicEntity;

public class TutorialRoomLobby : Assets._Tutorial.SimpleTutorial
{
	public TutorialRoomLobby()
			: base()
	{

	}

	public override bool Init()
	{
		messageType = TutorialMessageType.PermHide;
		if (UIRoomLobby.instance != null)
		{
			UIRoomLobby.instance.Control.ControlShown += OnLobbyShow;
			return true;
		}
		else
		{
			return false;
		}
	}
	void ClearConnections()
	{
		if (UIRoomLobby.instance != null)
		{
			UIRoomLobby.instance.Control.ControlShown -= OnLobbyShow;
		}
	}

	void OnLobbyShow(dfControl control, bool value)
	{
		ClearConnections();
		GameManager.instance.StartFunctionAfterTime(ShowInfo, .1f);
	}

	void ShowInfo()
	{
		// Both branches use the same localization key, so pad and other input get identical text.
		if (InputManager.InputType != InputType.Pad)
		{
			this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_LOBBY_SELECT_HERO), DialogSize.Medium, 0f);
		}
		else
		{
			this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_LOBBY_SELECT_HERO), DialogSize.Medium, 0f);
		}
	}

	protected override void OnTutorialFinish()
	{
		base.OnTutorialFinish();
		ClearConnections();
	}
}
