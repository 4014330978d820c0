/*
 * Distance and facing checks for an IEntityControllable against another entity or a world point.
 * The cone checks flatten both vectors onto the horizontal plane before comparing angles.
 */
namespace Assets._Controllable.BasicEntity
{
    public static class IEntityControllableExtensionMethods
    {
        /// <summary>
        /// Drops y and measures only the XZ offset. The result is squared, so compare it with a
        /// squared radius: an offset of (3, any, 4) gives 25.
        /// </summary>
        public static float Calc2DSqrDist(this IEntityControllable e, UnityEngine.Vector3 pos)
        {
            return new UnityEngine.Vector2(pos.x - e.Position.x, pos.z - e.Position.z).sqrMagnitude;
        }

        public static bool HasInRangeWithoutBellys(this IEntityControllable e, IEntityControllable other, float distance)
        {
            return HasInRangeWithoutBellys(e, other.Position, distance);
        }

        /// <summary>
        /// Unlike Calc2DSqrDist, height counts here. Squares are compared to skip a square root,
        /// and the test is strict: distance 5 with delta (3,0,4) gives 25 &lt; 25, which is false.
        /// </summary>
        public static bool HasInRangeWithoutBellys(this IEntityControllable e, UnityEngine.Vector3 other, float distance)
        {
            UnityEngine.Vector3 delta = e.Position - other;
            return delta.sqrMagnitude < distance * distance;
        }

        public static bool HasInCone30(this IEntityControllable e, IEntityControllable other)
        {
            return HasInCone30(e, other.Position);
        }

        public static bool HasInCone45(this IEntityControllable e, IEntityControllable other)
        {
            return HasInCone45(e, other.Position);
        }

        public static bool HasInCone30(this IEntityControllable e, UnityEngine.Vector3 other)
        {
            // 0.866 is cos 30°, so the target must lie within 30° either side of forward.
            return HasInCone(e, other, 0.866f);
        }

        public static bool HasInCone45(this IEntityControllable e, UnityEngine.Vector3 other)
        {
            return HasInCone(e, other, 0.707f);
        }

        /// <summary>
        /// The dot product of two unit vectors is the cosine of the angle between them, so a larger
        /// cosine means a narrower angle. A point at the entity's own XZ position normalizes to
        /// zero, giving a dot of 0, so it fails any positive threshold.
        /// </summary>
        public static bool HasInCone(this IEntityControllable e, UnityEngine.Vector3 other, float maximumCosinus)
        {
            UnityEngine.Vector2 dir = e.Trans.forward.ToVec2XZ().normalized;
            UnityEngine.Vector2 dirwards = (other.ToVec2XZ() - e.Position.ToVec2XZ()).normalized;
            return UnityEngine.Vector2.Dot(dir, dirwards) > maximumCosinus;
        }
    }
}
