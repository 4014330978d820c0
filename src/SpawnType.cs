/// <summary>
/// Defines the type of spawn : simple, attacking, moving
/// </summary>
public enum SpawnType
{
    /// <summary>
    /// Simple type
    /// </summary>
    Simple,
    /// <summary>
    /// Attacking( like tower )
    /// </summary>
    Attacking,
    /// <summary>
    /// Moving
    /// </summary>
    Moving
}
