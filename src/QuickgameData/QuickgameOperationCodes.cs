namespace QuickgameData
{
    /// <summary>
    /// The requests a client makes of the matchmaking server; a request's return names the one it
    /// answers.
    /// </summary>
    public enum QuickgameOperationCodes : byte
    {
        RequestRoom = 1,
        RequestDevRoom = 2,
        JoinParty = 3,
        Cancel = 4,
        SetDevParams = 5
    }
}
