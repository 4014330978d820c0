/*
 * Delegate signatures for entity events: move-target changes, boost changes and receipt, state
 * transitions with before and after values, flying over ground with an offset and duration, and
 * timed moves between two points.
 */
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace Assets._Controllable.BasicEntity
{
    public delegate void MoveTargetPositionChangedHandler(IMoverControllable mover, Vector3 targetPosition);

    public delegate void OnBoostChange(IEntityControllable sender, EntityBoost boost);

    public delegate void OnEntityBoostRecieve(EntityBoost boost);

    public delegate void OnEntityStateChangedHandler(EntityState before, EntityState after, IEntityControllable entity);

    public delegate void OnFlyEvent(IMoverControllable sender, float overgroundOffset, float time);

    public delegate void OnTimeMoveEvent(IMoverControllable sender, Vector3 from, Vector3 to, float time);
}
