/*
 * Attribute carrying an enum type for labeling serialized array elements; a non-enum type logs an
 * error but is still stored.
 */
using System;

using UnityEngine;

public class EnumerateArrayAttribute : PropertyAttribute
{
    public readonly System.Type enumType;

    public EnumerateArrayAttribute(System.Type enumType)
    {
        if (!enumType.IsEnum)
        {
            Debug.LogError("Invalid Enum Type: " + enumType);
        }

        this.enumType = enumType;
    }
}
