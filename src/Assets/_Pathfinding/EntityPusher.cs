/*
 * Computes push vectors in the XZ plane that separate a unit from an overlapping hero, clipped
 * against the first A* graph so a push stops at the first obstruction. PushAwayVector resolves an
 * overlap at the current position by moving outward along the line between centres.
 * PredictPushVector instead pulls a predicted destination back to where the movement path enters
 * the blocker's combined-radius circle. Both find the blocker through FindEntityToPushAwayFrom
 * unless one is passed in, and return Vector3.zero when there is nothing to push from.
 */
using System.Linq;
using Assets._Controller;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using UnityEngine;


using Assets._Effects;
using Pathfinding;


#pragma warning disable 0618


namespace Assets._Pathfinding {
    internal static partial class EntityPusher{

        /// <summary>
        /// Only the first graph is used. When it is not an IRaycastableGraph the result is null,
        /// and Linecast then returns the unclipped target.
        /// </summary>
        private static IRaycastableGraph GetRaycastGraph(){
            return AstarPath.active.graphs[0] as IRaycastableGraph;
        }

        /// <summary>
        /// Returns the offset from `from` to the reachable end point, so a push that would cross an
        /// obstruction is shortened to stop at it.
        /// </summary>
        private static Vector3 CheckAgainstNavmesh(Vector3 from, Vector3 pushVector){
            var realTarget = Linecast( from, from + pushVector);
            return realTarget - from;
        }

        private static Vector3 Linecast(Vector3 from, Vector3 to){
            var raycastableGraph = GetRaycastGraph();
            if (raycastableGraph != null){
                GraphHitInfo result;
                // The start node is the nearest walkable node to `from`. On a hit, result.point is
                // the first obstruction along the line.
                if (raycastableGraph.Linecast(from, to, AstarPath.active.GetNearest(from, NNConstraint.Walkable).node, out result))
                    return result.point;
            }
            return to;
        }

        public class Intersections{
            public Vector2 first, second;
        }

        /// <summary>
        /// Solves |p1 + t(p2 - p1) - c|² = r² as A·t² + B·t + C = 0. t is not clamped, so points
        /// beyond the segment count. Example: c=(0,0), r=1, p1=(-2,0), p2=(2,0) gives A=16, B=-16,
        /// C=3, det=64, t=0.75→(1,0) and t=0.25→(-1,0). Tangent lines, misses and coincident points
        /// (A=0, det=0) return null.
        /// </summary>
        private static Intersections IntersectionsBetweenLineAndCircle(Vector2 circleCenter, float radius, Vector2 point1, Vector2 point2){

            var cx = circleCenter.x;
            var cy = circleCenter.y;

            var dx = point2.x - point1.x;
            var dy = point2.y - point1.y;
            var A = dx*dx + dy*dy;
            var B = 2*(dx*(point1.x - cx) + dy*(point1.y - cy));
            var C = (point1.x-cx)*(point1.x-cx) + (point1.y-cy)*(point1.y-cy) - radius * radius;

            var det = B * B - 4 * A * C;

            if (det > 0f)
            {
                var t = (-B + Mathf.Sqrt(det))/(2 * A);
                var intersection1= new Vector2(point1.x + t * dx, point1.y + t * dy);

               t = (-B - Mathf.Sqrt(det))/(2 * A);
                var intersection2 = new Vector2(point1.x + t * dx, point1.y + t * dy);

                return new Intersections{first=intersection1, second = intersection2};
            }
            return null;
        }

        private static Vector3 GetPushAwayVector(IEntityControllable e, Vector3 desiredPosition, IEntityControllable pushFrom){
            if (pushFrom == null)
                return Vector3.zero;

            // Points from the blocker toward the position being tested, with height ignored.
            var directionVec = (desiredPosition - pushFrom.Position).ToVec2XZ();

            // two entities are on same position
            if(directionVec == Vector2.zero)
                return CheckAgainstNavmesh(desiredPosition, (HeroActions.RandomUnitVector2D()*(e.Radius+pushFrom.Radius)).ToVec3xz());

            var currentDist = directionVec.magnitude;
            var directionUnitVec = directionVec/currentDist;
            // The push length is the overlap depth. Example: radii 0.5 and 0.5 at distance 0.6
            // give a 0.4 push, which leaves the two circles just touching.
            var pushVec = directionUnitVec*(e.Radius+ pushFrom.Radius-currentDist);
            return CheckAgainstNavmesh(desiredPosition, pushVec.ToVec3xz());
        }

        private static Vector3 GetPushVectorAfterDash(IEntityControllable e, Vector3 desiredPosition, IEntityControllable pushFrom){
            if (pushFrom == null)
                return Vector3.zero;
            // Pushes only when HasInRange reports the destination within e.Radius of the blocker.
            if (!pushFrom.HasInRange(desiredPosition, e.Radius))
                return Vector3.zero;

            // Intersects the line from e's current position to its destination with a circle of
            // the combined radii around the blocker.
            var inter = IntersectionsBetweenLineAndCircle(pushFrom.Position.ToVec2XZ(), e.Radius+pushFrom.Radius, e.Position.ToVec2XZ(), desiredPosition.ToVec2XZ());
            if (inter != null)
                {
                // Takes the crossing nearer e's current position, which is where the approach
                // first touches the circle. Example: e at (-3,0), destination (0.2,0), blocker at
                // the origin, combined radius 1. The crossings are (±1,0), so (-1,0) is chosen and
                // the push is (-1.2,0).
                var nearest = Closer(e.Position, inter.first, inter.second);
                var pushVec = nearest - desiredPosition.ToVec2XZ();
                return CheckAgainstNavmesh(desiredPosition, pushVec.ToVec3xz());
            }
            // A tangent path, or a zero-length move, gives no intersections and therefore no push.
            return Vector3.zero;
        }

        /// <summary>
        /// The only caller passes e.Position. The comparison uses squared distances, and on a tie
        /// it returns inter2.
        /// </summary>
        private static Vector2 Closer(Vector3 desiredPosition, Vector2 inter1, Vector2 inter2){
            var desiredPos2d = desiredPosition.ToVec2XZ();
            return (inter1-desiredPos2d).sqrMagnitude<(inter2-desiredPos2d).sqrMagnitude?inter1:inter2;
        }

        /// <summary>
        /// Uses the given blocker as is, without searching for one.
        /// </summary>
        public static Vector3 PredictPushVector(IEntityControllable e, Vector3 predictedLocation, IEntityControllable pushFrom){
            return GetPushVectorAfterDash(e, predictedLocation, pushFrom);
        }

        public static Vector3 PushAwayVector(IEntityControllable e, IEntityControllable pushFrom){
            return GetPushAwayVector(e, e.Position, pushFrom);
        }

        public static Vector3 PredictPushVector(IEntityControllable e, Vector3 predictedLocation){
            var nearestMover = FindEntityToPushAwayFrom( e, predictedLocation);
            return PredictPushVector( e,  predictedLocation, nearestMover);
        }

        /// <summary>
        /// Enemy heroes are checked first; allies are only considered when no enemy overlaps. The
        /// unit itself is excluded by Id. FirstOrDefault returns the first match in list order, not
        /// the closest.
        /// </summary>
        public static Entity FindEntityToPushAwayFrom(IEntityControllable e, Vector3 predictedLocation){
            var nearestMover =
                Singleton<EntityManager>.instance.GetEnemyEntitiesOfType(e, EType.Hero)
                    .Where(eH => eH.HasInRange(predictedLocation, e.Radius)).FirstOrDefault();
            if (nearestMover == null)
                nearestMover =
                    Singleton<EntityManager>.instance.GetEntitiesOfType(e.EntityTeam, EType.Hero)
                        .Where(eH => eH.Id != e.Id && eH.HasInRange(predictedLocation, e.Radius)).FirstOrDefault();
            return nearestMover;
        }

        /// <summary>
        /// Tests overlap at the unit's current position rather than a predicted one.
        /// </summary>
        public static Vector3 PushAwayVector(IEntityControllable e){
            var nearestMover = FindEntityToPushAwayFrom( e,  e.Position);
            return PushAwayVector( e,  nearestMover);
        }

    }
}
