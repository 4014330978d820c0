/// <summary>
/// Method that converts player input to hero movement
/// </summary>
public enum MovementType
{
    /// <summary>
    /// Tap is 0, the default movement type.
    /// </summary>
    Tap,
    Joystick
}
