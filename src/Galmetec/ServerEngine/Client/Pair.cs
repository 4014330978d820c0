/*
 * A generic holder that lets two values travel as one object.
 */
namespace Galmetec.ServerEngine.Client
{
    /// <summary>
    /// Two values sent together as {"First":...,"Second":...}.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        /// <summary>
        /// Leaves both values at their defaults until the properties are set.
        /// </summary>
        public Pair()
        {
        }

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }
}
