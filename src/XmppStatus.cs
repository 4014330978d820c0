/// <summary>
/// Presence values Offline, Online and Playing; Offline is the zero default.
/// </summary>
public enum XmppStatus
{
    Offline,
    Online,
    Playing
}
