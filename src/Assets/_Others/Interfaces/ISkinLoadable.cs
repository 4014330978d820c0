/*
 * Exposes a read-only skin name string that implementers provide.
 */
namespace Assets._Others.Interfaces
{
    public interface ISkinLoadable
    {
        string SkinName { get; }
    }
}
