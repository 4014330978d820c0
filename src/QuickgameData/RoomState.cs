namespace QuickgameData
{
    /// <summary>
    /// A room's stage, kept in its "RoomState" property and read back as a byte. A room is open
    /// (waiting) until its game starts; Room counts every other state as a running game. A playing
    /// match is the one players reconnect to and spectators join (Room.ForReconnect).
    /// </summary>
    public enum RoomState : byte
    {
        Waiting = 0,
        Open = Waiting,
        Playing = 1,
        InGame = Playing,
        WaitingForReconnection = Playing,
        GameHasEnded = 3,
        ENDED = GameHasEnded,
        closed = 4
    }
}
