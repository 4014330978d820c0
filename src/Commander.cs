using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Others.Interfaces;
using Assets._Network.Codes;
using Assets._Client;
using Assets._Controller;
using UnityEngine;
using System.Linq;

/// <summary>
/// class for the commander
/// </summary>
public class Commander : Mover, ICommanderControllable, ITowerChainable, ITestable, ISkinLoadable
{
	public Entity[] previousTower;
	public bool invictible = false;
	private Vector3 startPosition;
	
    private float lastCommanderHit = 0f;
	
	public Entity[] PreviousTower
	{
		get
		{
			return previousTower;
		}
	}

	public override void Awake ()
	{
		base.Awake ();
		EntityType = Assets._Controllable.BasicEntity.EType.Commander;
	}
	
	public override void Initialize (IEntityController controller, EntityInitValues initValues, Team team, int entityId)
	{
		base.Initialize (controller, initValues, team, entityId);
		
		SkinManager.SetSkin(this, SkinName, string.Empty, null);
		
		previousTower = previousTower.RemoveNulls();
		
		// The spawn position is captured here so that PostInitialize can make it the first move
		// target, keeping the commander at its spawn point.
		startPosition = trans.position;
	}

    public override void PostInitialize()
    {
        base.PostInitialize();

        MoveTargetPosition = StartPosition;
    }

    public override void UpdateEntity(bool updateState)
    {
        base.UpdateEntity(updateState);

        // While the commander is dead, every update points the camera at its position.
        if (!IsAlive)
        {
            Singleton<CameraController>.instance.LookAtPoint(Position);
        }
    }
	
	/// <summary>
	/// Damage above 1 to a commander on the local player's team records the current time in
	/// lastCommanderHit, and the base class then applies the hit and returns its result.
	/// </summary>
	public override float ReceiveHit (float dmg, IAttackerControllable attacker, Skill skill)
	{
		if ( dmg > 1
		    && Singleton<PlayerManager>.instance.LocalHeroTeam == EntityTeam
		   )
		{
			if ( lastCommanderHit + 60f < Time.time )
			{
			}
			lastCommanderHit = Time.time;			
		}
		
		return base.ReceiveHit(dmg, attacker, skill);
	}

	public CommanderTeamData TeamData
	{
        get { return _teamData; }
        set
        {
            // The change is raised before the field is assigned, so the getter still returns the
            // old value during the notification.
            OnPropertyChanged(EntityProperty.TeamData, value, true, false);
            _teamData = value;
        }
    }
    private CommanderTeamData _teamData;

	public override bool IsTargetable
	{
		get
		{
			// With towers A and B listed, the commander stays untargetable until at least one of
			// them dies, and invictible blocks targeting in every case.
			return base.IsTargetable
				&& (	previousTower.Length == 0
				    	|| previousTower.Any(tower => !tower.IsAlive)
						)
				&& !invictible;
		}
		set
		{
			base.IsTargetable = value;
		}
	}
	
	public Vector3 StartPosition
	{
		get
		{
			return startPosition;
		}
	}

	public void TestMe () 
	{
		// Each null tower entry logs its own error, with the commander's GameObject given as the
		// log context.
		foreach (Entity tower in this.previousTower)
		{
			if (tower == null)
			{
				Debug.LogError("Null tower in commander.previousTower ", this.gameObject);
            }
		}
	}

    public string SkinName
    {
        get
        {
            return "SkinWitchDoctor" + EntityTeam;
        }
    }
}
