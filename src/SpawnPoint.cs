/*
 * At start, registers this object's points in EntityManager.spawn under its team and entity type.
 * The points are transformed to world space unless useWorldSpace marks them as world positions
 * already. A later SpawnPoint with the same team and type replaces the earlier list.
 */
using Assets._Controllable.BasicEntity;
using Assets._Client;
using System.Collections.Generic;
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    public Vector3[] points;
    public EType type;
    public Team team;
    public bool useWorldSpace;

    private void Start()
    {
        // The shared spawn dictionary and the per-team entry are created lazily by whichever
        // SpawnPoint starts first.
        if (Singleton<EntityManager>.instance.spawn == null)
            Singleton<EntityManager>.instance.spawn = new DictionaryTeam<DictionaryEType<List<Vector3>>>();

        if (!Singleton<EntityManager>.instance.spawn.ContainsKey(team))
            Singleton<EntityManager>.instance.spawn[team] = new DictionaryEType<List<Vector3>>();

        List<Vector3> list = new List<Vector3>();

        // The identity matrix leaves points as given, while localToWorldMatrix applies this
        // transform's position, rotation and scale.
        var matrix = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;

        for (int i = 0; i < points.Length; i++)
            list.Add(matrix.MultiplyPoint3x4(points[i]));

        Singleton<EntityManager>.instance.spawn[team][type] = list;
    }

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
            return;

        Gizmos.color = (selected) ? new Color(0, 0.9f, 0, 1.0F) : new Color(0, 0.9f, 0, 0.5F);
    }
}
