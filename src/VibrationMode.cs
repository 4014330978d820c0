/// <summary>
/// Vibration settings; None is 0, followed by StunOnly and StunAndHit.
/// </summary>
public enum VibrationMode
{
    None,
    StunOnly,
    StunAndHit
}
