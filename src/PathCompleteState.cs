/// <summary>
/// Describes the possible values for the CompleteState enum.
/// </summary>
public enum PathCompleteState
{
    /// <summary>Path has not yet been calculated</summary>
    NotCalculated = 0,
    /// <summary>Path has encountered an error</summary>
    Error = 1,
    /// <summary>Path was completed sucessfully</summary>
    Complete = 2,
    /// <summary>Path could not reach the target node, but returned a partial path</summary>
    Partial = 3
}
