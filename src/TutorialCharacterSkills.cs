/*
 * Shows a skills customization hint at screen position 100 by 500 the first time the character
 * menu's skills view opens, with pad-specific text. Init fails without a profile menu.
 */
using UnityEngine;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu.Profile;
using Assets._Manager;

public class TutorialCharacterSkills : Assets._Tutorial.SimpleTutorial
{
	public TutorialCharacterSkills()
			: base()
	{

	}

	public override bool Init()
	{
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.onCharacterClickMenu.onSkillsShow += OnSkillsShow;
			return true;
		}
		else
		{
			return false;
		}

	}

	/// <summary>
	/// Used both by the handler, so the hint fires once, and by OnTutorialFinish, for a view that
	/// never opened.
	/// </summary>
	void ClearConnections()
	{
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.onCharacterClickMenu.onSkillsShow -= OnSkillsShow;
		}
	}

	void OnSkillsShow()
	{
		ClearConnections();
		if (InputManager.InputType != InputType.Pad)
		{
			this.ShowMessagePos(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CUSTOMIZE_SKILLS), new Vector2(100f, 500f));
		}
		else
		{
			this.ShowMessagePos(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CUSTOMIZE_SKILLS_PAD), new Vector2(100f, 500f));
		}
	}

	protected override void OnTutorialFinish()
	{
		base.OnTutorialFinish();
		ClearConnections();
	}
}
