/// <summary>
/// Specifies how detailed logging is done for a given Path.
/// Detailed logging can negatively impact performance since often the string representation of objects need to be calculated.
/// </summary>
public enum PathLog
{
    /// <summary>Only essential logs, such as errors, will be logged</summary>
    None,
    /// <summary>Normal logging, no intensive logging in any part of the pathfinding pipeline</summary>
    Normal,
    /// <summary>Detailed logging of the major parts of the pathfinding pipeline</summary>
    Heavy,
    /// <summary>Similar to <see cref="Heavy"/>, but outputs the logs immediately when the path has been calculated</summary>
    InGame,
    /// <summary>Will only print logs when paths encounters errors (like e.g it not finding a path)</summary>
    OnlyErrors
}
