/*
 * Internal interface with one parameterless Prewarm method for implementers to supply.
 */
namespace Assets._Others.Interfaces
{
    interface IPrewarmable
    {
        void Prewarm();
    }
}
