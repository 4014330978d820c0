/*
 * Static helpers used across the game. Both public Shuffle overloads run the same Fisher-Yates
 * pass and differ only in whether the random source is newly seeded or shared.
 */
using System;
using System.Collections.Generic;

public static class Utilities
{
    /// <summary>
    /// Unseeded and shared by every unseeded shuffle, so the order differs from run to run.
    /// </summary>
    private static readonly Random random = new Random();

    /// <summary>
    /// Fisher-Yates shuffle. The same seed gives the same order on every client.
    /// </summary>
    public static void Shuffle<T>(IList<T> list, int seed)
    {
        Shuffle(list, new Random(seed));
    }

    public static void Shuffle<T>(IList<T> list)
    {
        Shuffle(list, random);
    }

    private static void Shuffle<T>(IList<T> list, Random rng)
    {
        // Walks from the end and swaps each slot with one at or below it. An empty or one-item
        // list is left unchanged.
        for (int i = list.Count - 1; i > 0; i--)
        {
            Swap(list, i, rng.Next(i + 1));
        }
    }

    public static void Swap<T>(IList<T> list, int a, int b)
    {
        T tmp = list[a];
        list[a] = list[b];
        list[b] = tmp;
    }

    public static bool AreFloatsEqual(float a, float b)
    {
        // Counts as equal only when the gap is strictly below the delta.
        return Math.Abs(a - b) < Constants.s_SmallDelta;
    }

    /// <summary>
    /// Whole seconds since 1970-01-01 UTC.
    /// </summary>
    public static int GetSeconds()
    {
        return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    public static bool Contains(string source, string value, StringComparison comparison)
    {
        return source.IndexOf(value, comparison) >= 0;
    }
}
