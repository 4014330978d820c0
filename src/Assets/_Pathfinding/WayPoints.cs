/*
 * Holds a lane's waypoint path and draws it in the scene view as connected green lines, brighter
 * when selected. TestMe validates the path. Points are drawn as world coordinates unless
 * useWorldSpace is off, in which case they are mapped through this object's transform.
 */
using UnityEngine;
using Assets._Client;
using Assets._Debug;

namespace Assets._Pathfinding
{
    public class Waypoints : MonoBehaviour, ITestable
    {
        [SerializeField]
        public Vector3[] points;
        public Transform center;

        public bool useWorldSpace = true;

        public void OnDrawGizmos()
        {
            OnDrawGizmos(false);
        }

        public void OnDrawGizmosSelected()
        {
            OnDrawGizmos(true);
        }

        public void OnDrawGizmos(bool selected)
        {
            if (points == null)
            {
                return;
            }

            Gizmos.color = selected ? new Color(0, 0.9f, 0, 1) : new Color(0, 0.9f, 0, 0.5f);

            var mat = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;

            // Segments join consecutive points only, so a single point draws nothing and the path
            // is never closed.
            for (var i = 0; i < points.Length - 1; i++)
            {
                Gizmos.DrawLine(mat.MultiplyPoint3x4(points[i]), mat.MultiplyPoint3x4(points[i + 1]));
            }

        }

        public void TestMe()
        {
            // Each of the first three checks stops the test on failure, and a missing or empty
            // path is logged only as information.
            if (points == null || points != null && points.Length == 0)
            {
                DebugManager.Log("No waypoints defined on this map", this, gameObject, DebugManager.LogType.Log);
                return;
            }

            if (center == null)
            {
                DebugManager.LogWarning("Center cannot be null", this, gameObject);
                return;
            }

            if (points.Length < 2)
            {
                DebugManager.LogError("You need to set a least 2 waypoints in a lane", this, gameObject);
                return;
            }
            
            SpawnPoint[] spawnPoints = FindObjectsOfType<SpawnPoint>();

            foreach (SpawnPoint sp in spawnPoints)
            {
                // A West spawn must be nearer the first point than the last, and an East spawn
                // nearer the last; equal distances pass. Every spawn point in the scene is
                // compared, and each failure logs its own error.
                if (sp.team == Team.West && Vector3.SqrMagnitude(sp.transform.position - points[0]) > Vector3.SqrMagnitude(sp.transform.position - points[points.Length - 1]))
                {
                    DebugManager.LogError("Waypoints are in incorrect order!", this, gameObject);
                }

                if (sp.team == Team.East && Vector3.SqrMagnitude(sp.transform.position - points[0]) < Vector3.SqrMagnitude(sp.transform.position - points[points.Length - 1]))
                {
                    DebugManager.LogError("Waypoints are in incorrect order!", this, gameObject);
                }
            }

            for (int i = 0; i < points.Length - 1; i++)
            {
                // Example: points (0,0,0) and (9,0,12) are 15 units apart, which is over the limit
                // of 12, so that pair is reported. Checking continues through all pairs.
                if (Vector3.Magnitude(points[i] - points[i + 1]) > 12)
                {
                    DebugManager.LogError("Waypoints " + i + " and " + (i + 1) + " are too far apart - "
                                          + Vector3.Magnitude(points[i] - points[i + 1]) + " which is more than 12 units!", this, gameObject);
                }
            }
        }

    }
}
