namespace QuickgameData
{
    /// <summary>
    /// What the matchmaking server reports about a request: in a request's return, in a status
    /// update (with a wait time, a queue place or a player id beside it) and with a found room.
    /// </summary>
    public enum QuickgameStatus : byte
    {
        Ok = 0,
        Success = Ok,
        Successful = Ok,
        Error = 1,
        AtQueue = 2,
        PoolSearch = 3,
        WaitForOpponent = 4,
        ExtendWait = 5,
        ServerFull = 6,
        MatchFound = 7,
        NotInParty = 8
    }
}
