/*
 * Inspector data for one news entry: localization keys for its labels and link, a click action,
 * and shop character and skin names.
 */
using UnityEngine;

public class NewsPrefabSettings : MonoBehaviour
{
	public string TopLabelLocalizationKey;
	public string BottomLabelLocalizationKey;
	public string URLocalizationKey;
	public NewsAction clickAction;
	public string ShopCharacterName;
	public string ShopCharacterSkin;

	public enum NewsAction
	{
		LoadURL,
		LoadShopHero,
		LoadShopSkin,
		DoNothing,
		LoadShopWeapon,
		LoadShopInventory,
		LoadShopRedeem,
	}

}
