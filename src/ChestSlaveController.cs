/*
 * Slave-side controller that exposes the Chest component as its Entity, fetching it before base
 * initialization; UpdateController only calls the base version.
 */
using Assets._Controllable.BasicEntity;
using ExitGames.Client.Photon;

class ChestSlaveController : EntitySlaveController
{
	public override IEntityControllable Entity
	{
		get { return Chest; }
	}

	protected IChestControllable Chest { get; set; }

	#region Initialize

	public override void Initialize()
	{
		Chest = GetEntityComponent<Chest>();
		base.Initialize();
	}

	#endregion

	#region Update controller

	public override void UpdateController()
	{
		base.UpdateController();
	}

	#endregion
}
