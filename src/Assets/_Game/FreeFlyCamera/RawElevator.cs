/*
 * Moves the object straight up or down in world space by the given value, whatever direction it
 * faces.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class RawElevator : Elevator
    {
        private Transform _transform;

        protected virtual void Awake()
        {
            // The transform is cached once in Awake.
            _transform = gameObject.transform;
        }

        public override void Elevate(float value)
        {
            _transform.position += Vector3.up * value;
        }
    }
}
