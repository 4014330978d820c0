/*
 * Applies yaw around world up and pitch around the object's own right axis, both in degrees per
 * call.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class RawRotator : Rotator
    {
        private Transform _transform;

        protected virtual void Awake()
        {
            _transform = gameObject.transform;
        }

        public override void RotateLocalXZ(float value)
        {
            // Yaw in world space keeps turns level even while pitched, while pitch in self space
            // tilts around the current right axis.
            _transform.Rotate(Vector3.up, value, Space.World);
        }

        public override void RotateLocalYZ(float value)
        {
            _transform.Rotate(Vector3.right, value , Space.Self);
        }
    }
}
