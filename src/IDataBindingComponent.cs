/*
 * Binding contract with Bind, Unbind and an IsBound flag that reports the current state.
 */
using Assets._Network.Codes;

public interface IDataBindingComponent
{
    bool IsBound { get; }

    void Bind();
    void Unbind();
}
