using Assets._AI.Controller.BasicEntity;
using Assets._Controllable.BasicEntity;
using Assets._Network.Sender.Minion;
using Assets._Pathfinding;
using UnityEngine;

/// <summary>
/// Master side of a minion: it walks its lane's waypoints one after another and fights what it
/// meets near them (Minion only targets enemies close to its current waypoint).
/// </summary>
public class MinionMasterController : MoverMasterController
{
    /// <summary>
    /// How near a waypoint counts as passed.
    /// </summary>
    public float waypointReachedDistance = 2f;

    private Vector3[] lanePoints;
    private int waypointIndex;

    public override IEntityControllable Entity { get { return Minion; } }
    protected override IAttackerControllable Attacker { get { return Minion; } }
    protected override IMoverControllable Mover { get { return Minion; } }

    protected Minion Minion { get; set; }

    public override void Initialize()
    {
        Minion = GetEntityComponent<Minion>();
        if (NetworkManager.instance.isMultiplayer && Minion.Sender == null)
            Minion.Sender = new MinionSender(Minion);

        base.Initialize();
    }

    /// <summary>
    /// The minion starts from the first waypoint of the lane; without waypoints it holds its
    /// ground.
    /// </summary>
    public void SetLane(Waypoints waypoints)
    {
        lanePoints = null;
        waypointIndex = 0;
        if (waypoints == null || waypoints.points == null || waypoints.points.Length == 0)
            return;

        lanePoints = new Vector3[waypoints.points.Length];
        for (int i = 0; i < lanePoints.Length; i++)
            lanePoints[i] = waypoints.useWorldSpace ? waypoints.points[i] : waypoints.transform.TransformPoint(waypoints.points[i]);
        GoToWaypoint();
    }

    private void GoToWaypoint()
    {
        Minion.CurrentWaypoint = lanePoints[waypointIndex];
        Minion.MoveTargetPosition = lanePoints[waypointIndex];
    }

    /// <summary>
    /// Between fights the minion heads for its waypoint, and for the next one once it is there.
    /// </summary>
    public override void UpdateController()
    {
        base.UpdateController();

        if (lanePoints == null || !Minion.IsAlive || Minion.HasAttackTarget)
            return;

        Vector3 toWaypoint = lanePoints[waypointIndex] - Minion.Position;
        toWaypoint.y = 0;
        if (toWaypoint.sqrMagnitude < waypointReachedDistance * waypointReachedDistance && waypointIndex < lanePoints.Length - 1)
        {
            waypointIndex++;
            GoToWaypoint();
        }
        else if (Minion.MoveTargetPosition != lanePoints[waypointIndex])
        {
            Minion.MoveTargetPosition = lanePoints[waypointIndex];
        }
    }
}
