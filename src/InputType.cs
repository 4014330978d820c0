/// <summary>
/// Input mode change possibilities
/// </summary>
public enum InputType
{
    /// <summary>
    /// Mouse is 0, the default when no input type is set.
    /// </summary>
    Mouse,
    Touch,
    Pad
}
