/// <summary>
/// Type of resource used by units to cast skills.
/// </summary>
public enum EnergyType : byte
{
    Mana,
    Leadership,
    /// <summary>
    /// None is 2, not 0, so a default EnergyType reads as Mana.
    /// </summary>
    None,
    Life,
    Rage,
    Focus,
    Stamina
}
