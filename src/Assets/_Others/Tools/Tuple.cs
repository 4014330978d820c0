/*
 * Two-value pair whose items stay settable after construction, unlike System.Tuple.
 */
using System;

namespace Assets._Others.Tools
{
    public class Tuple<T1,T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

    }
}
