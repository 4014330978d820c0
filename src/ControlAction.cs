/// <summary>
/// Used when mouse or keyboard events are triggered
/// </summary>
public enum ControlAction
{
    /// <summary>
    /// No action
    /// </summary>
    None = 0,

    /// <summary>
    /// The mouse cursor entered the control borders
    /// </summary>
    Focus = 1,

    /// <summary>
    /// The mouse button was depressed
    /// </summary>
    Down = 2,

    /// <summary>
    /// The mouse button was pressed and released
    /// </summary>
    Click = 3,

    /// <summary>
    /// The mouse button was released
    /// </summary>
    Up = 4
}
