/*
 * Keeps per-entity chest state in a Hashtable keyed by entity id, recording whether the chest is
 * opened for that entity and its next open time. Initialize creates the table and registers a
 * chest shop with ShopManager, and Start records the local hero now or later when PlayerManager
 * reports it. The setters that take an entity first pass the change to the network sender, when
 * one exists, and then write it locally through the id overloads. Close listeners attach and
 * detach through the add and remove methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using Assets._Manager;
using Assets._Network;
using Assets._Shop;

public class ChestVendor : Entity, IEntityControllable, IChestVendorControllable {
	public delegate void ChestCloseForEntity(int entityId);
	public GameObject LockGameObject;
	public event ChestCloseForEntity OnChestClosed;
	public float ChestRange = 3f;
	public float UpdateTimeInterval = 0.1f;

	private Hashtable data;

	/// <summary>
	/// The local hero.
	/// </summary>
	private IHeroControllable _localHero = null;

	#region IChestVendorControllable implementation

	public float Range
	{
		get { return ChestRange; }
		private set { ChestRange = value; }
	}

	public float UpdateInterval
	{
		get { return UpdateTimeInterval; }
		private set { UpdateTimeInterval = value; }
	}

	private ChestShop _chestShop = null;

	public ChestShop ChestShop
	{
		get { return _chestShop; }
		private set { _chestShop = value; }
	}


	public Hashtable Data
	{
		get { return data; }
	}

	#endregion

	public ChestVendorSender ChestVendorSender
	{
		get { return Sender as ChestVendorSender; }
	}

	[System.Serializable]
	public class ChestVendorData {
		public int openTime = SyncTools.Time;
		public bool isOpened = true;
	}

	public override void Awake()
	{
		base.Awake();
		EntityType = EType.ChestVendor;
	}

	public override void Initialize(IEntityController controller, EntityInitValues initValues, Team team, int entityId = 0)
	{
		base.Initialize(controller, initValues, team, entityId);
		data = new Hashtable();
		InitializeShop();
	}

	/// <summary>
	/// Subscribes only while no local hero exists yet; otherwise the hero is taken at once.
	/// </summary>
	public void Start()
	{
		if (PlayerManager.instance.LocalHero == null)
		{
			PlayerManager.instance.onLocalHeroSet += OnLocalHeroSet;
		}
		else
		{
			OnLocalHeroSet();
		}
	}

	protected override void OnDestroy()
	{		
		// The check keeps teardown from touching a PlayerManager that is already gone.
		if (PlayerManager.instance)
		{	
			PlayerManager.instance.onLocalHeroSet -= OnLocalHeroSet;
		}
		base.OnDestroy();
	}

	private void OnLocalHeroSet()
	{
		_localHero = PlayerManager.instance.LocalHero;
	}

	/// <summary>
	/// Needs _localHero to be set. Every 0.2 seconds it tests each preferred item against the
	/// hero's wallet and consumables, and each category calls lock or unlock in turn, so the last
	/// category visited makes the final call of that pass.
	/// </summary>
	private IEnumerator LockCheck()
	{
		while (true)
		{
			foreach (ShopCategory itemShopCategory in _localHero.HeroItemPreferences.Keys)
			{
				if (ChestShop.CanBuyItem(
						_localHero.HeroItemPreferences.GetItem(itemShopCategory),
						_localHero.Wallet,
						_localHero.ConsumableInventory))
				{
					UnlockChest();
				}
				else
				{
					LockChest();
				}
			}

            yield return new WaitForSeconds(0.2f);
		}
	}

	private void InitializeShop()
	{
		_chestShop = ShopManager.instance.AddChestShop(this) as ChestShop;
	}

	public bool GetIsOpenedForEntity(IEntityControllable entity)
	{
		// An entity with no record counts as opened; only a stored false closes the chest for it.
		return !data.ContainsKey(entity.Id) || ((ChestVendorData)data[entity.Id]).isOpened == true;
	}
    
	public void SetIsOpenedForEntity(IEntityControllable entity, bool value)
	{
		// The entity must be non-null, since its Id is read after the sender call.
		OnSetIsOpenedForEntity(entity, value);
		SetIsOpenedForEntity(entity.Id, value);
	}

	public void SetIsOpenedForEntity(int entityId, bool value)
	{
		if (!data.ContainsKey(entityId))
		{
			// Entities are added on first write, so the new record's openTime is the current
			// SyncTools.Time.
			data.Add(entityId, new ChestVendor.ChestVendorData());
		}
			
		((ChestVendorData)Data[entityId]).isOpened = value;
	}

	public int GetNextOpenTimeForEntity(IEntityControllable entity)
	{
		// A null entity and an entity with no record both give 0.
		if (entity == null)
		{
			return 0;
		}

		return data.ContainsKey(entity.Id) ? ((ChestVendorData)data[entity.Id]).openTime : 0;
	}

	public void SetNextOpenTimeForEntity(IEntityControllable entity, int time)
	{
		OnSetNextOpenTimeForEntity(entity, time);
		SetNextOpenTimeForEntity(entity.Id, time);
	}

	public void SetNextOpenTimeForEntity(int entityId, int time)
	{
		if (!data.ContainsKey(entityId)) {
			// A record created here keeps the default isOpened of true.
			data.Add(entityId, new ChestVendorData() { openTime = time });
		}
		else {
			((ChestVendorData)data[entityId]).openTime = time;
		}
	}

	public void LockChest()
	{
	}

	public void UnlockChest()
	{
	}

	public void AddOnCloseChestEvent(ChestCloseForEntity onChestClosed)
	{
		OnChestClosed += onChestClosed;
	}

	public void RemoveOnCloseChestEvent(ChestCloseForEntity onChestClosed)
	{
		OnChestClosed -= onChestClosed;
	}

	private void OnSetIsOpenedForEntity(IEntityControllable entity, bool value)
	{
		if (Sender != null)
		{
			ChestVendorSender.OnSetIsOpenedForEntity(entity, value);
		}
	}

	private void OnSetNextOpenTimeForEntity(IEntityControllable entity, int time)
	{
		if (Sender != null)
		{
			ChestVendorSender.OnSetNextOpenTimeForEntity(entity, time);
		}
	}
}
