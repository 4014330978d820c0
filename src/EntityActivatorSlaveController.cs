/*
 * Slave-side controller for an entity activator that exposes the EntityActivator component as both
 * Entity and Attacker, fetching it in Initialize before the base class initializes.
 */
using Assets._Controllable.BasicEntity;
using ExitGames.Client.Photon;
using UnityEngine;

class EntityActivatorSlaveController : AttackerSlaveController
{
	public override IEntityControllable Entity
	{
		get
		{
			return Activator;
		}
	}

	protected override IAttackerControllable Attacker
	{
		get
		{
			return Activator;
		}
	}

	protected IEntityActivatorControllable Activator { get; set; }

	#region Initialize

	public override void Initialize()
	{
		Activator = GetEntityComponent<EntityActivator>();
		base.Initialize();
	}

	#endregion
}
