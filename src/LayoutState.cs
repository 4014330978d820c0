/// <summary>
/// Int-backed layout states; COMMON is 0 and therefore the default.
/// </summary>
public enum LayoutState : int
{
    COMMON,
    MENU,
    GAME
}
