/// <summary>
/// Method that converts player input to direction
/// </summary>
public enum DrawingMethod
{
    /// <summary>
    /// Use pointer position as direction
    /// </summary>
    Pointer,
    /// <summary>
    /// Use joystick position as direction
    /// </summary>
    Joystick
}
