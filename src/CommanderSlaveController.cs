/*
 * Slave-side controller for a commander that gives MoverSlaveController the single Commander
 * component as Entity, Attacker and Mover, fetching it before base initialization;
 * UpdateProperties only returns the base result.
 */
using Assets._Controllable.BasicEntity;
using ExitGames.Client.Photon;

class CommanderSlaveController : MoverSlaveController
{
	public override IEntityControllable Entity
	{
		get { return Commander; }
	}

	protected override IAttackerControllable Attacker
	{
		get { return Commander; }
	}

	protected override IMoverControllable Mover
	{
		get { return Commander; }
	}

	protected ICommanderControllable Commander { get; set; }

	#region Initialize

	public override void Initialize()
	{
		Commander = GetEntityComponent<Commander>();
		base.Initialize();
	}

	#endregion

	protected override Hashtable UpdateProperties(Hashtable hashtable, bool overdue)
	{
		hashtable = base.UpdateProperties(hashtable, overdue);
		return hashtable;
	}
}
