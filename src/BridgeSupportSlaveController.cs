/*
 * Slave-side controller that exposes the BridgeSupport component as its Entity, fetching it in
 * Initialize before the base class initializes.
 */
using Assets._Controllable.BasicEntity;
using ExitGames.Client.Photon;

class BridgeSupportSlaveController : EntitySlaveController
{
	#region Implementation of IControllable<BridgeSupport>

	public override IEntityControllable Entity
	{
		get { return BridgeSupport; }
	}

	protected IBridgeSupportControllable BridgeSupport { get; set; }

	#endregion

	#region Initialize

	public override void Initialize()
	{
		BridgeSupport = GetEntityComponent<BridgeSupport>();
		base.Initialize();
	}

	#endregion
}
