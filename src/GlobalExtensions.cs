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

    /// <summary>
    /// A copy to hand on, so the caller's later changes to the original do not reach it.
    /// </summary>
    public static Vector3 Clone(this Vector3 vector)
    {
        return new Vector3(vector.x, vector.y, vector.z);
    }
}
