/*
 * Slave-side controller for a conquest point that copies synced capture state onto the
 * ConquestPoint component. Initialize fetches the component, which is exposed as both Entity and
 * Attacker, before base initialization. UpdateProperties runs the base handling first and then
 * applies each capture key that is present.
 */
using ExitGames.Client.Photon;
using Assets._Client;
using Assets._Controllable.BasicEntity;

class ConquestPointSlaveController : AttackerSlaveController
{

	public override IEntityControllable Entity
	{
		get { return ConquestPoint; }
	}

	protected override IAttackerControllable Attacker
	{
		get { return ConquestPoint; }
	}

	protected IConquestPointControllable ConquestPoint { get; set; }

	#region Initialize

	public override void Initialize()
	{
		ConquestPoint = GetEntityComponent<ConquestPoint>();
		base.Initialize();
	}

	#endregion

	protected override Hashtable UpdateProperties(Hashtable hashtable, bool overdue)
	{
		hashtable = base.UpdateProperties(hashtable, overdue);
		
		// Every key is optional, and a field is left untouched when its key is absent. Team values
		// are unboxed as byte before the cast to Team, and CaptureProgress and LastCaptureTime are
		// unboxed as float, so a value boxed as another type throws InvalidCastException.
		if(hashtable.ContainsKey((byte) ConquestPointMasterController.EntityProperties.CaptureProgress))
		{
			ConquestPoint.CaptureProgress = (float)hashtable[(byte)ConquestPointMasterController.EntityProperties.CaptureProgress];
		}

		if (hashtable.ContainsKey((byte)ConquestPointMasterController.EntityProperties.CurrentTeamColor))
		{
			ConquestPoint.CurrentTeamColor = (Team)(byte)hashtable[(byte)ConquestPointMasterController.EntityProperties.CurrentTeamColor];
		}

		if (hashtable.ContainsKey((byte)ConquestPointMasterController.EntityProperties.CapturingTeam))
		{
			ConquestPoint.CapturingTeam = (Team)(byte)hashtable[(byte)ConquestPointMasterController.EntityProperties.CapturingTeam];
		}

		if (hashtable.ContainsKey((byte)ConquestPointMasterController.EntityProperties.LastCaptureTeam))
		{
			ConquestPoint.LastCaptureTeam = (Team)(byte)hashtable[(byte)ConquestPointMasterController.EntityProperties.LastCaptureTeam];
		}

		if (hashtable.ContainsKey((byte)ConquestPointMasterController.EntityProperties.LastCaptureTime))
		{
			ConquestPoint.LastCaptureTime = (float)hashtable[(byte)ConquestPointMasterController.EntityProperties.LastCaptureTime];
		}

		return hashtable;
	}
}
