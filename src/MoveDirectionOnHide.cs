/// <summary>
/// Transition of hidden containers, that describes where user want it to be hidden
/// </summary>
public enum MoveDirectionOnHide
{
    /// <summary>
    /// Up is 0, the default hide direction.
    /// </summary>
    Up,
    Down,
    Left,
    Right
}
