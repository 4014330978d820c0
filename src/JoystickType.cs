/// <summary>
/// Joystick roles Move, Cast and Attack; Move is the zero default.
/// </summary>
public enum JoystickType
{
    Move,
    Cast,
    Attack
}
