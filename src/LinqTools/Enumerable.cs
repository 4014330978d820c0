/*
 * Forwards a handful of query operators to System.Linq.Enumerable with their arguments unchanged,
 * so nulls, deferred running and exceptions behave as in System.Linq.
 */
namespace LinqTools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The query operators that the game's scripts call through LinqTools; each hands on to
    /// System.Linq.
    /// </summary>
    public static class Enumerable
    {
        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            // Called by its full type name, since a bare Where on source would pick this same
            // extension and recurse.
            return System.Linq.Enumerable.Where(source, predicate);
        }

        public static IEnumerable<TResult> Select<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            return System.Linq.Enumerable.Select(source, selector);
        }

        public static List<T> ToList<T>(this IEnumerable<T> source)
        {
            // Runs the whole query at once; the other operators here, except Last, defer it.
            return System.Linq.Enumerable.ToList(source);
        }

        public static IOrderedEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return System.Linq.Enumerable.OrderBy(source, keySelector);
        }

        public static IOrderedEnumerable<T> ThenBy<T, TKey>(this IOrderedEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return System.Linq.Enumerable.ThenBy(source, keySelector);
        }

        public static T Last<T>(this IEnumerable<T> source)
        {
            // Throws InvalidOperationException on an empty sequence.
            return System.Linq.Enumerable.Last(source);
        }
    }
}
