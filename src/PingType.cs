/// <summary>
/// Ping kinds; None is 0, so an unset ping reads as None.
/// </summary>
public enum PingType
{
    None,
    Attack,
    Defend,
    Push,
    Retreat,
    Capture
}
