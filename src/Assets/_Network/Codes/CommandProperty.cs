/*
 * Byte codes used as keys for command properties, grouped as entity and action properties, plus a
 * lookup that returns one fixed message whatever code it is given.
 */
namespace Assets._Network.Codes {
	class CommandProperty {
		// Entity properties
		public const byte ID = 0;
		public const byte Time = 1;
		public const byte Action = 2;
		public const byte Position = 3;
		public const byte TargetId = 4;

		// Action properties
		public const byte SkillId = 5;
		public const byte SkillSlot = 6;
		public const byte SkillType = 7;
		public const byte BeginPos = 8;
		public const byte EndPos = 9;
		public const byte Points = 10;
		public const byte TargetPosition = 11;

		public const byte TargetType = 12;
		public const byte ItemId = 13;
		public const byte ItemCategory = 14;
		public const byte SkillName = 15;

		public const byte VendorId = 16;

		public const byte ItemSlotId = 17;

		public const byte Direction = 18;
		public const byte IsUsed = 19;
		public const byte SecondItemId = 20;
		public const byte TargetAngle = 21;

		public const byte SlashScreenCount = 22;

		/// <summary>
		/// The argument is ignored, so every code, valid or not, yields the same string.
		/// </summary>
		public static string GetCommandName(byte b) {
			return "CommandPropery Not Exists - commented";
		}
	}
}
