/// <summary>
/// Teleport choices; Default is 0, followed by Closer and Further.
/// </summary>
public enum TeleportType
{
    Default,
    Closer,
    Further
}
