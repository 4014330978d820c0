/*
 * Slave-side controller for a base: Initialize stores the Base component in the Base property
 * before base.Initialize runs, and Entity returns that property.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable.Base;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Assets._Network.Controller.Base
{
	class BaseSlaveController : EntitySlaveController
	{
		public override IEntityControllable Entity
		{
			get { return Base; }
		}

		protected IBaseControllable Base { get; set; }

		#region Initialize

		public override void Initialize()
		{
			Base = GetEntityComponent<Assets._Controllable.Base.Base>();
			base.Initialize();
		}

		#endregion
	}
}
