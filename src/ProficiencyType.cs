/// <summary>
/// Described ways of improving user's item.
/// </summary>
public enum ProficiencyType : byte
{
    /// <summary>
    /// Byte-backed; Skill is 0 and the default when unset.
    /// </summary>
    Skill,
    Item,
    Mutation
}
