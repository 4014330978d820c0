namespace _GUI._Daikon.Screen
{
    /// <summary>
    /// What a bug report sends: a screenshot or the log.
    /// </summary>
    public enum TicketType
    {
        Screenshot,
        Log
    }
}
