/*
 * Pans the object along its own facing: the input, converted by ToVec3xz, is rotated by the
 * current world rotation and added to the world position.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    class RawPanner : Panner
    {
        private Transform _transform;

        protected virtual void Awake()
        {
            _transform = gameObject.transform;
        }

        public override void PanLocalXZ(Vector2 vector2)
        {
            _transform.position += _transform.rotation * vector2.ToVec3xz();
        }
    }
}
