namespace _GUI._Daikon.Menu
{
    /// <summary>
    /// What the menu header shows: the player's resources, or the matchmaking search.
    /// </summary>
    public enum UIHeaderType
    {
        Player,
        Matchmaking
    }
}
