/*
 * A minion is both attacker and mover, adding its lane and current waypoint; IMoverControllable
 * already extends IAttackerControllable, so implementers supply one set of those members.
 */
using Assets._Controllable.BasicEntity;
using Assets._Maps;
using UnityEngine;

namespace Assets._Controllable.Minion
{
    public interface IMinionControllable : IAttackerControllable, IMoverControllable
    {
        Lane MinionLane { get; set; }

        Vector3 CurrentWaypoint { get; set; }
    }
}
