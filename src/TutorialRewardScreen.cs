/*
 * Shows a reward screen hint 0.1 seconds after UIRewardDialog raises its static onShow event,
 * unless this tutorial's type name is already in the TutorialDoneList player pref. Closing the
 * message finishes the tutorial. The handler, ShowInfo and OnTutorialFinish each remove the onShow
 * subscription.
 */
using UnityEngine;
using Assets.game;
using _GUI._Daikon.Popup;
using Assets._GUI._Daikon.Popup;
using Assets._Manager;
using _GUI._Daikon.Menu.RoomLobby;
using _GUI._Daikon.Menu;
using Assets._Controllable.BasicEntity;

public class TutorialRewardScreen : Assets._Tutorial.SimpleTutorial
{
	public TutorialRewardScreen()
			: base()
	{

	}

	public override bool Init()
	{
		messageType = TutorialMessageType.PermHide;
		// onShow is static, so Init needs no dialog instance and always succeeds.
		UIRewardDialog.onShow += OnShow;
		return true;
	}
	void ClearConnections()
	{
		UIRewardDialog.onShow -= OnShow;
	}
	void OnShow(UIRewardDialog dialog)
	{
		ClearConnections();
		GameManager.instance.StartFunctionAfterTime(ShowInfo, .1f);
	}

	protected override void OnTutMsgClose(bool dontShowAgain)
	{
		base.OnTutMsgClose(dontShowAgain);
		this.OnTutorialFinish();
	}

	void ShowInfo()
	{
		// Defaults to ";" when nothing is stored; the test is a plain substring match on the full
		// type name.
		string str = PlayerPrefs.GetString("TutorialDoneList", ";");
		if (!str.Contains(typeof(TutorialRewardScreen).ToString()))
		{
			this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_REWARD_SCREEN), DialogSize.Medium, 0f);
			ClearConnections();
		}
	}

	protected override void OnTutorialFinish()
	{
		base.OnTutorialFinish();
		ClearConnections();
	}
}
