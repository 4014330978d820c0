/// <summary>
/// Pointer phases Began, Moved and Ended; Began is the zero default.
/// </summary>
public enum PointerPhase
{
    Began,
    Moved,
    Ended
}
