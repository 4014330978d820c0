/*
 * Shows the leveling hint popup on the first character click in the profile menu, with
 * pad-specific text for pad input. Init fails without a profile menu. The handler removes itself
 * before showing, and finishing removes it in case no click happened.
 */
using UnityEngine;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu.Profile;
using Assets._Manager;

public class TutorialCharacterProfile : Assets._Tutorial.SimpleTutorial
{
	public TutorialCharacterProfile()
			: base()
	{

	}

	public override bool Init()
	{
		messageType = TutorialMessageType.PermHide;
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.onCharacterClick += OnProfileShow;
			return true;
		}
		else
		{
			return false;
		}

	}

	/// <summary>
	/// The clicked character menu argument is not used; any character click triggers the hint.
	/// </summary>
	void OnProfileShow(UICharacterMenu charMenu)
	{
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.onCharacterClick -= OnProfileShow;
		}
		if (InputManager.InputType != InputType.Pad)
		{
			this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_LEVELING), DialogSize.Medium, 0f);
		}
		else
		{
			this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_LEVELING_PAD), DialogSize.Medium, 0f);
		}
	}

	protected override void OnTutorialFinish()
	{
		base.OnTutorialFinish();
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.onCharacterClick -= OnProfileShow;
		}
	}
}
