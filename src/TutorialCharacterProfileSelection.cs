/*
 * Shows a character-selection hint at a fixed screen position, 750 by 25, the first time the
 * profile menu control raises ControlShown. Init fails without a profile menu. ClearOnProfileShown
 * is shared by the handler and by OnTutorialFinish, so the subscription is gone either way.
 */
using UnityEngine;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu.Profile;
using Assets._Manager;

public class TutorialCharacterProfileSelection : Assets._Tutorial.SimpleTutorial
{
	public TutorialCharacterProfileSelection()
			: base()
	{

	}

	public override bool Init()
	{
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.Control.ControlShown += OnProfileShown;
			return true;
		}
		else
		{
			return false;
		}

	}
	void ClearOnProfileShown()
	{
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.Control.ControlShown -= OnProfileShown;
		}
	}

	/// <summary>
	/// The visibility flag is ignored, so any ControlShown event triggers the hint, whatever its
	/// value.
	/// </summary>
	void OnProfileShown(dfControl control, bool value)
	{
		ClearOnProfileShown();
		if (InputManager.InputType != InputType.Pad)
		{
			this.ShowMessagePos(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_SELECT_CHARACTER), new Vector2(750f, 25f));
		}
		else
		{
			this.ShowMessagePos(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_SELECT_CHARACTER_PAD), new Vector2(750f, 25f));
		}
	}

	protected override void OnTutorialFinish()
	{
		base.OnTutorialFinish();
		ClearOnProfileShown();
	}
}
