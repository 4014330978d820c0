/*
 * Drives an entity's client-side look from its events: Initialize hooks the entity's events once,
 * and the handlers tint and show or hide renderers, fade the dying material, flip trail renderers,
 * play audio and raise boost effects. Visibility is recomputed at most once a second from Update,
 * or at once when a ChanceToBeSeen boost arrives or leaves. The minimap pawn is created once and
 * recolored when the entity moves, dies, respawns or is enabled. The pawn id shared by InitPawn,
 * UpdatePawn and OnDisable is -1 until a pawn exists. Pings mark the entity for three seconds and
 * can spawn a colored minimap effect.
 */
using System;
using System.Collections;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets._Manager;
using UnityEngine;

public class EntityVisual : MonoBehaviour
{
	public const float updateVisibilityInterval = 1f;

	private Entity entity;

	/// <summary>
	/// Time of the last full visibility pass; UpdateVisibility skips work until more than a second
	/// has passed since it.
	/// </summary>
	private float lastVisibilityUpdate;

	/// <summary>
	/// Set by OnPing; Update clears isPinged three seconds after this time.
	/// </summary>
	private float pingStartTime;

	private bool isPinged;

	/// <summary>
	/// Entity position seen on the previous Update; the pawn is only refreshed when it differs.
	/// </summary>
	protected Vector3 lastPos;

	/// <summary>
	/// Crush effects for negative Armor and MagicResist boosts; a new one is only created while the
	/// matching field is null.
	/// </summary>
	private BoostVisual lastArmorBoostVisual;

	private BoostVisual lastMResistBoostVisual;

	/// <summary>
	/// Guards the event subscriptions in Initialize so a repeated call does not attach the same
	/// handlers twice.
	/// </summary>
	private bool inited;

	/// <summary>
	/// Minimap pawn handle; UpdatePawn does nothing while it is -1.
	/// </summary>
	protected int pawnId = -1;

	/// <summary>
	/// May be called more than once: only the first call stores the entity and attaches the
	/// handlers, while the icon, post-initialize and game-start hooks, pawn creation and
	/// data-package handling run on every call. Returns itself.
	/// </summary>
	public virtual EntityVisual Initialize(Entity entity, EntityInitValues initVals)
	{
		if (!inited)
		{
			this.entity = entity;
			entity.onBoostReceive += OnBoostRecieve;
			entity.onBoostRemove += OnBoostRemove;
			entity.onDyingProgressChange += OnDyingProgressChange;
			entity.onStateChanged += OnStateChange;
			entity.onRespawn += OnRespawn;
			entity.onUpdateRendering += OnUpdateRendering;
			entity.onRenderVisibleChange += OnVisibilityChange;
			entity.onRecieveHit += OnRecieveHit;
			entity.onRecieveSupport += OnRecieveSupport;
			entity.onDeath += OnDeath;
			entity.onCommand += OnCommand;
		}
		if (entity.forceAvatarTexture != null)
		{
			entity.Icon = entity.forceAvatarTexture;
		}
		entity.onPostInitialize += OnPostInitialize;
		Singleton<global::Assets.game.GameManager>.instance.onGameStartEvent += OnGameStart;
		// Non-hero pawns are created now; heroes wait for the game-start event, and the -1 check
		// in InitPawn keeps a second call from creating another pawn.
		if (entity.EntityType != EType.Hero)
		{
			InitPawn();
		}
		// If the data package already exists it is handled now, otherwise the handler runs when
		// the entity reports it loaded.
		if (entity.DataPackage != null)
		{
			OnDataPackageLoaded(entity);
		}
		else
		{
			entity.onDataPackageLoaded += OnDataPackageLoaded;
		}
		inited = true;
		return this;
	}

	protected virtual void OnPostInitialize()
	{
		// Detaches itself after the first post-initialize notification.
		entity.onPostInitialize -= OnPostInitialize;
	}

	private void OnDataPackageLoaded(Entity obj)
	{
		// Only activators with a skin prefab get it spawned at the entity's pose, parented to the
		// entity transform so it moves with it.
		if (entity.EntityType == EType.Activator && entity.DataPackage.skin != null)
		{
			Transform transform = (Transform)UnityEngine.Object.Instantiate(entity.DataPackage.skin, entity.Position, entity.Rotation);
			transform.parent = entity.Trans;
		}
	}

	private void OnGameStart()
	{
		InitPawn();
	}

	private void InitPawn()
	{
		if (pawnId == -1)
		{
			pawnId = MinimapScreener.instance.pawnDrawer.CreatePawn(entity);
			// Starts forced hidden for entities outside the player's team, except the zero team
			// value, bases and towers; all others get their normal color from UpdatePawn.
			UpdatePawn(entity.EntityTeam != Singleton<NetworkManager>.instance.PlayerTeam && entity.EntityTeam != 0 && entity.EntityType != EType.Base && entity.EntityType != EType.Tower);
		}
	}

	protected virtual void Update()
	{
		UpdateVisibility();
		// The pawn is only refreshed when the entity has moved.
		if (lastPos != entity.Position)
		{
			lastPos = entity.Position;
			UpdatePawn();
		}
		// Three seconds matches the lifetime of the minimap effect OnPing creates.
		if (isPinged && pingStartTime + 3f <= Time.time)
		{
			isPinged = false;
		}
	}

	protected virtual void OnDisable()
	{
		try
		{
			// A clear color hides the pawn while disabled, and OnEnable restores it through
			// UpdatePawn. Exceptions here are logged, not rethrown.
			if (MinimapScreener.instance && MinimapScreener.instance.pawnDrawer && entity != null)
			{
				MinimapScreener.instance.pawnDrawer.SetPawnSettings(pawnId, entity, entity.Position, Color.clear);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("EntityVisual::OnDisable error in " + base.name + " >> " + ex);
		}
	}

	protected virtual void OnEnable()
	{
		UpdatePawn();
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual void UpdateVisibility(bool forceUpdate = false)
	{
		// Runs only when more than one second has passed or forceUpdate is set; the timestamp is
		// taken even if the entity is missing.
		if (!(lastVisibilityUpdate + 1f < Time.time) && !forceUpdate)
		{
			return;
		}
		lastVisibilityUpdate = Time.time;
		if (entity == null)
		{
			return;
		}
		if (entity.isColorable && entity.State != EntityState.Dead)
		{
			// Alpha follows ChanceToBeSeen, but the local hero's team never sees its own units
			// below 0.5: 0.2 becomes 0.5 for allies and stays 0.2 for enemies.
			Color color = Color.white;
			color.a = entity.ChanceToBeSeen;
			if (Singleton<PlayerManager>.instance == null)
			{
				return;
			}
			if (color.a < 0.5f && Singleton<PlayerManager>.instance.LocalHeroTeam == entity.EntityTeam)
			{
				color.a = 0.5f;
			}
			if (entity.MainRenderer == null)
			{
				return;
			}
			// Written into sharedMaterial, so every renderer sharing that material gets the same
			// tint.
			entity.MainRenderer.sharedMaterial.SetColor("_MultiplyColor", color);
			if (entity.MainRendererComponent != null && entity.MainRendererComponent.otherImportant != null)
			{
				Renderer[] otherImportant = entity.MainRendererComponent.otherImportant.ToArray();
				foreach (Renderer renderer in otherImportant)
				{
					if (renderer != null && renderer.sharedMaterial != null)
					{
						renderer.sharedMaterial.SetColor("_MultiplyColor", color);
					}
				}
			}
			if (entity.CurrentMorphEffect != null)
			{
				entity.CurrentMorphEffect.SetMultiplyColor(color);
			}
		}
		IHeroControllable localHero = Singleton<PlayerManager>.instance.LocalHero;
		if (localHero == null || !(entity.MainRendererComponent != null))
		{
			return;
		}
		// Enemies of the local hero need ChanceToBeSeen above 0.05 and IsVisibleForEnemies; movers
		// must also not be world-banned and stay above -100; shield spawns follow the owner's
		// renderer and hide while the owner is morphed or the shield is Hidden.
		bool flag = true;
		if (entity.EntityTeam != localHero.EntityTeam)
		{
			flag = flag && entity.ChanceToBeSeen > 0.05f && entity.IsVisibleForEnemies;
		}
		if (entity.IsMover)
		{
			flag = flag && !((IMoverControllable)entity).IsWorldBaned && entity.ChanceToBeSeen > -100f;
		}
		if (entity.EntityType == EType.Spawn)
		{
			ISpawnControllable spawnControllable = (ISpawnControllable)entity;
			if (spawnControllable.SpecialistationOfSpawn == SpawnSpecialisation.Shield)
			{
				flag = flag && spawnControllable.SpawnOwner.MainRenderer.isVisible && spawnControllable.SpawnOwner.LocalEntity.CurrentMorphEffect == null;
				if (((Shield)spawnControllable).Hidden)
				{
					flag = false;
				}
			}
		}
		// Renderers are only touched when the result changes, and the extra important renderers
		// follow the main one.
		if (entity.MainRendererComponent.mainRenderer.enabled != flag)
		{
			entity.MainRendererComponent.mainRenderer.enabled = flag;
			Renderer[] otherImportant2 = entity.MainRendererComponent.otherImportant.ToArray();
			foreach (Renderer renderer2 in otherImportant2)
			{
				if (renderer2 != null)
				{
					renderer2.enabled = flag;
				}
			}
		}
	}

	public virtual void OnUpdateRendering(IEntityControllable ientity)
	{
		if (entity.isColorable)
		{
			// Material (not sharedMaterial) gives this renderer its own instance, so the team
			// color does not reach other users of the material.
			entity.MainRenderer.material.SetColor("_Color", entity.TeamColor);
		}
	}

	public void UpdateFowComponent(bool updaterendering = true)
	{
		if (entity.EntityType != EType.BridgeSupport)
		{
		}
	}

	protected virtual void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
	{
		if (after == EntityState.Dead)
		{
			// Entering or leaving Dead forces the pawn hidden; it shows again on the next
			// UpdatePawn without forceHide, such as after a move or re-enable.
			UpdatePawn(true);
		}
		else if (before == EntityState.Dead)
		{
			UpdatePawn(true);
		}
	}

	protected virtual void OnRecieveHit(IEntityControllable ientity, float dmg, IAttackerControllable supporter, Skill skill)
	{
		if (skill == null)
		{
			return;
		}
		float num = 0f;
		foreach (Assets._Controllable._EntityPreferences.EntityBoost enemyBoost in skill.EnemyBoosts)
		{
			if (num < enemyBoost.activeTime)
			{
				num = enemyBoost.activeTime;
			}
		}
	}

	protected virtual void OnRecieveSupport(IEntityControllable ientity, float heal, IAttackerControllable supporter, Skill skill)
	{
		if (skill == null)
		{
			return;
		}
		float num = 0f;
		foreach (Assets._Controllable._EntityPreferences.EntityBoost allyBoost in skill.AllyBoosts)
		{
			if (num < allyBoost.activeTime)
			{
				num = allyBoost.activeTime;
			}
		}
	}

	protected virtual void OnBoostRecieve(IEntityControllable sender, Assets._Controllable._EntityPreferences.EntityBoost boost)
	{
		// Forces a visibility pass; a negative boost on an enemy of the local hero also hides all
		// renderers until the entity is visible again.
		if (boost.type == Assets._Controllable._EntityPreferences.BoostType.ChanceToBeSeen)
		{
			UpdateVisibility(true);
			if (Singleton<PlayerManager>.instance.LocalHero != null && entity.EntityTeam != Singleton<PlayerManager>.instance.LocalHero.EntityTeam && boost.val < 0f)
			{
				StartCoroutine(HideForEnemies());
			}
		}
		// Only the first negative boost creates a crush visual, since later ones find the stored
		// visual non-null.
		if (boost.type == Assets._Controllable._EntityPreferences.BoostType.Armor && lastArmorBoostVisual == null && boost.val < 0f)
		{
			lastArmorBoostVisual = EffectManager.SetArmorCrush(entity);
		}
		if (boost.type == Assets._Controllable._EntityPreferences.BoostType.MagicResist && lastMResistBoostVisual == null && boost.val < 0f)
		{
			lastMResistBoostVisual = EffectManager.SetMResistCrush(entity);
		}
	}

	protected virtual void OnBoostRemove(IEntityControllable sender, Assets._Controllable._EntityPreferences.EntityBoost boost)
	{
		if (boost.type == Assets._Controllable._EntityPreferences.BoostType.ChanceToBeSeen)
		{
			UpdateVisibility(true);
		}
	}

	/// <summary>
	/// Hides the entity's and its morph's renderers, polls every 0.1 seconds until entity.IsVisible
	/// is true, then shows them again.
	/// </summary>
	private IEnumerator HideForEnemies()
	{
		float startTime = Time.time;
		if (entity != null && entity.MainRendererComponent != null)
		{
			entity.MainRendererComponent.HideAllRenderers();
		}
		if (entity.CurrentMorphEffect != null && entity.CurrentMorphEffect.MainRendererComponent != null)
		{
			entity.CurrentMorphEffect.MainRendererComponent.HideAllRenderers();
		}
		do
		{
			yield return new WaitForSeconds(0.1f);
		}
		while (entity != null && !entity.IsVisible);
		if (entity != null && entity.MainRendererComponent != null)
		{
			entity.MainRendererComponent.ShowAllRenderers();
		}
		if (entity.CurrentMorphEffect != null && entity.CurrentMorphEffect.MainRendererComponent != null)
		{
			entity.CurrentMorphEffect.MainRendererComponent.ShowAllRenderers();
		}
	}

	protected void OnDyingProgressChange(IEntityControllable sender, float dyingProgress)
	{
		if (!(entity.MainRenderer == null) && GameStateManager.Current.Type == GameStateType.PlayingGame)
		{
			// Rescales progress so the fade starts at deadHidingStart/deadHidingEnd: with 1 and 4
			// the ratio is 0.25, progress 0.625 gives (0.625-0.25)/0.75 = 0.5, and progress below
			// 0.25 clamps to 0.
			float num = entity.deadHidingStart / entity.deadHidingEnd;
			float num2 = (dyingProgress - num) / (1f - num);
			if (num2 < 0f)
			{
				num2 = 0f;
			}
			if (!(entity.MainRenderer.sharedMaterial == null) && entity.MainRenderer.sharedMaterial.HasProperty("_Progress"))
			{
				if (entity.MainRendererComponent != null)
				{
					entity.MainRenderer.sharedMaterial.SetFloat("_Progress", num2);
					Renderer[] otherImportant = entity.MainRendererComponent.otherImportant.ToArray();
					foreach (Renderer obj in otherImportant)
					{
						if (obj != null && obj.sharedMaterial != null && obj.sharedMaterial.HasProperty("_Progress"))
						{
							// Renderers whose name contains "operator" use progress times ten
							// instead, reaching 1 when progress is 0.1.
							float value = ((!obj.name.Contains("operator")) ? num2 : (dyingProgress * 10f));
							obj.material.SetFloat("_Progress", value);
						}
					}
					// The shadow is turned off here and reactivated in OnRespawn.
					if (entity.MainRendererComponent.shadow)
					{
						entity.MainRendererComponent.shadow.gameObject.SetActive(value: false);
					}
				}
				else
				{
					entity.MainRenderer.material.SetFloat("_Progress", num2);
				}
				// Animation freezes once the fade passes 0.01.
				if (num2 > 0.01f && entity.animationController != null)
				{
					entity.animationController.SetSpeed(0f);
				}
			}
		}
	}

	protected void OnRespawn(IEntityControllable ientity)
	{
		if (entity.MainRendererComponent != null)
		{
			// Renderers are hidden, the shadow is reactivated and renderers shown again before
			// SetMainMaterial runs.
			entity.MainRendererComponent.HideAllRenderers();
			if (entity.MainRendererComponent.shadow)
			{
				entity.MainRendererComponent.shadow.gameObject.SetActive(value: true);
			}
			entity.MainRendererComponent.ShowAllRenderers();
			entity.MainRendererComponent.SetMainMaterial();
		}
		TrailRenderer[] componentsInChildren = entity.Trans.GetComponentsInChildren<TrailRenderer>();
		foreach (TrailRenderer trailRenderer in componentsInChildren)
		{
			// OnDeath negated the trail times; flipping the sign back restores the same length, so
			// -0.5 becomes 0.5.
			if (trailRenderer.time < 0f)
			{
				trailRenderer.time = 0f - trailRenderer.time;
			}
		}
	}

	private void OnDeath(IEntityControllable ientity)
	{
		if (entity.Audio != null)
		{
			entity.Audio.PlayDeath();
		}
		TrailRenderer[] componentsInChildren = entity.Trans.GetComponentsInChildren<TrailRenderer>();
		foreach (TrailRenderer trailRenderer in componentsInChildren)
		{
			// Negated rather than zeroed so OnRespawn can restore the same magnitude.
			if (trailRenderer.time > 0f)
			{
				trailRenderer.time = 0f - trailRenderer.time;
			}
		}
	}

	private void OnCommand(IEntityControllable ientity)
	{
		if (entity.Audio != null)
		{
			entity.Audio.PlayAttack();
		}
	}

	public void SetSpecialColor(Color color)
	{
		// The check reads sharedMaterial, which creates no instance; material is only accessed,
		// and instanced, when the shader has _SpecialColor.
		if (entity.MainRenderer.sharedMaterial.HasProperty("_SpecialColor"))
		{
			entity.MainRenderer.material.SetColor("_SpecialColor", color);
		}
	}

	public virtual void UpdatePawn(bool forceHide = false)
	{
		// Nothing is drawn when the minimap debug option is off or no pawn exists yet.
		if (!DebugManager.options[DebugOption.minimap] || pawnId == -1)
		{
			return;
		}
		// Shows a pawn for living entities whose main renderer is on, and for the local hero even
		// with its renderer off; otherwise, or with forceHide, control falls through to the clear
		// color.
		if (entity.State != EntityState.Dead && (entity.MainRenderer.enabled || (Singleton<PlayerManager>.instance.LocalHero != null && entity.Id == Singleton<PlayerManager>.instance.LocalHero.Id)))
		{
			if (!forceHide)
			{
				Color a = entity.TeamColor;
				if (entity.EntityTeam == Team.West || entity.EntityTeam == Team.East)
				{
					// West and East are recolored relative to the local hero, with enemies in
					// eastColor and allies in westColor; with no local hero the literal team
					// decides.
					a = ((Singleton<PlayerManager>.instance.LocalHero == null) ? ((entity.EntityTeam == Team.West) ? Entity.westColor : Entity.eastColor) : (entity.IsEnemy(Singleton<PlayerManager>.instance.LocalHero) ? Entity.eastColor : Entity.westColor));
				}
				// Alpha scales with ChanceToBeSeen, then the local team forces 1 and enemies
				// hidden from enemies force 0, so a 0.3 value only survives on a visible enemy.
				a.a *= entity.ChanceToBeSeen;
				if (Singleton<PlayerManager>.instance.LocalHeroTeam == entity.EntityTeam)
				{
					a.a = 1f;
				}
				else if (!entity.IsVisibleForEnemies)
				{
					a.a = 0f;
				}
				if (MinimapScreener.instance && MinimapScreener.instance.pawnDrawer)
				{
					MinimapScreener.instance.pawnDrawer.SetPawnSettings(pawnId, entity, Trans.position, a);
				}
				return;
			}
		}
		if (MinimapScreener.instance && MinimapScreener.instance.pawnDrawer)
		{
			MinimapScreener.instance.pawnDrawer.SetPawnSettings(pawnId, entity, Trans.position, Color.clear);
		}
	}

	public virtual void SetupMinimapEffect(Transform prefab, float lifeTime)
	{
		if (!DebugManager.options[DebugOption.minimap])
		{
			return;
		}
		// Effects are skipped for dead or unrendered entities and for enemies that are not visible
		// to enemies.
		if (entity.State != EntityState.Dead && (entity.MainRenderer.enabled || (Singleton<PlayerManager>.instance.LocalHero != null && entity.Id == Singleton<PlayerManager>.instance.LocalHero.Id)))
		{
			if (!entity.IsVisibleForEnemies && Singleton<PlayerManager>.instance.LocalHeroTeam != entity.EntityTeam)
			{
				return;
			}
			if (MinimapScreener.instance && MinimapScreener.instance.effectDrawer)
			{
				MinimapEffectDrawer.MinimapEffect minimapEffect = MinimapScreener.instance.effectDrawer.CreateMinimapEffect(prefab, Trans, lifeTime);
				Renderer renderer = minimapEffect.effect.renderer;
				if (renderer.sharedMaterial.HasProperty("_Color"))
				{
					Color color = renderer.material.GetColor("_Color");
					// Red and green are pooled into one channel: (0.3, 0.6) becomes green 0.9 for
					// the local team and red 0.9 for everyone else.
					float num = color.r + color.g;
					if (Singleton<PlayerManager>.instance.LocalHeroTeam == entity.EntityTeam)
					{
						color.g = num;
						color.r = 0f;
					}
					else
					{
						color.r = num;
						color.g = 0f;
					}
					renderer.material.SetColor("_Color", color);
				}
			}
		}
	}

	public virtual void OnVisibilityChange(IEntityControllable ientity, bool isVisible)
	{
		// Forwarded only when the GUI manager, its game layout and the HUD units instance all
		// exist.
		if (PersistentSingleton<GUIManager>.instance != null && PersistentSingleton<GUIManager>.instance.GameLayout != null && _GUI._Daikon.HUD.HUDUnits.instance != null)
		{
			_GUI._Daikon.HUD.HUDUnits.instance.OnUnitVisiblityChange(entity, isVisible);
		}
	}

	public void OnPing(PingType type)
	{
		isPinged = true;
		pingStartTime = Time.time;
		// Only Attack, Defend and Capture pings spawn a three-second marker and sound, with Attack
		// in the enemy color and the other two in the ally color; other types only set the flag.
		if (type == PingType.Attack || type == PingType.Defend || type == PingType.Capture)
		{
			MinimapEffectDrawer.MinimapEffect minimapEffect = MinimapScreener.instance.effectDrawer.CreateMinimapEffect(Singleton<PingTargetManager>.instance.pingMinimapPrefab, Trans, 3f);
			Renderer renderer = minimapEffect.effect.renderer;
			if (type == PingType.Attack)
			{
				renderer.material.SetColor("_Color", Entity.enemyColor);
			}
			else
			{
				renderer.material.SetColor("_Color", Entity.allyColor);
			}
			Singleton<AudioManager>.instance.PlayGUI(GUIAudioEventCode.MESSAGE);
		}
	}

	/// <summary>
	/// Reads entity, so Initialize must have run first.
	/// </summary>
	public Transform Trans => entity.Trans;

	public bool IsPinged => isPinged;
}
