/*
 * Slave-side controller for a tower that exposes the Tower component as both Entity and Attacker,
 * fetching it in Initialize before the base class initializes.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable.Tower;
using ExitGames.Client.Photon;
using UnityEngine;

class TowerSlaveController : AttackerSlaveController
{
	public override IEntityControllable Entity
	{
		get { return Tower; }
	}

	protected override IAttackerControllable Attacker
	{
		get { return Tower; }
	}

	protected ITowerControllable Tower { get; set; }

	#region Initialize

	public override void Initialize()
	{
		Tower = GetEntityComponent<Tower>();
		base.Initialize();
	}

	#endregion
}
