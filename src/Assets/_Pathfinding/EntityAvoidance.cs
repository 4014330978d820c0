/*
 * Holds avoidance data for one entity, namely a lock flag, a velocity and links to its path and
 * mover components, as public fields with no behavior of its own.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._Pathfinding
{
    public class EntityAvoidance : MonoBehaviour
    {
        public bool locked;
        public Vector3 velocity;
        public EntityPath pathFinding;
        public Mover mover;
        
        public EntityAvoidance() {}
    }
}
