/// <summary>
/// Defines the subtype of simple spawn
/// </summary>
public enum SpawnSpecialisation
{
    /// <summary>
    /// none spawn type
    /// </summary>
    None = 0,
    /// <summary>
    /// spirit
    /// </summary>
    Banshee,
    /// <summary>
    /// debris
    /// </summary>
    Debris,
    /// <summary>
    /// gargoyle
    /// </summary>
    Gargoyle,
    /// <summary>
    /// shield
    /// </summary>
    Shield,
    /// <summary>
    /// Continues the implicit count: TowerOfMadness is 5 and YarpenDwarf is 6.
    /// </summary>
    TowerOfMadness,
    YarpenDwarf
}
