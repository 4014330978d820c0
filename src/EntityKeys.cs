using Assets._Network.Codes;

/// <summary>
/// Keys of an entity's action messages, as the entity's sender writes them with ActionProperty.
/// </summary>
public static class EntityKeys
{
    public const byte Action = (byte)ActionProperty.ActionType;
    public const byte SkillSlotName = (byte)ActionProperty.SkillName;
}
