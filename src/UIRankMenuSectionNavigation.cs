/*
 * Lets a game pad drive the rank menu. When the section shows, a coroutine waits for the end of
 * the frame and then focuses the pressed display-type tab. Each frame in pad mode, the shoulder
 * buttons and triggers click the previous, next, first and last arrows.
 */
using UnityEngine;
using System.Collections;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;

public class UIRankMenuSectionNavigation : UISectionNavigation
{
	private UIRankMenu rankMenu;

	public UIRankMenu RankMenu
	{
		get
		{
			if (rankMenu == null)
			{
				rankMenu = GetComponent<UIRankMenu>();
			}
			return rankMenu;
		}
	}
	
	protected override void ShowSection ()
	{
		base.ShowSection();
		StartCoroutine(SelectFirstRankTab());
	}


	IEnumerator SelectFirstRankTab()
	{
		yield return new WaitForEndOfFrame();

		if(RankMenu.IsVisible)
		{
			for(int i=0; i<RankMenu.RankDisplayTypePanel.Controls.Count; i++)
			{
				// Every control in the panel is cast to dfButton, so it must hold only buttons; if
				// several are pressed, each is focused in turn and the last keeps focus.
				if(((dfButton)RankMenu.RankDisplayTypePanel.Controls[i]).State == dfButton.ButtonState.Pressed)
				{
					RankMenu.RankDisplayTypePanel.Controls[i].Focus();
				}
			}
		}
	}

	public override void Update ()
	{
		base.Update ();

		if (InputManager.InputType == InputType.Pad)
			HandleButtons ();
	}

	private void HandleButtons()
	{
		// The else-if chain handles at most one button per frame, checked in the order LB, RB, LT,
		// RT; a click also needs some arrow shown and the target arrow visible and enabled.
		if (Singleton<InputManager>.instance.padController.isPressed (PadController.ControllerButtons.LB))
		{
			if (RankMenu.IsAnyArrowVisible() && RankMenu.Previous.IsVisible && RankMenu.Previous.IsEnabled)
				RankMenu.Previous.DoClick();
		}
		else if (Singleton<InputManager>.instance.padController.isPressed (PadController.ControllerButtons.RB))
		{
			if (RankMenu.IsAnyArrowVisible() && RankMenu.Next.IsVisible && RankMenu.Next.IsEnabled)
				RankMenu.Next.DoClick();
		}
		else if (Singleton<InputManager>.instance.padController.isPressed (PadController.ControllerButtons.LTRIGGER))
		{
			if (RankMenu.IsAnyArrowVisible() && RankMenu.First.IsVisible && RankMenu.First.IsEnabled)
				RankMenu.First.DoClick();
		}
		else if (Singleton<InputManager>.instance.padController.isPressed (PadController.ControllerButtons.RTRIGGER))
		{
			if (RankMenu.IsAnyArrowVisible() && RankMenu.Last.IsVisible && RankMenu.Last.IsEnabled)
				RankMenu.Last.DoClick();
		}
	}
}
