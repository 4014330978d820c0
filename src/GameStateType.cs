/// <summary>
/// Game states; None is 0, so an unassigned field reads as None.
/// </summary>
public enum GameStateType
{
    None,
    Initializing,
    LoadingMenu,
    Login,
    ConnectingDB,
    MainMenu,
    ConnectingRoom,
    RoomLobby,
    LoadingGame,
    PlayingGame,
    AfterGame,
    MatchSummary,
    Tutorial
}
