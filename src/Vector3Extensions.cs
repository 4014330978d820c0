/*
 * Length helpers for Vector3 on the horizontal plane that ignore y, both squared and unsquared.
 */
using UnityEngine;
public static class Vector3Extensions
{
    public static float SqrMagnitudeXZ(this Vector3 vec)
    {
        return vec.x * vec.x + vec.z * vec.z;
    }

    public static float MagnitudeXZ(this Vector3 vec)
    {
        return Mathf.Sqrt(vec.x * vec.x + vec.z * vec.z);
    }
}
