namespace _GUI._Daikon.Menu.Play
{
    /// <summary>
    /// Which play menu a search was started from: against players, or with players against bots.
    /// </summary>
    public enum MatchmakingMode : byte
    {
        PVP,
        COOP
    }
}
