/// <summary>
/// Hero style type. Describes how the hero will be played
/// </summary>
public enum HeroStyle : byte
{
    /// <summary>
    /// Warrior type
    /// </summary>
    Warrior,
    /// <summary>
    /// Caster type
    /// </summary>
    Caster,
    /// <summary>
    /// Ranger type
    /// </summary>
    Ranger,
    /// <summary>
    /// Hybrid warrior/ranger type
    /// </summary>
    WarriorNRanger,
    /// <summary>
    /// Hybrid warrior/caster type
    /// </summary>
    WarriorNCaster,
    /// <summary>
    /// Hybrid ranger/caster type
    /// </summary>
    RangerNCaster
}
