/*
 * Registers a shop with the ShopManager during initialization, tracks whether that shop is open,
 * and decides whether another entity stands in the vendor's catch area. When the vendor is flagged
 * as an intel holder, it builds a boost from the incoming data package. If a hero kills it, that
 * hero gets the boost, onIntelSteal fires and HUD messages are shown. Initialize must run before
 * HasInCatchArea so the 2D polygon exists. A customer listener is attached only when the
 * game-start event, subscribed in PostInitialize, fires.
 */
using System;
using _GUI._Daikon.HUD;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Controller;
using Assets._Manager;
using Assets._Shop;
using Assets._Visuals;
using UnityEngine;

public class VendorEntity : Entity, IVendorEntityControllable
{
    public const float vendorRespawnTime = 120f;
	public ShopType ShopType;

	public int shopNumber;

	public bool isIntelHolder;

	public Transform[] targetCatchPoints;

    public float VendorShopRange = 3f;

    private float vendorLastHitTime;

	private IShop _shop;

	private Vector2[] targetCatchPoints2D;

	protected VendorVisual _vendorVisual;

	private EntityBoost careBoost;

    public event Action<IAttackerControllable> onIntelSteal = delegate { };
    public event Action<VendorEntity> onShopOpen = delegate { };
    public event Action<VendorEntity> onShopClose = delegate { };

    public override void Awake()
	{
		base.Awake();
		EntityType = EType.Vendor;
	}

	public override void Initialize(IEntityController controller, EntityInitValues initValues, Team team, int entityId)
	{
		base.Initialize(controller, initValues, team, entityId);
		InitializeShop();
		Singleton<ShopManager>.instance.AddVendor(this);
		// Catch points are flattened to XZ once here, so moving their transforms later does not
		// change the polygon used by HasInCatchArea.
		if (targetCatchPoints != null && targetCatchPoints.Length > 0)
		{
			targetCatchPoints2D = new Vector2[targetCatchPoints.Length];
			for (int i = 0; i < targetCatchPoints.Length; i++)
			{
				targetCatchPoints2D[i] = targetCatchPoints[i].position.ToVec2XZ();
			}
		}
	}

	public override void PostInitialize()
	{
		base.PostInitialize();
		Singleton<Assets.game.GameManager>.instance.onGameStartEvent += AddCustomerListener;
	}

	protected override void OnDestroy()
	{
		if (Singleton<Assets.game.GameManager>.instance)
		{
			Singleton<Assets.game.GameManager>.instance.onGameStartEvent -= AddCustomerListener;
		}
		base.OnDestroy();
	}

	private void InitializeShop()
	{
		_shop = Singleton<ShopManager>.instance.AddShop(ShopType, this);
	}

	protected override void OnTakeEntityDataPackage(EntityDataPackage pack)
	{
		base.OnTakeEntityDataPackage(pack);
		// careBoost is created only here and only for intel holders; OnStateChange later gives
		// this same instance to the killing hero.
		if (isIntelHolder)
		{
            careBoost = new EntityBoost(1f, false, BoostType.None, 100000f, null, null, "Enemy intel", -1, 1)
            {
                boostIcon = pack.icon
            };
		}
	}

	public override float ReceiveHit(float dmg, IAttackerControllable attacker, Skill skill)
	{
		// A teamless vendor ignores hits and reports zero damage; IsTargetable below also returns
		// false for it.
		if (EntityTeam == Team.None)
		{
			return 0f;
		}
		float num = base.ReceiveHit(dmg, attacker, skill);
		if (num > 0f && isIntelHolder && EntityTeam != Singleton<PlayerManager>.instance.LocalHeroTeam)
		{
			// The warning shows only if the previous damaging hit was over 60 s ago, and every
			// damaging hit resets the timer. For example, hits at 100, 150 and 200 show no second
			// message, because 150 + 60 = 210 is later than 200.
			if (vendorLastHitTime + 60f < Time.time)
			{
				PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(1.5f, "Your intel is attacked by " + attacker.EntityName);
			}
			vendorLastHitTime = Time.time;
		}
		return num;
	}

	protected override void OnStateChange(EntityState before, EntityState after)
	{
		base.OnStateChange(before, after);
		if (after == EntityState.Dead && isIntelHolder)
		{
			IAttackerControllable attackerControllable = ComputeLastKiller();
			// Only a hero killer steals intel; for any other killer, no event, boost or message
			// follows.
			if (attackerControllable.EntityType != EType.Hero)
			{
				return;
			}
			onIntelSteal(attackerControllable);
			// Owner is set before the boost is handed over, so the boost is tied to the killing
			// hero.
			careBoost.Owner = attackerControllable;
			attackerControllable.Controller.HandleEntityBoost(careBoost);
			if (Singleton<PlayerManager>.instance.LocalHero != null && Singleton<PlayerManager>.instance.LocalHero.Id == attackerControllable.Id)
			{
				PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(1.5f, "Go to spawn point and get your reward - you must not die!");
			}
            EffectManager.CreateStack("Enemy intel", (IEntityControllable)attackerControllable);
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDGameMessage.AddMessage(attackerControllable, GameMessageType.INTEL_STOLEN);
		}
	}

	public override bool IsTargetable
	{
		get
		{
			if (EntityTeam == Team.None)
			{
				return false;
			}
			return base.IsTargetable;
		}
		set
		{
			base.IsTargetable = value;
		}
	}

	public IShop Shop => _shop;

    public bool IsShopOpened { get; set; }

    protected override void InitVisuals(EntityInitValues initValues)
	{
		entityVisual = this.AddComponentIfMissing<VendorVisual>().Initialize(this, initValues);
		_vendorVisual = (VendorVisual)entityVisual;
	}

	public override void ReactOnClick(Vector3 pos)
	{
		base.ReactOnClick(pos);
		if (!Singleton<NetworkManager>.instance.Spectator && PlayerManager.InputDispatcher.Hero != null && EntityTeam == PlayerManager.InputDispatcher.Hero.EntityTeam)
		{
			// Outside spectator mode, clicking an allied vendor sends the local hero to the
			// clicked point.
			PlayerManager.InputDispatcher.MoveToPositionOnMap(pos);
		}
	}

	private void AddCustomerListener()
	{
		if (!(Singleton<PlayerManager>.instance.LocalHero == null))
		{
			// The listener is added at most once per game object, and only for vendors on the
			// local hero's team.
			if (base.gameObject.GetComponent<CustomerListener>() == null && EntityTeam == PlayerManager.InputDispatcher.Hero.EntityTeam)
			{
				CustomerListener customerListener = base.gameObject.AddComponent<CustomerListener>();
				customerListener.Setup(PlayerManager.InputDispatcher.Hero.LocalEntity as Attacker, this);
			}
		}
	}

	public void OpenShop(CustomerListener listener = null)
	{
        // The event is raised before the flag changes, so handlers still see the previous
        // IsShopOpened value; CloseShop follows the same order.
        onShopOpen(this);
        IsShopOpened = true;
	}

	public void CloseShop(CustomerListener listener = null)
	{
        onShopClose(this);
		IsShopOpened = false;
	}

	public ShopType GetShopType()
	{
		return ShopType;
	}

	public bool HasInCatchArea(IEntityControllable entity)
	{
		// With fewer than two catch points, the vendor falls back to a circle of radius
		// VendorShopRange around itself.
		if (targetCatchPoints2D == null || targetCatchPoints2D.Length < 2)
		{
			return HasInRange(entity, VendorShopRange);
		}
		return MathSupport.IsInPoly(targetCatchPoints2D, entity.QuadTreePosition);
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(base.transform.position, VendorShopRange);
		// The catch points are drawn as a closed outline, and the last segment joins the final
		// point back to the first.
		if (targetCatchPoints != null && targetCatchPoints.Length > 1)
		{
			for (int i = 0; i < targetCatchPoints.Length - 1; i++)
			{
				Gizmos.DrawLine(targetCatchPoints[i].position, targetCatchPoints[i + 1].position);
			}
			Gizmos.DrawLine(targetCatchPoints[targetCatchPoints.Length - 1].position, targetCatchPoints[0].position);
		}
	}
}
