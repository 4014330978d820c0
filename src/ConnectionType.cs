/// <summary>
/// Distinguishes Connection from ModifyNode; Connection is the zero default.
/// </summary>
public enum ConnectionType
{
    Connection,
    ModifyNode
}
