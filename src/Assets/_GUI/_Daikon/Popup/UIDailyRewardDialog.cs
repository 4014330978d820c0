/*
 * Shows the player's daily reward and lets them salvage it. When the service manager delivers a
 * user profile, the dialog waits three seconds and then displays the first inventory item with its
 * name, description, icon and tint. The salvage button works only for items that are neither armor
 * nor weapon. Until the player has chosen "don't show again", a click opens an explanation popup.
 * After that, a click sends a salvage request and closes the dialog. The server callback then adds
 * the returned reagents to the local profile and removes the item from it.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;
using Assets._Manager;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;
using UnityEngine;

#endregion

namespace Assets._GUI._Daikon.Popup
{
	public class UIDailyRewardDialog : UIElement
	{

		public dfLabel ItemNameLabel;
		public dfRichTextLabel ItemDescription;
		public dfTextureSprite ItemIcon;
		public dfControl XControl;

		/// <summary>
		/// Item chosen in Delay and read by both salvage handlers. It stays null until a profile
		/// with at least one item arrives.
		/// </summary>
		private Item item;

		protected override void Start()
		{
			base.Start();

			// Removed again in OnDestroy, so a destroyed dialog gets no more profile callbacks.
			PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve += OnUserProfileRecieve;
		}

		private void OnUserProfileRecieve(UserProfile obj)
		{
			StartCoroutine(Delay(obj));
		}

		private IEnumerator Delay(UserProfile obj)
		{
			yield return new WaitForSeconds(3f);

			// An empty inventory gives null here, so the dialog stays hidden.
			item = obj.Inventory.Items.FirstOrDefault();

			if (item != null)
			{
				DisplayDailyReward(item);
			}
		}

		public void OnSalvageButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{

			if (item != null)
			{
				// Armor and weapons fall through, so the click does nothing for them.
				if (item.ItemType != EquipmentItemType.Armor && item.ItemType != EquipmentItemType.Weapon)
				{

					// While this key is missing, a click only shows the popup and nothing is
					// salvaged. The popup's close handler only stores the preference.
					if (
						!Assets._Others.Tools.GalmetecPrefs.HasKey(PrefsKeys.ArmorSalvagePopup))
						UITutorialPopup.instance.ShowPopupProportional(
							LanguageManager.GetLocalizedString(LocalizationKey.POPUP_SALVAGE), DialogSize.Medium,
							OnCloseSalvagePopup, DialogType.OneOkButton);
					else
					{
						ServiceManager.instance.SalvageItem(OnSalvageItem, item.Id);
						Close();
					}
				}
			}


		}

		private void OnSalvageItem(object obj, AsyncTask task)
		{
			// A null result is logged and leaves the local inventory unchanged.
			if (obj == null)
			{
				Debug.LogError("Couldn't salvate item!");
				return;
			}

			if (item != null)
			{
				// The result is cast to a reagent list. The item is removed by Id from both the
				// overflow and the main list, so it disappears from whichever list held it.
				ServiceManager.OutGameUserProfile.SumReagents((List<Reagent>) obj);
				ServiceManager.OutGameUserProfile.Inventory.OverflowItems.RemoveAll(i => i.Id == item.Id);
				ServiceManager.OutGameUserProfile.Inventory.Items.RemoveAll(i => i.Id == item.Id);

				if (EquipmentMenu.instance != null)
				{
					EquipmentMenu.instance.OnItemsRefresh(ServiceManager.OutGameUserProfile.Inventory.Items, ServiceManager.OutGameUserProfile.Inventory.OverflowItems);
				}
			}
		}

		private void OnCloseSalvagePopup(bool dontshowagain)
		{
			if (dontshowagain)
			{
				Assets._Others.Tools.GalmetecPrefs.SetInt(PrefsKeys.ArmorSalvagePopup, 1, Assets._Others.Tools.ContainerType.Prefs);
				Assets._Others.Tools.GalmetecPrefs.Save();
			}
		}

		public void DisplayDailyReward(Item rewardItem)
		{
			ItemIcon.Texture = rewardItem.Texture;
			InventoryItemTooltip.SetItemName(rewardItem, ItemNameLabel);
			InventoryItemTooltip.SetItemDescription(rewardItem, ItemDescription);
			UIColors.instance.SetUpLabelGradient(rewardItem, ItemNameLabel);
			UIColors.instance.SetupIconTint(rewardItem, ItemIcon);
			Show();

			// The X hint is shown only for gamepad input.
			if (InputManager.InputType == InputType.Pad)
				XControl.Show();
			else
				XControl.Hide();
		}

		
		public void Close()
		{
			Hide();
		}

		public void OnDestroy()
		{
			// The singleton is checked before unsubscribing so that teardown does not dereference
			// null.
			if (PersistentSingleton<ServiceManager>.instance != null)
				PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve -= OnUserProfileRecieve;
		}
	}

}
