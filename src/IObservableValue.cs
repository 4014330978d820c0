/// <summary>
/// Untyped observable value with a HasChanged flag beside the current Value.
/// </summary>
public interface IObservableValue
{
    object Value { get; }
    bool HasChanged { get; }
}
