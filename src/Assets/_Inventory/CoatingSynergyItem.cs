/*
 * Inventory synergy item whose item type is always set to Item by both constructors.
 */
using System.Collections.Generic;
using Assets._Common;

namespace Assets._Inventory
{
	public class CoatingSynergyItem : SynergyItem
	{
		public CoatingSynergyItem() {
            ItemType = New.ItemType.Item;
        }

        public CoatingSynergyItem(Id id, int price, string name, string description, Statistics statistics, List<Id> passiveSkillsId)
            : base(id, price, name, description, statistics, passiveSkillsId) {
            ItemType = New.ItemType.Item;
        }
	}
}
