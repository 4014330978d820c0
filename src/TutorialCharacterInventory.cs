/*
 * Shows the inventory hint popup the first time the character menu's equipment view opens, with
 * pad-specific text for pad input. Init needs UIProfileMenu to exist and returns false otherwise.
 * The handler unsubscribes before showing, so it fires once, and OnTutorialFinish removes it in
 * case it never fired.
 */
using UnityEngine;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu.Profile;
using Assets._Manager;

public class TutorialCharacterInventory : Assets._Tutorial.SimpleTutorial
{
	public TutorialCharacterInventory()
			: base()
	{

	}

	public override bool Init()
	{
		// PermHide is set before the menu check, so it applies even when Init returns false.
		messageType = TutorialMessageType.PermHide;
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.onCharacterClickMenu.onEquipmentShow += OnInventoryShow;
			return true;
		}
		else
		{
			return false;
		}

	}

	void OnInventoryShow()
	{
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.onCharacterClickMenu.onEquipmentShow -= OnInventoryShow;
		}
		if (InputManager.InputType != InputType.Pad)
		{
			this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_INVENTORY), DialogSize.Medium, 0f);
		}
		else
		{
			this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_INVENTORY_PAD), DialogSize.Medium, 0f);
		}
	}

	protected override void OnTutorialFinish()
	{
		base.OnTutorialFinish();
		if (UIProfileMenu.instance != null)
		{
			UIProfileMenu.instance.onCharacterClickMenu.onEquipmentShow -= OnInventoryShow;
		}
	}
}
