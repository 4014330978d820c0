/*
 * Byte codes for inventory properties: indexes 1 to 8 name array-valued entries, and 9 to 11 name
 * the fields of a single item.
 */
namespace Assets._Network.Codes {
	public class InventoryProperty {
		public const byte UsedItem = 0;

		// array
		public const byte Items = 1;
		public const byte WeaponSynergyItems = 2;
		public const byte GarmentSynergyItems = 3;
		public const byte TalismanSynergyItems = 4;
		public const byte CoatingWeaponSynergyItems = 5;
		public const byte CoatingGarmentSynergyItems = 6;
		public const byte CoatingTalismanSynergyItems = 7;
		public const byte Slots = 8;

		// item properties
		public const byte ItemId = 9;
		public const byte Count = 10;
		public const byte LastActivationTime = 11;
	}
}
