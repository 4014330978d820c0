/// <summary>
/// Variant of a move animation: SlowMove (1) when the unit moves well below its base speed,
/// FastMove (2) well above it. The animators read the value as IsSlowedDown / IsSpedUp.
/// </summary>
public enum AnimStateBoosts
{
    None = 0,
    SlowMove = 1,
    FastMove = 2
}
