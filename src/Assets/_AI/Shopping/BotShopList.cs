/*
 * Describes a bot's shop plan: a bot name, the shop-tree items it wants located by page, row and
 * tier, and per-page chances.
 */
using Assets._AI.Shopping;
using Assets._Common;
using UnityEngine;

[System.Serializable]
public class BotShopList
{
	public enum ShopPage
	{
		Damage,
		Defense,
		Magic
	}

	public string botName;

	public ItemInShoptree[] items;
	public ItemPageChances itemPageChances;
}

namespace Assets._AI.Shopping
{
	// Page: BotShopList.ShopPage.Defense, row: 0, tier: 1
	[System.Serializable]
	public struct ItemInShoptree
	{
		public int Row;
		public int Tier;
		public BotShopList.ShopPage Page;

		private Id _id;
		public Id GetId()
		{
			if (_id != null)
				return _id;

			// The Id is built once and cached; for example Defense, row 0, tier 1 gives
			// "DefenseItem0Tier1".
			return _id = new Id(Page + "Item" + Row + "Tier" + Tier);
		}
	}
}
