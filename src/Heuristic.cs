/// <summary>
/// Determines which heuristic to use
/// </summary>
public enum Heuristic
{
    Manhattan,
    DiagonalManhattan,
    Euclidean,
    /// <summary>
    /// None is last at 3; the default value 0 is Manhattan.
    /// </summary>
    None
}
