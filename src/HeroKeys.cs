using Assets._Network.Codes;

/// <summary>
/// Keys of a hero's synced properties, as the hero's sender writes them with EntityProperty.
/// </summary>
public static class HeroKeys
{
    public const byte MANA = (byte)EntityProperty.ManaLost;
    public const byte SkillsLvl = (byte)EntityProperty.Skill;
    public const byte SkillsActivationTime = (byte)EntityProperty.SkillActivationTime;
    public const byte SkillInQueue = (byte)EntityProperty.SkillInQueue;
    public const byte ItemInQueue = (byte)EntityProperty.ItemInQueue;
    public const byte KillsInRow = (byte)EntityProperty.KillsInRow;
    public const byte SlashScreenCount = (byte)EntityProperty.SlashScreenCount;
}
