using Assets._Inventory.New;

namespace Assets._Inventory
{
	/// <summary>
	/// The item a SynergyPattern's two items give together (its SynergyItemId).
	/// </summary>
	public class Synergy : BaseItem
	{
		public Synergy() {
			ItemType = New.ItemType.Synergy;
		}
	}
}
