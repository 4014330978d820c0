namespace QuickgameData
{
    /// <summary>
    /// A room's stage, kept in its "RoomState" property and read back as a byte. A room is open
    /// (waiting) until its game starts; Room counts every other state as a running game.
    /// </summary>
    public enum RoomState : byte
    {
        Waiting = 0,
        Open = Waiting,
        Playing = 1,
        InGame = Playing,
        WaitingForReconnection = 2,
        GameHasEnded = 3,
        ENDED = GameHasEnded,
        closed = 4
    }
}
