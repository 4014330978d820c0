using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace System.Ext
{
    public static class EntityExtensions
    {
        /// <summary>
        /// True when point lies within the entity's own radius, so the entity covers it.
        /// </summary>
        public static bool HasInRange(this IEntityControllable entity, Vector3 point)
        {
            return entity.HasInRange(point, 0f);
        }
    }
}
