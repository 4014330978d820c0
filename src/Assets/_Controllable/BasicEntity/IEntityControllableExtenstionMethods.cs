/*
 * Treats a mover as arrived once its 2D squared distance to its move target falls within a fixed
 * threshold.
 */
using UnityEngine;

namespace Assets._Controllable.BasicEntity
{
    public static class IEntityControllableExtenstionMethods
    {
        public static bool HasReachedMoveTarget(this IMoverControllable mover)
        {
            return IEntityControllableExtensionMethods.Calc2DSqrDist(mover, mover.MoveTargetPosition) <= 0.09985601f;
        }
    }
}
