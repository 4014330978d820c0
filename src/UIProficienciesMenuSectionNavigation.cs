/*
 * Pad navigation for the proficiencies menu, found lazily on the same object: showing the section
 * focuses the proficiency zipper container at end of frame if the menu is visible, and while it is
 * visible the pad X button resets the menu.
 */
using UnityEngine;
using System.Collections;
using _GUI._Daikon.Core;
using Assets._OutGame;

public class UIProficienciesMenuSectionNavigation : UISectionNavigation
{
	private ProficienciesMenu proficienciesMenu;

	public ProficienciesMenu ProficienciesMenu
	{
		get
		{
			if (proficienciesMenu == null)
			{
				proficienciesMenu = GetComponent<ProficienciesMenu>();
			}
			return proficienciesMenu;
		}
	}

	protected override void ShowSection()
	{
		base.ShowSection();
		StartCoroutine(SelectFirstProficiency());
	}

	private IEnumerator SelectFirstProficiency()
	{
		yield return new WaitForEndOfFrame();
		if (ProficienciesMenu.IsVisible)
		{
			dfGUIManager.SetFocus(ProficienciesMenu.proficiencyItem.zippersContainer);
		}
	}

	public override void Update()
	{
		if (!ProficienciesMenu.IsVisible) return;

		if (InputManager.InputType == InputType.Pad)
		{
			if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTX))
			{
				ProficienciesMenu.Reset();
			}
		}
	}
}
