using System.Collections.Generic;
using UnityEngine;

public static class GlobalExtensions
{
    public static bool IsEmptyOrNull(this string text)
    {
        return string.IsNullOrEmpty(text);
    }

    public static bool IsEmptyOrNull<T>(this ICollection<T> collection)
    {
        return collection == null || collection.Count == 0;
    }

    public static bool Contains(this string text, string value, bool ignoreCase)
    {
        return Utilities.Contains(text, value, ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal);
    }

    /// <summary>
    /// A copy without the empty or destroyed entries.
    /// </summary>
    public static T[] RemoveNulls<T>(this T[] array) where T : Object
    {
        return System.Array.FindAll(array, item => item != null);
    }

    /// <summary>
    /// A copy to hand on, so the caller's later changes to the original do not reach it.
    /// </summary>
    public static Vector3 Clone(this Vector3 vector)
    {
        return new Vector3(vector.x, vector.y, vector.z);
    }

    /// <summary>
    /// Each component rounded to the nearest whole number, halves to even as Mathf.Round does.
    /// </summary>
    public static Vector3 RoundToInt(this Vector3 vector)
    {
        return new Vector3(Mathf.Round(vector.x), Mathf.Round(vector.y), Mathf.Round(vector.z));
    }
}
