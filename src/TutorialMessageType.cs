/// <summary>
/// Three message hiding modes; HideNPermHide is the zero default.
/// </summary>
public enum TutorialMessageType
{
    HideNPermHide,
    PermHide,
    Auto,
}
