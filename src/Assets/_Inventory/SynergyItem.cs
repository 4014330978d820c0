using System.Collections.Generic;
using Assets._Common;
using Assets._Inventory.New;

namespace Assets._Inventory
{
	/// <summary>
	/// An item that, put beside the other item of a SynergyPattern, gives a Synergy.
	/// </summary>
	public class SynergyItem : BaseItem
	{
		[System.Obsolete("Use second constructor")]
		public SynergyItem() {
			ItemType = New.ItemType.SynergyItem;
		}

		public SynergyItem(Id id, int price, string name, string description, Statistics statistics, List<Id> passiveSkillsId)
			: base(id, name, description, false, statistics, passiveSkillsId) {
			Price = price;
			ItemType = New.ItemType.SynergyItem;
		}

		public int Price { get; set; }
	}
}
