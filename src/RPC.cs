using Assets._Network.Codes;

/// <summary>
/// Keys a hero's slave reads from the synced properties (EntityProperty) and from the actions
/// (ActionProperty) its master's sender writes.
/// </summary>
public static class RPC
{
    public const byte ReSpawnTime = (byte)EntityProperty.RespawnInterval;
    public const byte Score = (byte)EntityProperty.Score;
    public const byte Items = (byte)EntityProperty.Inventory;
    public const byte HealingPotion = (byte)EntityProperty.ConsumableInventory;
    public const byte Wallet = (byte)EntityProperty.Wallet;
    public const byte Stance = (byte)EntityProperty.Stance;
    public const byte Drop = (byte)EntityProperty.DropPickedUp;
    public const byte Position = (byte)ActionProperty.Position;
    public const byte RotationAngle = (byte)ActionProperty.Time;
    public const byte SelectedItemId = (byte)ActionProperty.ItemSlotId;
}
