/// <summary>
/// HUD menu states; NONE is 0 and PAUSE_MENU is 1.
/// </summary>
public enum HUDMenuState
{
    NONE,
    PAUSE_MENU
}
