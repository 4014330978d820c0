/*
 * Three buffer states with default int values: Good 0, Extrapolate 1, NoBuffer 2.
 */
namespace Assets._Network.Tools
{
    public enum BufferState
    {
        Good,
        Extrapolate,
        NoBuffer
    }
}
