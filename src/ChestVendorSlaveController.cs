/*
 * Slave-side controller for a chest vendor that applies per-entity open state from synced
 * properties. Initialize fetches the ChestVendor component and subscribes to the game start event,
 * and OnDestroy removes that subscription while GameManager still exists. On game start it caches
 * the local hero and marks itself initialized only when one exists.
 */
using System.Collections;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using ExitGames.Client.Photon;
using Assets.game;
using Hashtable = ExitGames.Client.Photon.Hashtable;

class ChestVendorSlaveController : EntitySlaveController
{
	private IHeroControllable _hero;
	private bool _isInited;

	public override IEntityControllable Entity
	{
		get { return Chest; }
	}

	protected ChestVendor Chest { get; set; }

	#region Initialize

	public override void Initialize()
	{
		Chest = GetEntityComponent<ChestVendor>();
		GameManager.instance.onGameStartEvent += OnGameStart;
		base.Initialize();
	}

	protected void OnDestroy()
	{
		if (GameManager.instance != null)
			GameManager.instance.onGameStartEvent -= OnGameStart;
	}

	public void OnGameStart()
	{
		_hero = PlayerManager.instance.LocalHero;

		if (_hero == null)
		{
			return;
		}
		_isInited = true;
	}

	#endregion

	protected override Hashtable UpdateProperties(Hashtable hashtable, bool overdue)
	{
		// VendorData holds a nested hashtable keyed by entity id with ChestVendorData values. Each
		// entry sets that entity's opened flag and next open time, and the hashtable is returned
		// as received.
		if (hashtable.ContainsKey((byte) ChestVendorMasterController.EntityProperties.VendorData))
		{
			var ht = (Hashtable) hashtable[(byte) ChestVendorMasterController.EntityProperties.VendorData];
			foreach (DictionaryEntry pair in ht)
			{
				var entityId = (int) pair.Key;
				var data = (ChestVendor.ChestVendorData) pair.Value;
				Chest.SetIsOpenedForEntity(entityId, data.isOpened);
				Chest.SetNextOpenTimeForEntity(entityId, data.openTime);
			}
		}
		return hashtable;
	}
}
