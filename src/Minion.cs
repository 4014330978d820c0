/*
 * Defines a lane minion. It reports changes to its lane and current waypoint as networked
 * properties. It only targets enemies within a radius of its current waypoint. It skips the base
 * call for help. It adds conquest-based bonus experience to the experience it gives on death.
 */
using Assets._Client;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Controllable.Minion;
using Assets._Controller;
using Assets._Maps;
using Assets._Network.Codes;
using UnityEngine;

public class Minion : Mover, IMinionControllable
{
    public float maxDistanceFromWaypoint = 12f;
    private float maxDistanceFromWaypointSquared;

    private Lane _minionLane;
    /// <summary>
    /// The change is reported before the field is stored.
    /// </summary>
    public Lane MinionLane { get { return _minionLane; } set { OnPropertyChanged(EntityProperty.Lane, value); _minionLane = value; } }

    private Vector3 _currentWaypoint;
    public Vector3 CurrentWaypoint { get { return _currentWaypoint; } set { OnPropertyChanged(EntityProperty.Waypoint, value, false); _currentWaypoint = value; } }

    public override void Awake()
    {
        base.Awake();
        EntityType = EType.Minion;
        // The squared radius is cached here so it can be compared with sqrMagnitude without a
        // square root. The default 12 gives 144. Changing maxDistanceFromWaypoint after Awake does
        // not update this value.
        maxDistanceFromWaypointSquared = maxDistanceFromWaypoint * maxDistanceFromWaypoint;
    }

    public override void Initialize(IEntityController controller, EntityInitValues initValues, Team team, int entityId = 0)
    {
        base.Initialize(controller, initValues, team, entityId);
        SkinManager.SetSkin(this, "Skin" + SkillDataPackageName, team.ToString());

        // For the local player's own team, and only when not spectating, the clickable area
        // shrinks to half width and half depth.
        if ((team == NetworkManager.instance.PlayerTeam) && !NetworkManager.instance.Spectator && clickableObject) {
            clickableObject.transform.localScale = new Vector3(0.5f, 1, 0.5f);
        }
    }

    public override bool CanTargetEnemy(IEntityControllable defender)
    {
        // The distance is measured from the defender to the waypoint, not to the minion. With the
        // default radius, a defender 13 units from the waypoint (169 ≥ 144) is rejected.
        float fSqr = (defender.Position - CurrentWaypoint).sqrMagnitude;
        return base.CanTargetEnemy(defender) && fSqr < maxDistanceFromWaypointSquared;
    }

    /// <summary>
    /// The body is empty, so the base call-for-help behaviour never runs for minions.
    /// </summary>
    protected override void CallForHelp()
    {
    }

    public override int GetGivenExp(RewardKillState rewardState)
    {
        // A Team reward state gives no experience at all, not even the base amount.
        if (rewardState == RewardKillState.Team)
        {
            return 0;
        }

        int bonusExpPerController = 0;

        if (ConquestPoint.instances != null)
        {
            LevelSettings lvlSettings = Level.Settings;

            // Each conquest point whose last capture team is not the minion's team adds the bonus.
            // For example, if two of three points belong to other teams and the bonus is 10, the
            // result is base + 20.
            foreach (ConquestPoint conquestPoint in ConquestPoint.instances)
            {
                if (conquestPoint.LastCaptureTeam != EntityTeam)
                {
                    bonusExpPerController += lvlSettings.bonusExpForMinionFromConquest;
                }
            }
        }

        return base.GetGivenExp(rewardState) + bonusExpPerController;
    }
}
