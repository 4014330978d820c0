/*
 * Adjusts pad navigation in the play menu. On a child menu change it swaps sections 2 and 3 for
 * PVP, offline or co-op mode; in offline mode the practice button becomes section 0's selection;
 * after a map refresh the controls of section 1 are linked into a wrapping vertical loop. Handlers
 * are hooked in Initialize and removed in Deinitialize.
 */
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu.Play;

public class UIPlayMenuSectionNavigation : UISectionNavigation
{
	public UISection pvpRankedSection;
	public UISection pvpPlayButtonSection;
	public UISection offlineDifficultySection;
	public UISection offlinePlayButtonSection;
	public UISection coopDifficultySection;
	public UISection coopPlayButtonSection;

	public UISectionControl practiceButton;

	protected override void Initialize()
	{
		base.Initialize();
		Menu.onChildMenuChange += OnPlayMenuModeChange;
		UIMapManager.onMapsRefreshed += OnMapsRefreshed;
	}

	protected override void Deinitialize()
	{
		base.Deinitialize();
		Menu.onChildMenuChange -= OnPlayMenuModeChange;
		UIMapManager.onMapsRefreshed -= OnMapsRefreshed;
	}

	private void OnPlayMenuModeChange(UIMenu currentMenu, UIMenu nextMenu)
	{
		// Needs at least four sections; PVP has no fourth, so slot 3 is cleared, and other menus
		// leave both slots unchanged.
		if (sections.Length < 4) return;
		if (nextMenu is UIPVPMenu)
        {
            sections[2] = pvpPlayButtonSection;
            sections[3] = null;
		}

		if (nextMenu is UIOfflinePlay)
		{
            sections[2] = offlineDifficultySection;
            sections[3] = offlinePlayButtonSection;
		}

		if (nextMenu is UICOOPMenu)
		{
            sections[2] = coopDifficultySection;
            sections[3] = coopPlayButtonSection;
		}
	}

	protected override void ShowSection()
	{
		base.ShowSection();
		if (NetworkManager.isOfflineMode)
		{
			practiceButton.SelectOnUp = null;
			practiceButton.SelectOnDown = null;
			sections[0].selectedChild = practiceButton;
		}
	}

	/// <summary>
	/// With controls A, B, C: B up goes to A and A down to B, and the wrap sets A up to C and C
	/// down to A; A becomes the selected child. An empty list is left as is.
	/// </summary>
	public void OnMapsRefreshed()
    {
        UISection maps = sections[1];
        maps.Initialize();
        if (maps.sectionControls.Length == 0) return;
        UISectionControl first = maps.sectionControls[0];
        UISectionControl last = maps.sectionControls[maps.sectionControls.Length - 1];
        for (int i = 0; i < maps.sectionControls.Length; i++)
        {
            UISectionControl control = maps.sectionControls[i];
            if (i > 0) control.SelectOnUp = maps.sectionControls[i - 1].Control;
            if (i < maps.sectionControls.Length - 1) control.SelectOnDown = maps.sectionControls[i + 1].Control;
        }
        first.SelectOnUp = last.Control;
        last.SelectOnDown = first.Control;
        maps.selectedChild = first;
	}
}
