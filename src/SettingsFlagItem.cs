using UnityEngine;
using Assets._Manager;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;

public class SettingsFlagItem : UIPanel
{
	public dfSprite selectRibbon;
	public dfSprite selectCircle;
	public dfSprite flag;
	
	[HideInInspector]
	public string language;
	
	private UISettingsMenu settingsMenu;

	public void Init(UISettingsMenu settingsMenu, string language)
	{
		this.settingsMenu = settingsMenu;

		// default deselected state
		selectCircle.Hide();
		selectRibbon.Hide();

		flag.SpriteName = "flag-" + language.ToLower();
		this.language = language;

		this.name = language;
	}
	
	public void Deselect()
	{
		selectCircle.Hide();
		selectRibbon.Hide();
	}
	
	/// <summary>
	/// Mouse down only shows the circle. The ribbon appears on release, after the flag has been
	/// selected.
	/// </summary>
	public void OnPressSelect()
	{
		selectCircle.Show();
	}

	public void Highlight()
	{
		if(InputManager.InputType != InputType.Pad ||
		// Because of events order, we must call the eventual highlight even when we should not show the icon
		(InputManager.InputType == InputType.Pad
				&& settingsMenu.SettingsSectionNavigation.selectedPanel == UISettingsMenuSectionNavigation.SelectedPanel.RIGHT	// highlight event occurs because of the mouse moving over the item
				&& settingsMenu.selectedFlagItem == this ))	// and the item is currently selected
		{
			selectRibbon.Show();
		}
                    
	}
	
	public void DeHighlight()
	{
		selectRibbon.Hide();
	}
	
	public void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent)
	{
		settingsMenu.SelectFlag(this);
		OnReleaseSelect();
	}
	
	private void OnReleaseSelect()
	{
		selectRibbon.Show();
	}
	
	public void OnMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OnPressSelect();
	}
	
	/// <summary>
	/// SelectFlag deselects every other flag before this one shows its ribbon and circle.
	/// </summary>
	public void Select()
	{
		settingsMenu.SelectFlag(this);
		
		selectRibbon.Show();
		selectCircle.Show();

		Highlight();
	}
}
