namespace Assets._Network.Codes
{
    /// <summary>
    /// Byte keys of the room commands that start a game; they travel in the same table as the Ids
    /// keys, so their values differ from those.
    /// </summary>
    public enum GameplayRpc : byte
    {
        LoadTimeStart = 10,
        PlayersForTest = 11
    }
}
