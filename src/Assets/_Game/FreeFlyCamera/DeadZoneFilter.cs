/*
 * Zeroes stick input whose size is below a threshold and passes anything else through unscaled, so
 * output jumps from 0 to about the threshold.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    public class DeadZoneFilter
    {
        public static Vector2 DeadZone(Vector2 value, float deadZone)
        {
            // Compares squared lengths to skip a square root. For example, (0.05, 0.05) with
            // deadZone 0.1 gives 0.005 < 0.01, so the result is zero.
            var sqrMag = deadZone * deadZone;
            if (value.sqrMagnitude < sqrMag)
            {
                return Vector2.zero;
            }
            else
            {
                return value;
            }
        }

        internal static float DeadZone(float value, float deadZone)
        {
            // The comparison is strict: a value equal to deadZone passes, and a deadZone of zero
            // or less zeroes nothing.
            if (Mathf.Abs(value) < deadZone)
            {
                return 0;
            }
            else
            {
                return value;
            }         
        }
    }
}
