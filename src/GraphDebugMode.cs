/// <summary>
/// Seven graph debug display modes; Areas is the zero default.
/// </summary>
public enum GraphDebugMode
{
    Areas,
    G,
    H,
    F,
    Penalty,
    Connections,
    Tags
}
