/// <summary>
/// Music theme codes for menu, lobby and game; MENU_THEME is 0.
/// </summary>
public enum MusicAudioEventCode
{
    MENU_THEME,
    LOBBY_THEME,
    GAME_THEME
}
