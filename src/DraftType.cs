/// <summary>
/// Draft type. Setups the way players pick their characters.
/// </summary>
public enum DraftType : byte
{
    /// <summary>
    /// Each player is in charge of selecting his own hero.
    /// </summary>
    AllPick,
    /// <summary>
    /// All heroes are randomized on battle start.
    /// </summary>
    AllRandom
}
