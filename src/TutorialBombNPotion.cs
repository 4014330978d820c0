/*
 * Shows a small hint about consumables the first time the local hero dies, provided its first two
 * consumable slots both hold an item. Pad input gets its own text. Init hooks the hero's onDeath
 * and fails when there is no local hero yet. Play unhooks itself, so it fires once.
 */
using UnityEngine;
using _GUI._Daikon.Popup;
using Assets._Manager;
using Assets._Controllable.BasicEntity;
using Assets._Inventory;

public class TutorialBombNPotion : Tutorial
{
	public TutorialBombNPotion()
			: base()
	{

	}

	public override bool Init()
	{
		if (PlayerManager.instance.LocalHero != null)
		{
			// Removing before adding keeps repeated Init calls from stacking handlers.
			PlayerManager.instance.LocalHero.onDeath -= Play;
			PlayerManager.instance.LocalHero.onDeath += Play;
			return true;
		}
		else
		{
			return false;
		}

	}

	void Play(IEntityControllable entity)
	{
		try
		{
			if(PlayerManager.instance != null && PlayerManager.instance.LocalHero != null)
			{
				PlayerManager.instance.LocalHero.onDeath -= Play;
			}
			// Slots 0 and 1 both need an item id; an exception here, for example with fewer than
			// two slots, is logged instead of thrown.
			if (PlayerManager.instance.LocalHero.ConsumableInventory.Slots[0].ItemId != null && PlayerManager.instance.LocalHero.ConsumableInventory.Slots[1].ItemId != null)
			{
				if (InputManager.InputType != InputType.Pad)
				{
					this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_POTINS), DialogSize.Small, 0f);
				}
				else
				{
					this.ShowMessageProportional(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_POTINS_PAD), DialogSize.Small, 0f);
				}
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError("Propably no items but heres log:\n" + e);
		}
	}

	protected override void OnTutorialFinish()
	{
		base.OnTutorialFinish();
		// Unhooking here covers a tutorial that ends before the hero ever died.
		if (PlayerManager.instance != null && PlayerManager.instance.LocalHero != null)
		{
			PlayerManager.instance.LocalHero.onDeath -= Play;
		}
	}
}
