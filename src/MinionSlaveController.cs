using Assets._Controllable.BasicEntity;
using Assets._Maps;
using Assets._Network.Codes;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Client-side mirror of a minion: the mover state plus the lane and the waypoint it heads for.
/// </summary>
internal class MinionSlaveController : MoverSlaveController
{
    public override IEntityControllable Entity { get { return Minion; } }
    protected override IAttackerControllable Attacker { get { return Minion; } }
    protected override IMoverControllable Mover { get { return Minion; } }

    protected Minion Minion { get; set; }

    public override void Initialize()
    {
        // Minion must be assigned before base.Initialize, since Entity, Attacker and Mover return it.
        Minion = GetEntityComponent<Minion>();
        base.Initialize();
    }

    protected override Hashtable UpdateProperties(Hashtable hashtable, bool overdue)
    {
        hashtable = base.UpdateProperties(hashtable, overdue);

        if (hashtable.ContainsKey((byte)EntityProperty.Lane))
            Minion.MinionLane = (Lane)(byte)hashtable[(byte)EntityProperty.Lane];
        if (hashtable.ContainsKey((byte)EntityProperty.Waypoint))
            Minion.CurrentWaypoint = (Vector3)hashtable[(byte)EntityProperty.Waypoint];

        return hashtable;
    }
}
