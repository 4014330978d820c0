/*
 * Connection quality levels, ordered from Excellent down to Disconnected.
 */
namespace Assets._Network.Codes
{
    public enum ConnectionQuality
    {
        Excellent, Good, Weak, Interrupted, Disconnected
    }
}
