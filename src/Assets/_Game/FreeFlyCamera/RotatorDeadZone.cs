/*
 * Wraps another Rotator set in the inspector and passes each value through the per-axis dead zone
 * first, so values with magnitude below deadZone become zero rotation.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class RotatorDeadZone : Rotator
    {
        [SerializeField] private Rotator rotator;
        [SerializeField] private float deadZone;

        public override void RotateLocalXZ(float value)
        {
            rotator.RotateLocalXZ(DeadZoneFilter.DeadZone(value, deadZone));
        }

        public override void RotateLocalYZ(float value)
        {
            rotator.RotateLocalYZ(DeadZoneFilter.DeadZone(value, deadZone));
        }
    }
}
