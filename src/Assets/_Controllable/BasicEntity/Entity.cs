/*
 * Defines the abstract base component for in-game units. It holds team, type, state, the life,
 * armor and visibility preferences and the level, and registers the unit in EntityManager's lists
 * and the QuadTreeSystem quad tree. It also turns clicks into selection, movement, attack or skill
 * commands. Initialize must run before most members are usable: it rebuilds the preferences from
 * EntityInitValues, requests the data package through a callback, and on the first call only also
 * runs InitOnce and scales boundingSize. Property setters route changes through OnPropertyChanged,
 * which forwards them to the optional Sender for network sync. The State setter raises
 * onStateChanged, which Awake wires to OnStateChange to toggle collision and fire the death and
 * respawn events; Pop takes a pooled unit out of the lists and tree so it can be initialized
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets._Client;
using Assets._Common;
using Assets._Controller;
using Assets._Debug;
using Assets._Manager;
using Assets._Network.Codes;
using Assets._Network.Tools;
using QTree;
using UnityEngine;

namespace Assets._Controllable.BasicEntity {
/// <summary>
/// SelectionBase makes a Scene view click on any child renderer select this root object, which is
/// also where the entity's bounding box and radius gizmos are drawn.
/// </summary>
[SelectionBase]
public abstract class Entity : MonoBehaviour, IEntityControllable, IEntityPoolable {
	protected Entity()
	{
	}

	/// <summary>
	/// Squared distance limit used by GetIntersect2DPushDir: when the push collider's hit point is
	/// farther than this from the queried position, no push is returned. A value of 0.7 corresponds
	/// to a distance of about 0.84 units.
	/// </summary>
	public float acceptablePushSqrMagnitude = 0.7f;

	private System.Random random = new System.Random();

	/// <summary>
	/// Duration in seconds over which DistributeBody moves dissolveProgress from 0 to 1, and also
	/// the base of its restart window.
	/// </summary>
	public float deadHidingEnd = 5f;

	public float deadHidingStart = 4.5f;

	public bool isTargetable = true;

	public bool isSelectionVisible = true;

	/// <summary>
	/// Read and written through RespawnInterval, whose setter also sends the new value to the
	/// network.
	/// </summary>
	public float respawnInterval = 15f;

	/// <summary>
	/// Minimum number of seconds between two unforced quad-tree updates in UpdateQTree.
	/// </summary>
	public float treeUpdateInterval = 0.1f;

	/// <summary>
	/// Side length of the square quad-tree bounding rect, centred on the entity. The first
	/// Initialize multiplies it by the larger of the x and z local scales, and GetClosestPushPoint
	/// uses it as the soft push radius.
	/// </summary>
	public float boundingSize = 0.3f;

	public const float updateRegenInterval = 1f;

	public const float updateVisibilityInterval = 1f;

	public bool isAvoidable = true;

	/// <summary>
	/// TeamColor only returns allyColor, enemyColor or neutralColor; the other colors are public
	/// statics that code outside this class can read.
	/// </summary>
	public static Color localHeroMinimapColor = new Color(1f, .5f, 0f);
	public static Color allyColor = new Color(0f, .6f, 0f);
	public static Color enemyColor = new Color(.7f, 0f, 0f);
	public static Color neutralColor = new Color(.7f, .7f, 0f);
	public static Color westColor = new Color(20f / 255f, 150f / 255f, 250f / 255f);
	public static Color eastColor = new Color(241f / 255f, 79f / 255f, 56f / 255f);
	public static Color noneColor = new Color(.7f, .7f, .7f);

	public Assets._Debug.DebugOptions options = new Assets._Debug.DebugOptions();

	public ClickableObject clickableObject;
	/// <summary>
	/// When assigned, the push helpers raycast against this collider to find the entity's edge;
	/// when left empty, they fall back to the transform position and to radius or boundingSize.
	/// </summary>
	public Collider pushCollider;

	/// <summary>
	/// Circle radius added on each side in the HasInRange checks, used as the hard push radius, and
	/// drawn as the magenta gizmo sphere.
	/// </summary>
	public float radius;

	/// <summary>
	/// Raised by the State setter before the state field changes, with the old state, the new state
	/// and this entity as arguments.
	/// </summary>
	public event OnEntityStateChangedHandler onStateChanged;
	public event Action<IEntityControllable> onRespawn;
	public event Action<IEntityControllable> onDeath;
	public event Action<IEntityControllable> onClick;
	public event OnBoostChange onBoostReceive;
	public event OnBoostChange onBoostRemove;
	public event Action<IEntityControllable, float> onDyingProgressChange;

	public event Action<IEntityControllable, float, IAttackerControllable, Skill> onBeforeRecieveHit;
	public event Action<IEntityControllable, float, IAttackerControllable, Skill> onRecieveHit;
	public event Action<IEntityControllable, float, IAttackerControllable, Skill> onRecieveSupport;
	public event Action<IEntityControllable, IAttackerControllable> onUnderAttack;
	public event Action<IEntityControllable> onLevelUp;
	public event Action<IEntityControllable, bool> onRenderVisibleChange;
	public event Action<IEntityControllable> onUpdateRendering;
	public event Action<IEntityControllable> onCommand;
	public event Action<IEntityControllable, bool> onVisibleChange;
	public event Action<Entity> onDataPackageLoaded;
	public event Action<Vector3, Entity> onPositionChanged;
	public event Action onPostInitialize;

	public GameObject animationObject;
	public Assets._Animations.IAnimationController animationController;

	/// <summary>
	/// Empty until Initialize has cached the init values.
	/// </summary>
	public string CodeName
	{
		get
		{
			return this.initValuesCached != null ? this.initValuesCached.codeName : string.Empty;
		}
	}

	/// <summary>
	/// Set whenever OnStateChange sees a transition into Dead, and exposed through LastDeathTime.
	/// </summary>
	private float lastDeathTime;

	/// <summary>
	/// Fraction from 0 to 1 of the death dissolve, advanced by DistributeBody and reset to 0 on
	/// respawn and in Reset.
	/// </summary>
	protected float dissolveProgress = 0f;

	protected float dissolveStartTime = 0f;

	public SkinType skinType;

	public WeaponType weaponType;

	/// <summary>
	/// Applied as the team in Awake only while PlayerManager has no local hero; otherwise the team
	/// stays unset until Initialize assigns it.
	/// </summary>
	public Team awakeTeam;

	public bool isColorable;

	private Team team;

	/// <summary>
	/// Serialized so the type can be set in the editor. Changing it at runtime should go through
	/// the EntityType setter, which keeps EntityManager's lists consistent.
	/// </summary>
	[SerializeField]
	protected EType entityType;

	protected IEntityController controller;

	/// <summary>
	/// The preference objects below are all recreated by every Initialize call, so boosts and
	/// loggers from a previous pooled use are dropped.
	/// </summary>
	protected _EntityPreferences.LifeManaPreference life;
	protected internal _EntityPreferences.SimplePreference lifeRegen;
	protected _EntityPreferences.ArmorPreference armor;
	protected _EntityPreferences.ArmorPreference magicResistance;
	protected _EntityPreferences.SimplePreference visibilityRange;
	protected _EntityPreferences.SimplePreference chanceToBeSeen;
	/// <summary>
	/// Holds boosts of BoostType.None, which change none of this class's stats but still appear in
	/// NonEffectBoosts and AllCollectedBoosts.
	/// </summary>
	private _EntityPreferences.SimplePreference nonEffectBoosts;
	/// <summary>
	/// IsHypothermic reports true while this preference's full value is above zero.
	/// </summary>
	private _EntityPreferences.SimplePreference hypothermia;
	protected _EntityPreferences.Level level;

	private float initTime;

	protected float timeMaterialEffectLimit;

	private bool isVisibleForEnemies;
	/// <summary>
	/// Stores Time.frameCount (a frame number), not seconds.
	/// </summary>
	private float lastVisibilityUpdate;

	public bool isActive;

	public Texture2D forceAvatarTexture;
	public Transform forceHitEffect;
	public Transform afterKillEffect;

	/// <summary>
	/// Filled from the MainRenderer component in UpdateRendering. While it is null, shootOffset
	/// relative to Position is used instead.
	/// </summary>
	private Transform shootOffsetTransform;
	protected Vector3 shootOffset;

	protected float lastBoundingUpdateTime;
	protected BoundingRect savedRect;
	protected BoundingRect boundingRect;

	protected GoldInitValues givenGoldVals;
	protected ExpInitValues givenExpVals;

	protected int pawnId;

	private EntityInitValues initValuesCached;

	protected MorphEffect morphEffect;

	/// <summary>
	/// Local redirect list, used by DamageRedirectList only when there is no Sender.
	/// </summary>
	private SendableList<DamageRedirectInfo> damageRedirectList;

	protected EntityVisual entityVisual;

	/// <summary>
	/// Set in OnDestroy so MainRenderer stops returning or creating renderers on a destroyed
	/// object.
	/// </summary>
	private bool isDestroyed;
	private bool isManualRespawning;

	public Assets._Network.Sender.BasicEntity.EntitySender Sender;

	/// <summary>
	/// Requires Initialize to have run, because it reads the cached init values without a null
	/// check.
	/// </summary>
	public virtual String SkillDataPackageName
	{
		get
		{
			return this.initValuesCached.dataPackage;
		}
	}

	/// <summary>
	/// Unity calls this once per component, before any Initialize, so the OnStateChange
	/// subscription below is made once even when a pooled entity is initialized many times. Setting
	/// Active to true also activates the GameObject.
	/// </summary>
	public virtual void Awake()
	{
		if (PlayerManager.instance.LocalHero == null)
		{
			this.team = this.awakeTeam;
		}

		this.trans = this.transform;
		this.State = EntityState.Stay;

		this.UpdateRendering();

		this.Active = true;
		this.onStateChanged += this.OnStateChange;
	}

	/// <summary>
	/// The order matters: InitOnce runs only on the first call, while Reinitialize runs on every
	/// call but before the cached values, team and Id are replaced, so overrides must use the
	/// parameters rather than those fields. The inited flag is only set at the end, so each Inited
	/// check inside this method still sees false on the first call.
	/// </summary>
	public virtual void Initialize(IEntityController controller, EntityInitValues initValues, Team team, int entityId = 0)
	{
		if (!this.Inited)
		{
			this.InitOnce(controller, initValues, team, entityId);
		}

		this.Reinitialize(controller, initValues, team, entityId);

		this.initValuesCached = initValues;
		this.team = team;

		this.Id = entityId;

		this.EntityName = string.IsNullOrEmpty(initValues.entityName) ? string.Empty : initValues.entityName;
		// The localized name is taken only when entityName is non-empty; otherwise both names
		// become empty.
		this.LocalizedEntityName = string.IsNullOrEmpty(initValues.entityName) ? string.Empty : initValues.localizedEntityName;

		this.armor = new _EntityPreferences.ArmorPreference(initValues.armor);
		this.life = new _EntityPreferences.LifeManaPreference(initValues.maxLife);
		this.lifeRegen = new _EntityPreferences.SimplePreference(initValues.lifeRegen);
		this.magicResistance = new _EntityPreferences.ArmorPreference(initValues.magicResistance);
		this.visibilityRange = new _EntityPreferences.SimplePreference(initValues.visibilityRange);
		// A base chance of 1 keeps IsVisible true (the threshold is 0.05) until boosts lower it.
		this.chanceToBeSeen = new _EntityPreferences.SimplePreference(1.0f);
		this.nonEffectBoosts = new _EntityPreferences.SimplePreference(0.0f);
		this.hypothermia = new _EntityPreferences.SimplePreference(0.0f);

		this.damageRedirectList = new SendableList<DamageRedirectInfo>();

		this.givenGoldVals = initValues.goldValues;
		this.givenExpVals = initValues.expValues;

		// The level is built with OnPreferenceChange as its callback, so stat gains from levelling
		// flow into the life, regen, armor, resistance and visibility preferences.
		this.level = new _EntityPreferences.Level(initValues.afterLvlBoost.ToStatistics(), this.OnPreferenceChange, this);

		// Only the first Initialize requests the data package; a pooled entity keeps the package
		// already parented under it.
		if (!this.Inited)
		{
			this.LoadEntityDataPackage();
		}

		this.isVisibleForEnemies = !initValues.isInvisibleForEnemies;
		this.controller = controller;

		this.trans = this.transform;
		if (this.clickableObject != null)
		{
			// The handler is assigned, not added, so repeated Initialize calls do not stack click
			// handlers.
			this.clickableObject.onClick = this.ReactOnClick;
		}
		this.State = EntityState.Stay;
		// The entity is listed under its current team and type; the EntityTeam and EntityType
		// setters depend on it being present so they can remove and re-add it.
		EntityManager.instance.AddEntityToList(this);

		this.UpdateRendering();

		// Scale is applied to boundingSize on the first Initialize only, so a pooled entity keeps
		// the same size when it is initialized again.
		if (!this.Inited)
		{
			// For example, boundingSize 0.3 with local scale (2, 1, 3) becomes 0.3 × 3 = 0.9.
			this.boundingSize = this.boundingSize * Mathf.Max(this.trans.localScale.x, this.trans.localScale.z);
		}

		// Minions and workers get a rect at the origin, and it gets their real position on the
		// next UpdateQTree. Other types are centred now: at position (10, 0, 4) with size 0.9, the
		// rect starts at (9.55, 3.55).
		if (this.entityType == EType.Minion || this.entityType == EType.Worker)
		{
			this.boundingRect = new QTree.BoundingRect(0, 0, this.boundingSize, this.boundingSize);
		}
		else
		{
			this.boundingRect = new QTree.BoundingRect(this.trans.position.x - (this.boundingSize * 0.5f), this.trans.position.z - (this.boundingSize * 0.5f), this.boundingSize, this.boundingSize);
		}

		// boundingRect has to be set before this insert, since the tree places the entity by its
		// rect.
		QuadTreeSystem.instance.QuadTree.Insert(this);
		this.lastBoundingUpdateTime = Time.time;

		// An untargetable entity has its click collider disabled so clicks pass through to
		// whatever lies behind it.
		if (!this.isTargetable && this.clickableObject != null)
		{
			this.clickableObject.GetComponent<Collider>().enabled = false;
		}

		// The level object is new on each Initialize, so this registration does not pile up across
		// pooled reuses.
		this.AddOnLevelUpDelegate(this.OnLevelUp);

		this.InitVisuals(initValues);

		// A controller that is already set is kept; otherwise the first
		// AbstractAnimationController found in the children is used.
		this.animationController = this.animationController ?? this.GetComponentInChildren<Assets._Animations.AbstractAnimationController>();

		this.inited = true;
		this.initTime = Time.time;
		this.enabled = true;
	}

	protected virtual void Reinitialize(IEntityController controller, EntityInitValues initValues, Team team, int entityId)
	{
	}

	protected virtual void InitOnce(IEntityController controller, EntityInitValues initValues, Team team, int entityId) {}

	/// <summary>
	/// Reuses an existing EntityVisual on the GameObject, so re-initializing a pooled entity does
	/// not add a second one.
	/// </summary>
	protected virtual void InitVisuals(EntityInitValues initVals)
	{
		this.entityVisual = this.AddComponentIfMissing<EntityVisual>().Initialize(this, initVals);
	}

	protected T AddComponentIfMissing<T>() where T:Component
	{
		var component = this.GetComponent<T>();
		if (component != null)
		{
			return component;
		}
		return this.gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Unity also sends Reset in the editor when the component is added or reset; the Inited guard
	/// turns that into a no-op. At runtime it restores full life and clears the dissolve.
	/// </summary>
	public virtual void Reset()
	{
		if (!this.Inited)
		{
			return;
		}
		// Going through the LostLife setter also sends the change when a Sender exists.
		this.LostLife = 0;
		this.dissolveProgress = 0;
	}

	/// <summary>
	/// An empty package name loads nothing. During the loading game state, the entity joins
	/// LoadingGameState's waiting list so loading waits until OnTakeEntityDataPackage removes it.
	/// Any exception is logged and swallowed, so Initialize continues without a package.
	/// </summary>
	private void LoadEntityDataPackage()
	{
		try
		{
			if (String.IsNullOrEmpty(this.initValuesCached.dataPackage)) {return;}
            if(GameStateManager.Current.Type == GameStateType.LoadingGame)
            {
                (GameStateManager.Current.State as LoadingGameState).AddMeToWaitingList(this);
            }
			DataPackageManager.instance.TakeEntityPackage(this.initValuesCached.dataPackage, this.OnTakeEntityDataPackage);
		}
		catch (Exception ex)
		{
			Debug.LogError("Unable to load data package for: " + this.name + "\n" + ex, this);
		}
	}

	/// <summary>
	/// Callback from DataPackageManager. It parents the package under this entity at local zero and
	/// takes the package icon unless forceAvatarTexture is set. It instantiates the sound prefab
	/// only if no audio entity exists yet, and registers the bullet and effect prefabs with
	/// EffectManager. It raises onDataPackageLoaded last, so listeners see the finished setup.
	/// </summary>
	protected virtual void OnTakeEntityDataPackage(EntityDataPackage pack)
	{
        if(GameStateManager.Current.Type == GameStateType.LoadingGame)
        {
            (GameStateManager.Current.State as LoadingGameState).RemovedMeFromWaitingList(this);
        }
		this.DataPackage = pack;
		pack.transform.parent = this.transform;
		pack.transform.localPosition = Vector3.zero;
		pack.name += "_DataPackage";

		if (this.forceAvatarTexture == null)
		{
			this.Icon = pack.icon;
		}

		if (pack.sounds != null && this.audioEntity == null)
		{
			AudioEntity audioEntity;
			audioEntity = ((AudioEntity)Instantiate(pack.sounds));
			audioEntity.SetTargetEntity(this);
			audioEntity.name += "_AudioPackage";
			this.audioEntity = audioEntity;
		}

		if (pack.afterKillPrefab != null)
		{
			this.afterKillEffect = pack.afterKillPrefab;
		}

		if (pack.bullet != null)
		{
			EffectManager.instance.AddBulletEffectToList(pack.bullet);
		}

		if (pack.effectPack != null && pack.effectPack.effects != null)
		{
			foreach (EntityDataEffectPackage.Effect effect in pack.effectPack.effects)
			{
				EffectManager.instance.AddFXToList(effect.prefab);
			}
		}

		if (this.onDataPackageLoaded != null)
		{
			this.onDataPackageLoaded(this);
		}
	}

	public bool HasInVisibilityRange(IEntityControllable target, float margin = 0)
	{
		return this.HasInRange(target, this.VisibilityRange + margin);
	}

	/// <summary>
	/// Edge-to-edge check: both radii are added to the range, and squared values are compared to
	/// avoid a square root. For radii 0.5 and 1 with range 3, the limit is 4.5, squared 20.25; at a
	/// distance of 4 (16) it returns true. The comparison is strict, so a distance of exactly 4.5
	/// is out of range.
	/// </summary>
	public bool HasInRange(IEntityControllable target, float range)
	{
		if (target == null)
		{
			return false;
		}
		float desiredRange = this.Radius + (float)range + target.Radius;
		float desiredRange2 = desiredRange * desiredRange;
		float distance2 = (this.Position - target.Position).sqrMagnitude;

		return distance2 < desiredRange2;
	}

	/// <summary>
	/// Point variant: only this entity's radius widens the range.
	/// </summary>
	public bool HasInRange(Vector3 targetPoint, float range)
	{
		float desiredRange = this.Radius + (float)range;
		float desiredRange2 = desiredRange * desiredRange;
		float distance2 = (this.Position - targetPoint).sqrMagnitude;

		return distance2 < desiredRange2;
	}

	public bool HasInLineOfSight(IEntityControllable target)
	{
		return true;
	}

	/// <summary>
	/// Throttled: with treeUpdateInterval 0.1 and the last update at 5.0, an unforced call updates
	/// only once Time.time passes 5.1. The rect is recentred on the current x and z, and the tree's
	/// UpdateItem is asked to move the entity.
	/// </summary>
	public virtual void UpdateQTree(bool force = false)
	{
		if (QuadTreeSystem.instance == null)
		{
			Debug.LogError("Use quadtree befor initialize in object " + this.name);
			return;
		}

		if (this.lastBoundingUpdateTime + this.treeUpdateInterval < Time.time || force)
		{
			this.QuadTreePosition = new Vector2(this.trans.position.x, this.trans.position.z);
			this.lastBoundingUpdateTime = Time.time;
			this.boundingRect = new QTree.BoundingRect(this.QuadTreePosition.x - (this.boundingSize * 0.5f), this.QuadTreePosition.y - (this.boundingSize * 0.5f), this.boundingSize, this.boundingSize);
			QuadTreeSystem.instance.QuadTree.UpdateItem(this);
		}
	}

	/// <summary>
	/// Collects every child renderer, including inactive ones, appends the component's own renderer
	/// if it has one, and sorts them nearest to the entity root first. The main renderer comes from
	/// a MainRenderer component if present, else from the own renderer, else from the nearest
	/// renderer in the list.
	/// </summary>
	public virtual void UpdateRendering()
	{
		UnityEngine.Renderer[] renderers = this.trans.GetComponentsInChildren<UnityEngine.Renderer>(true);

		if (this.renderer == null)
		{
			this.renderers = renderers;
		}
		else
		{
			this.renderers = new Renderer[renderers.Length + 1];
			for (int i = 0; i < renderers.Length; i++)
			{
				this.renderers[i] = renderers[i];
			}
			this.renderers[this.renderers.Length - 1] = this.renderer;
		}

		// The sort puts the renderer closest to the root first, which the fallback choice below
		// relies on.
		Array.Sort(this.renderers, (r1, r2) => (r1.transform.position - this.trans.position).sqrMagnitude.CompareTo((r2.transform.position - this.trans.position).sqrMagnitude));

		this.mainRendererComponent = this.transform.GetComponentInChildren<MainRenderer>();

		if (this.mainRendererComponent != null)
		{
			this.mainRenderer = this.mainRendererComponent.mainRenderer;
			this.shootOffsetTransform = this.mainRendererComponent.shootOffsetTransform;
		}
		else
		{
			this.mainRenderer = this.renderer;
			if (this.mainRenderer == null && this.renderers.Length > 0)
			{
				// A first renderer whose name contains "hadow" (such as Shadow or shadow) is
				// passed over for the next one, but only when a second renderer exists.
				if (this.renderers[0].name.Contains("hadow") && this.renderers.Length > 1)
				{
					this.mainRenderer = this.renderers[1];
				}
				else
				{
					this.mainRenderer = this.renderers[0];
				}
			}
		}

		// Without a main renderer there is nothing to watch, so onUpdateRendering is not raised.
		if (this.mainRenderer == null) {return;}

		if (this.clickableObject != null)
		{
			this.clickableObject.UpdateRenderer();
		}

		var checker = this.mainRenderer.GetComponent<RenderChecker>();
		// The visibility handler is subscribed only when the RenderChecker is newly added, so
		// repeated UpdateRendering calls do not subscribe twice.
		if (checker == null)
		{
			checker = this.mainRenderer.gameObject.AddComponent<RenderChecker>();
			checker.onVisibleChange += this.OnVisibleChange;
		}

		if (this.onUpdateRendering != null)
		{
			this.onUpdateRendering(this);
		}

	}

	/// <summary>
	/// Called by RenderChecker when the main renderer's camera visibility changes.
	/// </summary>
	public void OnVisibleChange(GameObject go, bool isVisible)
	{
		if (this.onVisibleChange != null)
		{
			this.onVisibleChange(this, isVisible);
		}

		// A dead entity that leaves view with its main renderer disabled is sunk 2 units via
		// PositionNonSync, which sends nothing over the network. Spawns, chests and vendors are
		// excluded, and each qualifying event sinks the entity again.
		if (!isVisible && !this.mainRenderer.enabled && this.State == EntityState.Dead && this.EntityType != EType.Spawn && this.EntityType != EType.Chest && this.EntityType != EType.Vendor)
		{
			this.PositionNonSync -= new Vector3(0, 2f, 0);
		}
		this.lastVisibilityUpdate = Time.frameCount;
		if (this.onRenderVisibleChange != null)
		{
			this.onRenderVisibleChange(this, isVisible);
		}
	}

	public Quaternion Rotation
	{
		get {return this.trans.rotation;}
		set {this.trans.rotation = value;}
	}

	public SkinType SkinType
	{
		get { return this.skinType;}
		set
		{
			this.OnPropertyChanged(EntityProperty.SkinType, value);
			this.skinType = value;
		}
	}

	/// <summary>
	/// Decides what a click on this entity means for the local player. Each early branch that gives
	/// up on the entity forwards the click to the terrain at the entity's height, so it becomes a
	/// ground click.
	/// </summary>
	public virtual void ReactOnClick(Vector3 pos)
	{
		var localHero = PlayerManager.instance.LocalHero;
		var controller = PlayerManager.InputDispatcher;
		// Because && binds tighter than ||, the last condition is that a targeted skill is pending
		// and its targeting type is None. Any one of the listed conditions turns the click into a
		// terrain click.
		if (!this.inited || DrawSkillCatcher.instance.IsDrawingSkill || Mathf.Approximately(this.ChanceToBeSeen, 0f) || !this.MainRenderer.isVisible || this.State == EntityState.Dead || InputManager.Controller.CurrentTargetSkill != null && InputManager.Controller.CurrentTargetSkill.TargetingType == Skill.TargetType.None)
		{
			pos.y = this.Position.y;
			terrain.TerrainMap.onClick(pos);
			return;
		}
		if (this.onClick != null)
		{
			this.onClick(this);
		}
		// Without a local hero the click only selects the entity.
		if (localHero == null)
		{
			SelectionManager.instance.Select(this);
			return;
		}
		// A confused hero is sent to a random point within 10 units of the click instead,
		// flattened to the entity's height.
		if (localHero.IsConfused)
		{
			pos += UnityEngine.Random.insideUnitSphere * 10.0f;
			pos.y = this.Position.y;
			MovePointer.instance.SetTarget(pos);
			controller.MoveToPositionOnMap(pos);
			return;
		}

		// Entities the hero cannot target are only selected (if selection is visible); otherwise
		// the click goes to the terrain.
		if (!this.IsTargetableBy(localHero))
		{	
			if (this.isSelectionVisible)
			{
				SelectionManager.instance.Select(this);
			}
			else
			{
				pos.y = this.Position.y;
				terrain.TerrainMap.onClick(pos);
			}
			return;
		}

		// The event is raised on the hero's entity, not on the clicked one.
		if (localHero.LocalEntity.onCommand != null)
		{
			localHero.LocalEntity.onCommand(this);
		}

		if (InputManager.Controller.CurrentTargetSkill != null)
		{
			// Only targeted shot, support or any-target skills are cast on this entity; other
			// pending skills treat the click as a ground point.
			if (InputManager.Controller.CurrentTargetSkill.Type == SkillType.TargetShot || InputManager.Controller.CurrentTargetSkill.Type == SkillType.TargetSupport || InputManager.Controller.CurrentTargetSkill.Type == SkillType.TargetAny)
			{
				if (this.isSelectionVisible)
				{
					SelectionManager.instance.Select(this, true);
				}
				var dispatcher = PlayerManager.InputDispatcher;
				dispatcher.UseSkill(InputManager.Controller.CurrentTargetSkill, this);
			}
			else
			{
				pos.y = this.Position.y;
				terrain.TerrainMap.onClick(pos);
			}
		}
		else
		{
			// A click on a same-team unit is a ground move. A same-team vendor skips this branch
			// and reaches AttackOrFollow, and clicking the hero itself, whose Id is the same,
			// falls through to a ground click.
			if (this.EntityTeam == localHero.EntityTeam && this.EntityType != EType.Vendor)
			{
				pos.y = this.Position.y;
				terrain.TerrainMap.onClick(pos);
			}
			else if (localHero.Id != this.Id)
			{
				if (this.isSelectionVisible)
				{
					SelectionManager.instance.Select(this, true);
				}
				var dispatcher = PlayerManager.InputDispatcher;
				dispatcher.AttackOrFollow(this);
			}
			else
			{
				pos.y = this.Position.y;
				terrain.TerrainMap.onClick(pos);
			}
		}
	}

	protected Transform trans;
	public Transform Trans
	{
		get {return this.trans;}
	}

	/// <summary>
	/// Moves the transform without sending a Position message; use Position when the change has to
	/// be synced.
	/// </summary>
	public Vector3 PositionNonSync
	{
		get {return this.trans == null ? Vector3.zero : this.trans.position;}
		set
		{
			this.trans.position = value;
			// The quad tree follows position changes only when the qtree debug option is on, and
			// this update is throttled.
			if (DebugManager.options[DebugOption.qtree])
			{
				this.UpdateQTree(false);
			}
			if (this.Position.x != value.x || this.Position.y != value.y || this.Position.z != value.z)
			{
				if (this.onPositionChanged != null)
				{
					this.onPositionChanged(value, this);
				}
			}
		}
	}

	public Vector3 Position
	{
		get {return this.trans == null ? Vector3.zero : this.trans.position;}
		set
		{
			bool positionChanged = false;
			// The change check runs before the transform is moved, so Position and State messages
			// and onPositionChanged happen only for a real move.
			if (this.Position.x != value.x || this.Position.y != value.y || this.Position.z != value.z)
			{
				positionChanged = true;

				this.OnPropertyChanged(EntityProperty.Position, value);
				this.OnPropertyChanged(EntityProperty.State, this.State);
			}
			this.trans.position = value;
			if (DebugManager.options[DebugOption.qtree])
			{
				this.UpdateQTree();
			}

			if (positionChanged && this.onPositionChanged != null)
			{
				this.onPositionChanged(value, this);
			}
		}
	}

	/// <summary>
	/// Holds world x in x and world z in y, as used for the 2D quad-tree rects.
	/// </summary>
	public Vector2 QuadTreePosition {get; private set;}

	/// <summary>
	/// Like PositionNonSync, but forces an immediate quad-tree update, bypassing the throttle.
	/// </summary>
	public virtual Vector3 FixedPositionNonSync
	{
		get {return this.Position;}
		set
		{
			this.PositionNonSync = value;
			this.UpdateQTree(true);
		}
	}

	/// <summary>
	/// Sends a reliable FixedPosition message, then moves without the Position message and forces
	/// the quad-tree update.
	/// </summary>
	public virtual Vector3 FixedPosition
	{
		get {return this.Position;}
		set
		{
			this.OnPropertyChanged(EntityProperty.FixedPosition, value, true);
			this.PositionNonSync = value;
			this.UpdateQTree(true);
		}
	}

	/// <summary>
	/// After OnDestroy this returns null. Otherwise a missing main renderer is replaced by adding a
	/// MeshRenderer, so the getter can add a component as a side effect.
	/// </summary>
	public Renderer MainRenderer
	{
		get 
		{
			if (this.isDestroyed) {return null;}
			if (this.mainRenderer == null && this.gameObject != null) {this.mainRenderer = this.gameObject.AddComponent<MeshRenderer>();}
			return this.mainRenderer;
		}
	}

	protected Renderer mainRenderer;

	public Renderer[] Renderers
	{
		get {return this.renderers;}
	}
	protected Renderer[] renderers;

	public MainRenderer MainRendererComponent
	{
		get {return this.mainRendererComponent;}
	}
	protected MainRenderer mainRendererComponent;

	public Vector3 ShootOffset
	{
		// Returns the offset relative to the entity's position: from the shoot transform when
		// there is one, else the stored shootOffset.
		get {return this.shootOffsetTransform == null ? this.shootOffset : this.shootOffsetTransform.position - this.Position;}
	}

	public Transform ShootOffsetTransform
	{
		get 
		{
			if (this.shootOffsetTransform == null)
			{
				return this.trans;
			}
			return this.shootOffsetTransform;
		}
	}

	public Vector3 ShootStartPosition
	{
		get 
		{
			if (this.shootOffsetTransform == null)
			{
				return this.shootOffset + this.Position;
			}
			return this.shootOffsetTransform.position;
		}
	}

	/// <summary>
	/// Prefers the MainRenderer component's hitTarget, then the shoot offset transform, which
	/// itself falls back to the root transform.
	/// </summary>
	public Transform HitTargetTransform
	{
		get
		{
			if (this.mainRendererComponent == null)
			{
				return this.ShootOffsetTransform;
			}

			else if (this.mainRendererComponent.hitTarget != null)
			{
				return this.mainRendererComponent.hitTarget;
			}
			return this.ShootOffsetTransform;
		}
	}

	public bool IsHero
	{
		get {return this.entityType == EType.Hero;}
	}

	public float InitTime
	{
		get {return this.initTime;}
	}

	private int id;
	public int Id
	{
		get {return this.id;}
		protected internal set {this.id = value;}
	}

	public float StartTime { get; protected set; }

	private string _entityName;
	public virtual String EntityName
	{
		get {return this._entityName;}
		set
		{
			this.OnPropertyChanged(EntityProperty.Name, value, true);
			this._entityName = value;
		}
	}
	public virtual String LocalizedEntityName {get; set;}

	public IEntityController Controller
	{
		get {return this.controller;}
	}
	public Entity LocalEntity
	{
		get {return this;}
	}
	/// <summary>
	/// Goes through the controller, so it requires Initialize; the controller's entity may be a
	/// different object from this component.
	/// </summary>
	public IEntityControllable IEntity
	{
		get {return this.Controller.Entity;}
	}

	/// <summary>
	/// After initialization, the entity is removed and re-added around the change so EntityManager
	/// files it under the new team. Initialize writes the team field directly instead.
	/// </summary>
	public Team EntityTeam
	{
		get {return this.team;}
		set
		{
			if (this.inited)
			{
				EntityManager.instance.RemoveEntityFromList(this);
			}
			this.team = value;
			if (this.inited)
			{
				EntityManager.instance.AddEntityToList(this);
			}
		}
	}

	/// <summary>
	/// East and West map to each other; any other team yields None.
	/// </summary>
	public Team TeamOfEnemy
	{
		get 
		{
			if (this.EntityTeam == Team.East) {
				return Team.West;
			} 
			if (this.EntityTeam == Team.West) {
				return Team.East;
			}
			return Team.None;
		}
	}

	/// <summary>
	/// All four conditions must hold; defender is checked for null before any of its members are
	/// used.
	/// </summary>
	public virtual bool CanTargetEnemy(IEntityControllable defender)
	{
		return 
			defender != null && 
			defender.IsTargetableBy(this) && 
			this.IsEnemy(defender) && 
			defender.IsVisible;
	}

	public bool IsEnemy(IEntityControllable defender)
	{
		return this.IsEnemyTeam(defender.EntityTeam);
	}

	public bool IsEnemyTeam(Team defenderTeam)
	{
		return this.EntityTeam.IsEnemy(defenderTeam);
	}

	/// <summary>
	/// A dead entity is never targetable, whatever the flag says. The setter sends the flag
	/// reliably and toggles the click collider to match.
	/// </summary>
	public virtual bool IsTargetable
	{
		get {return this.isTargetable && this.State != EntityState.Dead;}
		set
		{
			this.OnPropertyChanged(EntityProperty.IsTargetable, value, true);
			this.isTargetable = value;
			if (this.clickableObject != null)
			{
				this.clickableObject.GetComponent<Collider>().enabled = value;
			}
		}
	}

	public virtual bool IsTargetableBy(IEntityControllable attacker)
	{
		return this.IsTargetable && this.IsAlive && this.IsVisible;
	}

	public virtual bool IsForcedToMove
	{
		get {return false;}
	}

	public virtual bool IsSlidingOrFlying
	{
		get {return false;}
	}

	/// <summary>
	/// Turning the entity off also deactivates its GameObject and removes it from the quad tree;
	/// turning it on does not re-insert it.
	/// </summary>
	public virtual bool Active
	{
		get {return this.isActive;}
		set
		{
			this.OnPropertyChanged(EntityProperty.Active, value, true);
			this.gameObject.SetActive(value);
			this.isActive = value;
			if (!value && QuadTreeSystem.instance != null)
			{
				QuadTreeSystem.instance.QuadTree.Remove(this);
			}
		}
	}

	/// <summary>
	/// Network-facing state setter. For Dead, the state and position messages go out before State
	/// is applied. For other states they go out after it, and only if the State setter actually
	/// kept the value, since an override may refuse it.
	/// </summary>
	public EntityState StateSync
	{
		set
		{
			var valueChanged = this.state != value;

			if (value == EntityState.Dead)
			{				
				if (this.Sender != null && valueChanged)
				{
					this.OnPropertyChanged(EntityProperty.State, value, true);
					this.OnPropertyChanged(EntityProperty.Position, this.Position, true);
				}
				this.State = value;
			}
			else
			{
				this.State = value;
				if (this.Sender != null && valueChanged && this.state == value)
				{
					this.OnPropertyChanged(EntityProperty.State, value, true);
					this.OnPropertyChanged(EntityProperty.Position, this.Position, true);
				}
			}
		}
	}

	/// <summary>
	/// Equal values return early, so listeners never see a no-op change. onStateChanged and
	/// UpdateAnimation run while the state field still holds the old value; lastState and state are
	/// updated only at the end.
	/// </summary>
	public virtual EntityState State
	{
		get {return this.state;}
		set
		{
			if (this.state == value) {return;}

			this.OnPropertyChanged(EntityProperty.State, value, true);
			this.OnPropertyChanged(EntityProperty.Position, this.Position, true);
			this.lastStateChangeTime = Time.time;
			if (this.onStateChanged != null)
			{
				this.onStateChanged(this.state, value, this);
			}

			this.UpdateAnimation(this.state, value);
			this.lastState = this.state;
			this.state = value;
		}
	}

	protected virtual void UpdateAnimation(EntityState before, EntityState after) 
	{
		if (this.animationController != null)
		{
			// The state enum is cast to a byte and passed as the animation state at normal speed.
			this.animationController.SetState((byte)after, 1f, -1, 0, AnimStateBoosts.None);
		}
	}

	public virtual ExtendedState ExtendedState
	{
		get {return this.extendedState;}
		set
		{
			if (this.extendedState == value) {return;}
			this.OnPropertyChanged(EntityProperty.ExtendedState, value, true);
			this.extendedState = value;
		}
	}

	/// <summary>
	/// True only if every bit of the mask is set: with mask A|B and state A it returns false. An
	/// empty mask always returns true.
	/// </summary>
	public virtual bool InState(ExtendedState stateMask)
	{
		return (this.extendedState & stateMask) == stateMask;
	}

	/// <summary>
	/// Goes through the controller's entity, so the ExtendedState setter (and its network message)
	/// runs on that entity; this requires a controller.
	/// </summary>
	public virtual void SetState(ExtendedState state, bool value)
	{
		if (value)
		{
			this.thisEntity.ExtendedState |= state;
		}else
		{
			this.thisEntity.ExtendedState &= ~state;
		}
	}

	protected float lastStateChangeTime;
	protected EntityState state;
	private ExtendedState extendedState;
	protected EntityState lastState;
	public EntityState LastState
	{
		get {return this.lastState;}
	}

	[Obsolete("There should be no reason to use this. Inherited State property should always call base implementation.")]
	protected void FireOnEntityStateChange(EntityState before, EntityState after)
	{
		if (this.onStateChanged != null)
		{
			this.onStateChanged(before, after, this);
		}
	}

	public Color TeamColor
	{
		get
		{
			// Allies are entities on NetworkManager's player team. Jungle, the zero team value and
			// Spectator count as neutral, and everything else is an enemy.
			if (this.team == NetworkManager.instance.PlayerTeam)
			{
				return allyColor;
			}
			if (this.team == Team.Jungle || this.team == 0 || this.team == Team.Spectator)
			{
				return neutralColor;
			}
			return enemyColor;
		}
	}

	/// <summary>
	/// Bridge from the onStateChanged event, subscribed in Awake, to the protected overload. A
	/// sender other than this entity is logged but still handled.
	/// </summary>
	void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
	{
		if (entity != this) 
		{
			Debug.LogError(this + " OnStateChange is subscribed to another entity?");
		}
		this.OnStateChange(before, after);
	}

	/// <summary>
	/// On entering Dead, it raises onDeath, disables collision and records the death time. On
	/// leaving Dead, it re-enables collision, forces a quad-tree update, raises onRespawn and
	/// clears the dissolve. Since the State setter skips equal values, the before != after check
	/// always passes here.
	/// </summary>
	protected virtual void OnStateChange(EntityState before, EntityState after)
	{
		if (after == EntityState.Dead)
		{
			if (before != after && this.onDeath != null)
			{
				this.onDeath(this);
			}
			this.TurnColision(false);
			this.SetRevaler(false);
			// Restarting the timer postpones the next throttled quad-tree update of a dead entity.
			this.lastBoundingUpdateTime = Time.time;
			this.lastDeathTime = Time.time;
		}
		else if (before == EntityState.Dead)
		{
			this.TurnColision(true);
			this.UpdateQTree(true);
			this.SetRevaler(true);
			if (this.onRespawn != null)
			{
				this.onRespawn(this);
			}
			this.dissolveProgress = 0f;
			this.lastBoundingUpdateTime = Time.time;
		}
	}

	public bool IsStateEqualStay()
	{
		return this.State == EntityState.Stay;
	}

	/// <summary>
	/// Enables or disables only the first blocking component found, in this order: EntityAvoidance,
	/// then CharacterController, then any Collider. When enabling, the clickable object is always
	/// switched on. When disabling, it is left on if its name matches the entity's name.
	/// </summary>
	public void TurnColision(bool ON)
	{
		if(ON)
		{
			var ea = this.GetComponent<Assets._Pathfinding.EntityAvoidance>();
			if(ea) { ea.enabled = true; }
			else
			{
				var cc = this.GetComponent<CharacterController>();
				if(cc){ cc.enabled = true;}
				else
				{
					var colider = this.GetComponent<Collider>();
					if(colider) 
					{colider.enabled = true;} 
				}
			}
			if(this.clickableObject == null)
			{
				Debug.LogError("clickableObjectis null in "+this.name);
				return;
			}
			this.clickableObject.enabled = true;
		}
		else 
		{
			var ea = this.GetComponent<Assets._Pathfinding.EntityAvoidance>();
			if(ea) { ea.enabled = false; }
			else
			{
				var cc =this.GetComponent<CharacterController>();
				if(cc){ cc.enabled = false;}
				else
				{
					var colider = this.GetComponent<Collider>();
					if(colider) 
					{colider.enabled = false;}
				}
			}
			if(this.clickableObject == null)
			{
				Debug.LogError("clickableObjectis null in "+this.name);
				return;
			}
			if(this.clickableObject.name != this.name)
			{
				this.clickableObject.enabled = false;
			}
		}
	}

	public void SetRevaler(bool enable)
	{

	}

	public float LastStateChangeTime {
		get {
			return this.lastStateChangeTime;
		}	
	}

	public bool IsVisibleForEnemies 
	{
		get {return this.isVisibleForEnemies;}
		set
		{
			this.OnPropertyChanged(EntityProperty.VisibleForEnemies, value, true);
			this.isVisibleForEnemies = value;
		}
	}

	public float ChanceToBeSeen
	{
		get {return this.chanceToBeSeen.FullValue;}
	}

	public bool IsVisible
	{
		// Boosts that push the chance to see this entity down to 0.05 or less make it invisible;
		// for example, 0.04 is invisible.
		get {return this.ChanceToBeSeen > 0.05;}
	}

	private IAttackerControllable _lastHitter;
	public IAttackerControllable LastHitter
	{
		get {return this._lastHitter;}
		set
		{
			// Only the attacker's Id is sent, or -1 for null, and unreliably, unlike Killer.
			this.OnPropertyChanged(EntityProperty.LastHitter, value != null ? value.Id : -1);
			this._lastHitter = value;
		}
	}
	private IAttackerControllable _killer;
	public IAttackerControllable Killer
	{
		get {return this._killer;}
		set
		{
			this.OnPropertyChanged(EntityProperty.Killer, value != null ? value.Id : -1, true);
			this._killer = value;
		}
	}

	public float LastHitTime
	{
		get;
		set;
	}

	private IHeroControllable _lastHeroHitter;
	public IHeroControllable LastHeroHitter
	{
		get {return this._lastHeroHitter;}
		set
		{
			this.OnPropertyChanged(EntityProperty.LastHeroHitter, value != null ? value.Id : -1);
			this._lastHeroHitter = value;
		}
	}

	public float LastHeroHitTime
	{
		get;
		set;
	}

	/// <summary>
	/// A hero gets kill credit if it hit within the last 5 seconds. For example, after a hero hit
	/// at 10.0, a death at 14.9 credits the hero, and a death at 15.1 credits LastHitter.
	/// </summary>
	public IAttackerControllable ComputeLastKiller()
	{
		if (this.LastHeroHitter == null || this.LastHeroHitTime + 5.0f < Time.time)
		{
			return this.LastHitter;
		}
		return this.LastHeroHitter;
	}

	public bool IsAlive
	{
		// Requires initialization, an active entity, and a state other than Dead or Destroyed.
		get {return this.Inited && this.isActive && this.State != EntityState.Dead && this.State != EntityState.Destroyed;}
	}

	public virtual bool IsBuilding
	{
		// Entities of type None also count as buildings.
		get {return this.EntityType == EType.Base || this.EntityType == EType.Tower ||
				this.EntityType == EType.HealingTower || this.EntityType == EType.Chest ||
					this.EntityType == EType.Siege || this.EntityType == EType.None;}
	}

	public virtual bool IsMover
	{
		get {return false;}
	}

	/// <summary>
	/// Same remove and re-add pattern as EntityTeam, so EntityManager files the entity under its
	/// new type.
	/// </summary>
	public EType EntityType
	{
		get {return this.entityType;}
		set 
		{
			if (this.inited)
			{
				EntityManager.instance.RemoveEntityFromList(this);
			}
			this.entityType = value;
			if (this.inited)
			{
				EntityManager.instance.AddEntityToList(this);
			}
		}
	}

	public float Life
	{
		get {return this.life.FullValue;}
	}

	public float LostLife
	{
		get {return this.life.LostValue;}
		set
		{
			// Negative values are clamped to 0 before being stored in the life preference.
			if (value == this.LostLife) {return;}
			this.OnPropertyChanged(EntityProperty.LostLife, value);
			if (value < 0) {value = 0;}
			if (this.life != null)
			{
				this.life.LostValue = value;
			}
		}
	}

	public float MaxLife
	{
		get {return this.life.MaxFullValue;}
	}

	public float MaxBaseLife
	{
		get {return this.life.MaxBaseValue;}
	}

	public float LifeRegen
	{
		get {return this.lifeRegen.FullValue;}
	}

	public float LifeRegenBase
	{
		get {return this.lifeRegen.BaseValue;}
	}
	
	public System.Random RandomGenerator 
	{
		get{return this.random;}
		set{this.random = value;}
	}

	public List<_EntityPreferences.EntityBoost> RegenBoosts
	{
		get {return this.lifeRegen.Boosts;}
	}

	public List<_EntityPreferences.EntityBoost> NonEffectBoosts
	{
		get 
		{
			// BoostCheck runs on the preference before its list is handed out.
			this.nonEffectBoosts.BoostCheck();
			return this.nonEffectBoosts.Boosts;
		}
	}

	public List<_EntityPreferences.EntityBoost> LifeBoosts
	{
		get {return this.life.Boosts;}
	}

	/// <summary>
	/// Builds a lazy Concat chain over the non-empty preference lists, running BoostCheck first on
	/// some of them. Because Concat is deferred, later changes to those lists show up when the
	/// result is enumerated.
	/// </summary>
	public virtual IEnumerable<_EntityPreferences.EntityBoost> AllCollectedBoosts
	{
		get
		{
			this.nonEffectBoosts.BoostCheck();
			IEnumerable<_EntityPreferences.EntityBoost> boosts = this.nonEffectBoosts.Boosts;
			if (this.life.Boosts.Count > 0)
			{
				boosts = boosts.Concat(this.life.Boosts);
			}
			if (this.lifeRegen.Boosts.Count > 0)
			{
				boosts = boosts.Concat(this.lifeRegen.Boosts);
			}
			if (this.armor.Boosts.Count > 0)
			{
				this.armor.BoostCheck();
				boosts = boosts.Concat(this.armor.Boosts);
			}
			if (this.magicResistance.Boosts.Count > 0)
			{
				this.magicResistance.BoostCheck();
				boosts = boosts.Concat(this.magicResistance.Boosts);
			}
			if (this.visibilityRange.Boosts.Count > 0)
			{
				boosts = boosts.Concat(this.visibilityRange.Boosts);
			}
			if(this.chanceToBeSeen.Boosts.Count > 0)
			{
				this.chanceToBeSeen.BoostCheck();
				boosts = boosts.Concat(this.chanceToBeSeen.Boosts);
			}
			if(this.hypothermia.Boosts.Count > 0)
			{
				this.hypothermia.BoostCheck();
				boosts = boosts.Concat(this.hypothermia.Boosts);
			}
			return boosts;
		}
	}

	public float Armor
	{
		get {return this.armor.FullValue;}
	}

	public float ArmorBase
	{
		get {return this.armor.BaseValue;}
	}

	public List<_EntityPreferences.EntityBoost> ArmorBoosts
	{
		get {return this.armor.Boosts;}
	}

	public float MagicResistance
	{
		get {return this.magicResistance.FullValue;}
	}

	public float MagicResistanceBase
	{
		get {return this.magicResistance.BaseValue;}
	}

	public float VisibilityRange
	{
		get {return this.visibilityRange.FullValue;}
	}

	public bool IsHypothermic
	{
		get { return this.hypothermia.FullValue > 0;}
	}

	public int Lvl
	{
		get {return this.level.Lvl;}
	}

	public virtual int Exp
	{
		get {return this.level.Exp;}
		set
		{
			this.OnPropertyChanged(EntityProperty.Experience, value, true);
			this.level.Exp = value;
		}
	}

	public float ExpProgress
	{
		// Fraction of the way from the previous level's threshold to the next one. With previous
		// 100, next 300 and Exp 150, it is 50 / 200 = 0.25.
		get {return (float)(this.Exp - this.level.PrevLvlExp) / (this.level.NextLvlExp - this.level.PrevLvlExp);}
	}

	public void OnLevelUp(IEntityControllable entity)
	{
		if (this.onLevelUp != null)
		{
			this.onLevelUp(entity);
		}
	}

	/// <summary>
	/// These forward to the current level object, which Initialize replaces, so registrations do
	/// not survive a re-initialization.
	/// </summary>
	public void AddOnLevelUpDelegate(_EntityPreferences.Level.OnLevelUp onLevelUp)
	{
		this.level.AddOnLevelUpDelegate(onLevelUp);

	}

	public void RemoveOnLevelUpDelegate(_EntityPreferences.Level.OnLevelUp onLevelUp)
	{
		this.level.RemoveOnLevelUpDelegate(onLevelUp);
	}

	public int NextLevelExp
	{
		get {return this.level.NextLvlExp;}
	}

	private bool inited;
	public bool Inited
	{
		get {return this.inited;}
	}

	public Texture2D Icon { get; set; }

	public float Radius
	{
		get {return this.radius;}
		set {this.radius = value;}
	}

	protected IAudioEntity audioEntity;
	public IAudioEntity Audio
	{
		get {return this.audioEntity;}
	}

	public virtual float Height { get; set; }

	/// <summary>
	/// Applies a stat boost from the level while keeping the life ratio. At 50/100 life (ratio
	/// 0.5), a +20 health boost gives max 120 and sets lost life to 120 × 0.5 = 60, leaving 60
	/// life. Regen, armor, magic resistance and chance-to-be-seen bases are raised additively.
	/// </summary>
	protected virtual void OnPreferenceChange(Statistics boost)
	{
		var factor = this.Life / this.MaxLife;

		var maxLife = this.life.MaxBaseValue;
		var lvlUpVal = this.level.AfterLvlBoost.GetStatistic(StatisticType.Health).Value;
		this.UpdateByStatValOrPercentVal(boost.GetStatistic(StatisticType.Health), ref maxLife, ref lvlUpVal);
		this.life.MaxBaseValue = maxLife;
		this.level.AfterLvlBoost.GetStatistic(StatisticType.Health).Value = lvlUpVal;
		this.controller.SetLostEntityLife(this.MaxLife * (1f - factor));
		this.lifeRegen.BaseValue += boost.GetStatistic(StatisticType.HealthRegen).Value;
		this.armor.BaseValue += boost.GetStatistic(StatisticType.Armor).Value;
		this.magicResistance.BaseValue += boost.GetStatistic(StatisticType.MagicResist).Value;
		this.chanceToBeSeen.BaseValue += boost.GetStatistic(StatisticType.ChanceToBeSeen).Value;
	}

	/// <summary>
	/// Flat stats add Value × factor. Percent stats are handled only for Health, using base life
	/// plus per-level life for each level above 1. With maxLife 500, 50 per level, Lvl 3 and 0.1,
	/// value gains 600 × 0.1 = 60 and lvlUpVal gains 5. Other percent types change nothing.
	/// </summary>
	protected virtual void UpdateByStatValOrPercentVal(Statistic stat, ref float value, ref float lvlUpVal, float factor = 1f)
	{
		if(!stat.GivesPercent)
		{
			value += stat.Value * factor;
		}
		else
		{

			float val = 0;
			float valOnLvlUp = 0;

			switch(stat.Type)
			{
			case StatisticType.Health:
				val = this.initValuesCached.maxLife + this.initValuesCached.afterLvlBoost.maxLife * (this.Lvl - 1);
				valOnLvlUp = this.initValuesCached.afterLvlBoost.maxLife;
				break;
			default:
				return;
			}

			value += val * stat.Value * factor;
			lvlUpVal += valOnLvlUp * stat.Value * factor;
		}
	}

	public float RespawnInterval {
		get {return this.respawnInterval;}
		set
		{
			this.OnPropertyChanged(EntityProperty.RespawnInterval, value, true);
			this.respawnInterval = value;
		}
	}

	/// <summary>
	/// Routes the boost to the preference matching its type. Types without a case here are not
	/// stored, but onBoostReceive still fires.
	/// </summary>
	public virtual void OnBoostRecieve(_EntityPreferences.EntityBoost boost)
	{
		switch (boost.type)
		{
		case _EntityPreferences.BoostType.Life:
			this.life.AddBoost(boost);
			break;
		case _EntityPreferences.BoostType.LifeRegen:
			this.lifeRegen.AddBoost(boost);
			break;
		case _EntityPreferences.BoostType.Armor:
			this.armor.AddBoost(boost);
			break;
		case _EntityPreferences.BoostType.MagicResist:
			this.magicResistance.AddBoost(boost);
			break;
		case _EntityPreferences.BoostType.None:
			this.nonEffectBoosts.AddBoost(boost);
			break;
		case _EntityPreferences.BoostType.Hypothermia:
			this.hypothermia.AddBoost(boost);
			break;
		case _EntityPreferences.BoostType.ChanceToBeSeen:
			this.chanceToBeSeen.AddBoost(boost);
			break;
		}
		if (this.onBoostReceive != null)
		{
			this.onBoostReceive(this, boost);
		}
	}

	/// <summary>
	/// Mirrors OnBoostRecieve: the boost is removed from the preference matching its type, and
	/// onBoostRemove fires for every type.
	/// </summary>
	public virtual void OnBoostRemove(_EntityPreferences.EntityBoost boost)
	{
		switch (boost.type)
		{
		case _EntityPreferences.BoostType.Life:
			this.life.RemoveBoost(boost);
			break;
		case _EntityPreferences.BoostType.LifeRegen:
			this.lifeRegen.RemoveBoost(boost);
			break;
		case _EntityPreferences.BoostType.Armor:
			this.armor.RemoveBoost(boost);
			break;
		case _EntityPreferences.BoostType.MagicResist:
			this.magicResistance.RemoveBoost(boost);
			break;
		case _EntityPreferences.BoostType.None:
			this.nonEffectBoosts.RemoveBoost(boost);
			break;
		case _EntityPreferences.BoostType.Hypothermia:
			this.hypothermia.RemoveBoost(boost);
			break;
		case _EntityPreferences.BoostType.ChanceToBeSeen:
			this.chanceToBeSeen.RemoveBoost(boost);
			break;
		}
		if (this.onBoostRemove != null)
		{
			this.onBoostRemove(this, boost);
		}
	}

	/// <summary>
	/// Identity is the Id, so two different objects with the same Id compare equal.
	/// </summary>
	public bool Equals(IEntityControllable other)
	{
		if (ReferenceEquals(this, other))
		{
			return true;			
		}
		if (other == null)
		{
			return false;
		}
		return this.Id == other.Id;
	}

	/// <summary>
	/// On a failed cast it logs an error and returns null rather than throwing.
	/// </summary>
	public T Cast<T>() where T : class, IEntityControllable
	{
		var entity = this as T;
		if (entity == null)
		{
			Debug.LogError("Error while casting an Entity Object!");
		}
		return entity;
	}

	/// <summary>
	/// Only computes the damage and does not change life. A blind attacker's plain attack deals 0.
	/// Skill damage is reduced by magic resistance, which the attacker's Distortion weakens; plain
	/// damage is reduced by armor, which Expertise weakens. For example, 100 damage with armor 0.3
	/// and Expertise 0.5 gives 100 × 0.85 = 85. An unreduced value of 1 or more means immunity.
	/// </summary>
	public virtual float CalculateHit(float dmg, IAttackerControllable attacker, Skill skill)
	{
		if (skill == null && attacker.IsBlind)
		{
			return 0f;
		}

		if (skill != null)
		{
			return this.magicResistance.FullValueUnreduced < 1.0f ? dmg * (1 - (this.MagicResistance * (1 - attacker.Distortion))) : 0.0f;
		}
		return this.armor.FullValueUnreduced < 1.0f ? dmg * (1 - this.Armor * (1 - attacker.Expertise)) : 0.0f;
	}

	/// <summary>
	/// The order of steps is fixed: the under-attack event, the before-hit event, recording the
	/// hitters, the damage calculation, the call for help, the hit event, the manager notification
	/// and the LostLife message. It returns the computed damage without subtracting it from life.
	/// </summary>
	public virtual float ReceiveHit(float dmg, IAttackerControllable attacker, Skill skill)
	{
		if (skill == null && attacker.IsBlind)
		{
			return 0f;
		}

		// This runs before LastHitTime is updated, so it fires only when the previous hit is over
		// 300 seconds old. A hit at 100 followed by one at 350 does not fire; one at 401 does.
		if (this.onUnderAttack != null && this.LastHitTime + minTimeToCallUnderAttack < Time.time)
		{
			this.onUnderAttack(this, attacker);
		}
		if(this.onBeforeRecieveHit != null)
		{
			this.onBeforeRecieveHit(this, dmg, attacker, skill);
		}

		this.LastHitter = attacker;
		this.LastHitTime = Time.time;

		if (attacker.EntityType == EType.Hero)
		{
			this.LastHeroHitter = (IHeroControllable) attacker;
			this.LastHeroHitTime = Time.time;
		}

		var hit = this.CalculateHit(dmg, attacker, skill);
		this.CallForHelp();

		if (this.onRecieveHit != null)
		{
			this.onRecieveHit(this, hit, attacker, skill);
		}
		EntityManager.instance.NotifyEntitiesAboutHit(this.thisEntity, attacker, hit);

		this.OnPropertyChanged(EntityProperty.LostLife, this.LostLife);
		return hit;
	}

	/// <summary>
	/// Dead targets get 0. Otherwise the heal is reported to listeners and to the manager and
	/// returned unchanged; life is not modified here.
	/// </summary>
	public virtual float ReceiveSupport(float heal, IAttackerControllable supporter, Skill skill)
	{
		if (this.State == EntityState.Dead) {return 0f;}

		if(this.onRecieveSupport != null)
		{
			this.onRecieveSupport(this, heal, supporter, skill);
		}
		EntityManager.instance.NotifyEntitiesAboutHeal(this.thisEntity, supporter, heal);

		this.OnPropertyChanged(EntityProperty.LostLife, this.LostLife);

		return heal;
	}

	/// <summary>
	/// PostInitOnce runs only on the first call, while onPostInitialize fires on every call.
	/// </summary>
	public virtual void PostInitialize()
	{
		if (!this.postInited)
		{
			this.PostInitOnce();
		}
		this.postInited = true;
		if (this.onPostInitialize != null)
		{
			this.onPostInitialize();
		}
	}

	protected virtual void PostInitOnce()
	{

	}

	public string ToString()
	{
		var sb = new StringBuilder();
		try
		{
			sb.AppendFormat("({0}){1}[{2}], id: {3}", this.EntityType, this.EntityName, this.EntityTeam, this.Id);
		}
		catch (Exception)
		{
			sb.AppendFormat("Error printing Entity ID: {0}", this.Id);
		}
		return sb.ToString();
	}

	//Returns a String containing values that, if changed,
	//should probably be reflected on the client
	public virtual String GetUniqueHash()
	{
		return this.ToString() + this.Active + this.State + this.Position;
	}

	public BoundingRect BoundingRectangle
	{
		get {return this.boundingRect;}
	}

	public Vector3 SpawnPoint { get; set; }

	public QTree.BoundingRect SavedInQTreeRect
	{
		get {return this.savedRect;}
		set {this.savedRect = value;}
	}

	/// <summary>
	/// Draws the bounding square in cyan, every quad-tree node intersecting it, and the radius
	/// circle in magenta.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		float x = this.transform.position.x;
		float y = this.transform.position.y;
		float z = this.transform.position.z;
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(new Vector3(x, y, z), new Vector3(this.boundingSize, 0.1f, this.boundingSize));

		if (QuadTreeSystem.instance != null)
		{
			QuadTreeSystem.instance.QuadTree.ForEach(this.DrawIntersected);
		}

		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(this.transform.position, this.radius);
	}

	private void DrawParents(QuadTreeNode obj)
	{
		if (!obj.Bounds.Contains(this.boundingRect)) {return;}
		var hasSelf = false;
		foreach (var ent in obj.Contents)
		{
			if (ent.Id == this.Id)
			{
				hasSelf = true;
				break;
			}
		}
		if (!hasSelf) {return;}

		this.DrawNode(obj);
		this.DrawParentsOfNode(obj);
	}

	private void DrawParentsOfNode(QuadTreeNode obj)
	{
		if (obj.Parent == null) {return;}

		this.DrawNode(obj.Parent);
		this.DrawParentsOfNode(obj.Parent);
	}

	private void DrawIntersected(QuadTreeNode obj)
	{
		if (!obj.Bounds.IntersectsWith(this.boundingRect)) {return;}

		this.DrawNode(obj);
	}

	/// <summary>
	/// Draws a node at the centre of its bounds, raised by 0.05 per contained item, with redness
	/// growing with the count. A node holding 10 items sits 0.5 units above the entity and has red
	/// 10/255.
	/// </summary>
	private void DrawNode(QuadTreeNode obj)
	{
		float x = (obj.Bounds.Left + obj.Bounds.Right) / 2.0f;
		float y = this.transform.position.y + obj.Count * 0.05f;
		float z = (obj.Bounds.Top + obj.Bounds.Bottom) / 2.0f;
		float width = obj.Bounds.Width;
		float height = obj.Bounds.Height;

		Gizmos.color = new Color(obj.Count / 255f, 0f, 1f);
		Gizmos.DrawWireCube(new Vector3(x, y, z), new Vector3(width, 0.01f, height));
	}

	/// <summary>
	/// pos holds world x and z. With a push collider, it casts a ray from pos, just above the
	/// entity's height, along the horizontal move direction for up to 20 units, and returns the
	/// vector from the hit point to pos. A miss, or a squared length above
	/// acceptablePushSqrMagnitude, returns zero. Without a collider it returns the vector from the
	/// entity's centre to pos.
	/// </summary>
	public virtual Vector2 GetIntersect2DPushDir(Vector2 pos, Vector3 moveV)
	{
		Vector2 overlapV = pos;
		if (this.pushCollider)
		{
			var position = new Vector3(pos.x, this.trans.position.y + 0.1f, pos.y);
			moveV.y = 0;
			var ray = new Ray(position, moveV);
			RaycastHit hit;
			if (!this.pushCollider.Raycast(ray, out hit, 20))
			{
				return Vector2.zero;
			}

			overlapV.x -= hit.point.x;
			overlapV.y -= hit.point.z;

			if (overlapV.sqrMagnitude > this.acceptablePushSqrMagnitude)
			{
				return Vector2.zero;
			}
		}
		else
		{
			overlapV.x -= this.trans.position.x;
			overlapV.y -= this.trans.position.z;
		}
		return overlapV;
	}

	/// <summary>
	/// Returns the edge point facing pos as x and z. With a push collider it raycasts from pos
	/// toward the centre. Otherwise it scales the direction to Radius (hard) or boundingSize
	/// (soft): centre (0,0), pos (3,4) and Radius 1 give (0.6, 0.8). If pos is the centre, the
	/// normalized direction is zero and the centre is returned.
	/// </summary>
	public virtual Vector2 GetClosestPushPoint(Vector2 pos, bool hardCollider)
	{
		Vector2 overlapV = Vector2.zero;
		if (this.pushCollider)
		{
			var position = new Vector3(pos.x, this.trans.position.y + 0.1f, pos.y);
			var ray = new Ray(position, this.trans.position - new Vector3(pos.x, this.trans.position.y, pos.y));

			RaycastHit hit;
			if (!this.pushCollider.Raycast(ray, out hit, 20))
			{
				return Vector2.zero;
			}
			overlapV.x = hit.point.x;
			overlapV.y = hit.point.z;
		}
		else
		{
			var ray = new Vector3(pos.x, this.trans.position.y, pos.y) - this.trans.position;
			if (hardCollider)
			{
				ray = ray.normalized * this.Radius;
			}
			else
			{
				ray = ray.normalized * this.boundingSize;
			}
			overlapV.x = ray.x + this.trans.position.x;
			overlapV.y = ray.z + this.trans.position.z;
		}
		return overlapV;
	}

	/// <summary>
	/// Throttled by doNotCallForHelpUntilTime. Every non-enemy entity found in a square of
	/// half-width VisibilityRange around this one, except itself, is asked through its controller
	/// to answer the call.
	/// </summary>
	protected virtual void CallForHelp()
	{
		if (Time.time < this.doNotCallForHelpUntilTime)
		{
			return;
		}

		this.doNotCallForHelpUntilTime = Time.time + this.helpCallIntervalTime;

		ICollection<Entity> list = this.GetEntitiesInArea(this.VisibilityRange);
		foreach (Entity listEach in list)
		{
			if (this.IsEnemy(listEach))
			{
				continue;
			}
			if (listEach == this)
			{
				continue;
			}
			listEach.Controller.AnswerHelpCall(this);
		}
	}

	/// <summary>
	/// Queries a square of side 2 × range centred on the entity: range 10 at (5, y, 5) gives the
	/// rect (-5, -5, 20, 20). When the qtree debug option is off, it returns an empty list, so no
	/// help calls go out.
	/// </summary>
	private ICollection<Entity> GetEntitiesInArea(float range)
	{
		List<Entity> list;
		if (DebugManager.options[DebugOption.qtree])
		{
			list = QuadTreeSystem.instance.QuadTree.Query(new BoundingRect(this.Position.x - range, this.Position.z - range, 2f * range, 2f * range));
		}
		else
		{
			list = new List<Entity>();
		}
		return list;
	}

	private float helpCallIntervalTime;

	/// <summary>
	/// Compared with seconds of Time.time in ReceiveHit, so this is 300 seconds.
	/// </summary>
	public const float minTimeToCallUnderAttack = 300f;

	private float doNotCallForHelpUntilTime;

	private bool postInited;

	/// <summary>
	/// A null prefab only removes the current morph and returns null. Any existing morph is removed
	/// before a new MorphEffect component is added and pointed at the prefab.
	/// </summary>
	public MorphEffect Morph(Transform morphPrefab, float expectedMorhTime)
	{
		if (morphPrefab == null)
		{
			this.UnMorph();
			return null;
		}
		if (this.morphEffect != null)
		{
			this.UnMorph();
		}
		this.morphEffect = this.gameObject.AddComponent<MorphEffect>();
		this.morphEffect.SetMorphTarget(this, morphPrefab, expectedMorhTime);
		return this.morphEffect; 
	}

	public void UnMorph()
	{
		if (this.morphEffect == null) {return;}
		// Replaying the current state restores the normal animation; Unity's Destroy removes the
		// component at the end of the frame.
		this.UpdateAnimation(this.State, this.State);
		Destroy(this.morphEffect);
	}

	public MorphEffect CurrentMorphEffect
	{
		get {return this.morphEffect;}
	}

	public void SetTemporaryAnimationState(int compoundAnimState, float speed, float time)
	{
		if (this.animationController != null)
		{
			this.animationController.SetTemporaryState(compoundAnimState, speed, time);
		}
	}

	public void SetAnimationState(int compoundAnimState, float speed)
	{
		if (this.animationController != null)
		{
			this.animationController.SetState(compoundAnimState, speed, -1, 0, AnimStateBoosts.None);
		}
	}

	/// <summary>
	/// Base reward plus a per-level part: base 100, 10 per level and Lvl 4 give 140. Any state
	/// other than Kill or Assist uses the all-team values.
	/// </summary>
	public virtual float GetGivenGold(RewardKillState rewardState)
	{
		float gold = 0f;

		if(rewardState == RewardKillState.Kill)
		{
			gold= this.givenGoldVals.goldForBaseLvlKill + this.Lvl * this.givenGoldVals.goldPerLvlKill;
		}
		else if(rewardState == RewardKillState.Assist)
		{
			gold = this.givenGoldVals.goldForBaseLvlAssist + this.Lvl * this.givenGoldVals.goldPerLvlAssist;
		}
		else
		{
			gold = this.givenGoldVals.goldForBaseLvlAllTeam + this.Lvl * this.givenGoldVals.goldPerLvlAllTeam;
		}

		return gold;
	}

	/// <summary>
	/// Same formula as GetGivenGold, applied to the experience values.
	/// </summary>
	public virtual Int32 GetGivenExp(RewardKillState rewardState)
	{
		Int32 exp = 0;

		if(rewardState == RewardKillState.Kill)
		{
			exp = this.givenExpVals.expForBaseLvlKill + this.Lvl * this.givenExpVals.expPerLvlKill;
		}
		else if(rewardState == RewardKillState.Assist)
		{
			exp = this.givenExpVals.expForBaseLvlAssist + this.Lvl * this.givenExpVals.expPerLvlAssist;
		}
		else
		{
			exp = this.givenExpVals.expForBaseLvlAllTeam + this.Lvl * this.givenExpVals.expPerLvlAllTeam;
		}

		return exp;
	}

	/// <summary>
	/// Raises onDeath without changing State, so collision and timers set up by OnStateChange are
	/// not touched.
	/// </summary>
	public void FireOnDeath()
	{
		if (this.onDeath != null)
		{
			this.onDeath(this);
		}
	}

	public bool IsSender
	{
		get;
		private set;
	}

	public EntityVisual EntityVisual
	{
		get {return this.entityVisual;}
	}

	/// <summary>
	/// The base version ignores updateState and only lets the Sender push its pending data.
	/// </summary>
	public virtual void UpdateEntity(bool updateState)
	{
		if (this.Sender != null)
		{
			this.Sender.UpdateSender();
		}
	}

	/// <summary>
	/// Call it each frame while dead. If more than deadHidingEnd + 1 seconds have passed since the
	/// last start, the timer restarts. With deadHidingEnd 5 and a start at 100, progress is 0.5 at
	/// 102.5, and it returns true once progress passes 0.99, after about 4.95 seconds. A future
	/// startAt returns false without touching the progress.
	/// </summary>
	public virtual bool DistributeBody(float startAt = 0.0f)
	{
		if (startAt > Time.time)
			return false;

		if (this.dissolveStartTime + this.deadHidingEnd + 1f < Time.time)
		{
			this.dissolveStartTime = Time.time;
		}
		this.dissolveProgress = (Time.time - this.dissolveStartTime) / this.deadHidingEnd;
		if (this.dissolveProgress > 1f)
		{
			this.dissolveProgress = 1f;
		}

		if (this.onDyingProgressChange != null)
		{
			this.onDyingProgressChange(this, this.dissolveProgress);
		}
		if (this.dissolveProgress > 0.99f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes the entity from the manager lists and the quad tree. Unity names material copies
	/// made through Renderer.materials with an "Instance" suffix, and those copies are destroyed
	/// here because they are not freed together with the renderer.
	/// </summary>
	protected virtual void OnDestroy()
	{
		this.isDestroyed = true;

		if (EntityManager.instance != null)
		{
			EntityManager.instance.RemoveEntityFromList(this);
		}

		if (QuadTreeSystem.instance != null)
		{
			QuadTreeSystem.instance.QuadTree.Remove(this);
		}

		if (this.mainRenderer != null)
		{
			Material[] mats = this.mainRenderer.materials;
			if (mats != null)
			{
				for (int i = 0; i < mats.Length; i++)
				{
					if (mats[i] != null && mats[i].name.Contains("Instance"))
					{
						Destroy(mats[i]);
					}
				}
			}
		}
	}

	protected IEntityControllable thisEntity
	{
		// The controller's entity, which may differ from this component; any use before Initialize
		// has set the controller fails.
		get {return this.controller.Entity;}
	}

	//Clears Life Regen stats
	public void ClearLifeRegenStats()
	{
		// The replacement has base 0 and no boosts, and any logger attached by AddBoostLogger is
		// dropped with the old preference.
		this.lifeRegen = new Assets._Controllable._EntityPreferences.SimplePreference(0f);
	}

	/// <summary>
	/// The Sender's list takes precedence, so redirects are synced when the entity is networked.
	/// </summary>
	public ISendableList<DamageRedirectInfo> DamageRedirectList
	{
		get
		{
			if (this.Sender != null)
			{
				return this.Sender.damageRedirectList;
			}
			return this.damageRedirectList;
		}
	}

	/// <summary>
	/// Sums the life of redirect targets that are shield-specialised spawns with zero mana cost;
	/// null entries and entries without a target are skipped.
	/// </summary>
	public float SimpleShieldSummaryLife
	{
		get
		{
			var sommaryLife = 0.0f;
			if(this.DamageRedirectList != null)
			{
				for (Byte i = 0; i < DamageRedirectList.Count; ++i)
				{
					var current = DamageRedirectList[i];
					if (current == null || current.target == null) continue;

					if(current.manaCost == 0.0f && 
						current.target.EntityType == EType.Spawn &&
						((ISpawnControllable)current.target).SpecialistationOfSpawn == SpawnSpecialisation.Shield)
					{
						sommaryLife += current.target.Life;
					}
				}
			}
			return sommaryLife;
		}
	}

	public EntityDataPackage DataPackage { get; private set; }

	/// <summary>
	/// Leaves the manager lists and the quad tree before going back to the pool; a later Initialize
	/// adds the entity to both again.
	/// </summary>
	public virtual void Pop()
	{
		if (EntityManager.instance != null)
		{
			EntityManager.instance.RemoveEntityFromList(this);
		}

		if (QuadTreeSystem.instance != null)
		{
			QuadTreeSystem.instance.QuadTree.Remove(this);
		}

		PoolForEnTities.instance.PutBack(this);
	}

	public bool IsManualRespawning
	{
		get {return this.isManualRespawning;}
		set
		{
			this.OnPropertyChanged(EntityProperty.ManualRespawning, value, true);
			this.isManualRespawning = value;
		}
	}

	public float LastDeathTime
	{
		get {return this.lastDeathTime;}
	}

	/// <summary>
	/// Does nothing without a Sender. With generateSeed, it draws a new seed from Unity's
	/// generator, installs a fresh System.Random and sends the seed reliably, so the receiving side
	/// can build the same random sequence.
	/// </summary>
	public void OnPropertyChanged(EntityProperty property, object value, bool reliable = false, bool generateSeed = false)
	{
		if (this.Sender != null)
		{
			this.Sender.OnPropertyChanged(property, value, reliable);
			if (generateSeed)
			{
				var seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
				this.LocalEntity.RandomGenerator = new System.Random(seed);
				this.OnPropertyChanged(EntityProperty.Seed, seed, true);
			}
		}
	}

	// debugging
	public virtual void AddBoostLogger(BattleLogger battleLogger)
	{
		this.life.logger = new SimplePreferenceLogger(this, battleLogger, _EntityPreferences.BoostType.Life, this.life);
		this.lifeRegen.logger = new SimplePreferenceLogger(this, battleLogger, _EntityPreferences.BoostType.LifeRegen, this.lifeRegen);
		this.armor.logger = new SimplePreferenceLogger(this, battleLogger, _EntityPreferences.BoostType.Armor, this.armor);
		this.magicResistance.logger = new SimplePreferenceLogger(this, battleLogger, _EntityPreferences.BoostType.MagicResist, this.magicResistance);
		this.hypothermia.logger = new SimplePreferenceLogger(this, battleLogger, _EntityPreferences.BoostType.Hypothermia, this.hypothermia);
		this.chanceToBeSeen.logger = new SimplePreferenceLogger(this, battleLogger, _EntityPreferences.BoostType.ChanceToBeSeen, this.chanceToBeSeen);
		this.nonEffectBoosts.logger = new SimplePreferenceLogger(this, battleLogger, _EntityPreferences.BoostType.None, this.nonEffectBoosts);
	}
}
}
