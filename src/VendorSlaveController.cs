/*
 * Slave-side controller that exposes the VendorEntity component as its Entity, fetching it before
 * the base class initializes.
 */
using Assets._Controllable.BasicEntity;
using ExitGames.Client.Photon;
using UnityEngine;

class VendorSlaveController : EntitySlaveController
{
	public override IEntityControllable Entity
	{
		get { return Vendor; }
	}

	protected IVendorEntityControllable Vendor { get; set; }

	#region Initialize

	public override void Initialize()
	{
		Vendor = GetEntityComponent<VendorEntity>();
		base.Initialize();
	}

	#endregion

}
