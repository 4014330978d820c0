namespace _GUI._Daikon.HUD
{
    /// <summary>
    /// The in-match event a HUD game message announces.
    /// </summary>
    public enum GameMessageType
    {
        INTEL_STOLEN,
        INTEL_CAPTURED,
        CONQUEST_CAPTURED,
        CONQUEST_UNLOCKED,
        BOUNTY_HUNTING_END,
        PLAYER_LEFT,
        PLAYER_RECONNECT
    }
}
