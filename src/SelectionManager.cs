/*
 * Holds at most one selected entity plus the ground marker, silhouette and tower range viewer
 * shown for it. Select and SelectVendor always call ClearSelection first, which removes the
 * silhouette, destroys the marker and range viewer and drops the reference. Update clears the
 * selection when the marker is gone or the entity is dead, keeps the marker's renderer in step
 * with the entity's main renderer, and shrinks a new marker to its target size. Death of the
 * selected entity and respawn of the local hero also clear it.
 */
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._GUI._Daikon.HUD;
using Assets._Manager;
using _GUI;
using UnityEngine;

public class SelectionManager : Singleton<SelectionManager>
{
	public Transform selectionAllyPrefab;

	public Transform selectionEnemyPrefab;

	public Transform selectionNeutralPrefab;

	public Transform selectionInactivePrefab;

	/// <summary>
	/// Base marker size; buildings multiply it by their radius.
	/// </summary>
	public float selectionScale;

	public RangeViewerShadered rangeOfSelectionPref;

	/// <summary>
	/// The live marker instance; Update treats a null marker as a cleared selection.
	/// </summary>
	[SerializeField]
	private Transform selectionObject;

	private Renderer selectionObjectRenderer;

	/// <summary>
	/// Target size the marker shrinks toward; it is placed at 1.75 times this value.
	/// </summary>
	private float selectionObjectScale;

	private IEntityControllable selectedEntity;

	private RangeViewerShadered rangeViewerShadered;

	private float lastSelectionTime;

	public IEntityControllable SelectedEntity => selectedEntity;

	/// <summary>
	/// Asks the local hero whether it can target the selection, so a local hero must be set.
	/// </summary>
	public bool IsSelectedEntityEnemy => Singleton<PlayerManager>.instance.LocalHero.CanTargetEnemy(selectedEntity);

	private void Start()
	{
		// The respawn subscription waits until onLocalHeroSet reports a local hero.
		Singleton<PlayerManager>.instance.onLocalHeroSet += OnLocalHeroSet;
	}

	protected override void OnDestroy()
	{
		if (Singleton<PlayerManager>.instance)
		{
			Singleton<PlayerManager>.instance.onLocalHeroSet -= OnLocalHeroSet;
		}
		base.OnDestroy();
	}

	private void OnLocalHeroSet()
	{
		Singleton<PlayerManager>.instance.LocalHero.LocalEntity.onRespawn += OnLocalHeroRespawn;
	}

	private void OnLocalHeroRespawn(IEntityControllable obj)
	{
		if (selectedEntity != null)
		{
			// A respawn of the local hero drops any selection and empties the target HUD.
			PersistentSingleton<GUIManager>.instance.GameLayout.HudTarget.Target = null;
			ClearSelection();
		}
	}

	private void Update()
	{
		if (GameStateManager.Current.Type != GameStateType.PlayingGame || PersistentSingleton<GUIManager>.instance.GameLayout == null)
		{
			return;
		}
		// A destroyed marker ends the selection; spectators keep their HUD target.
		if (selectionObject == null)
		{
			if (!Singleton<NetworkManager>.instance.Spectator)
			{
				PersistentSingleton<GUIManager>.instance.GameLayout.HudTarget.Target = null;
			}
			if (selectedEntity != null)
			{
				ClearSelection();
			}
		}
		if (selectedEntity == null)
		{
			return;
		}
		// Dead targets are deselected, but a spectator's HUD target is left as is.
		if (selectedEntity != null && selectedEntity.State == EntityState.Dead)
		{
			if (!Singleton<NetworkManager>.instance.Spectator)
			{
				PersistentSingleton<GUIManager>.instance.GameLayout.HudTarget.Target = null;
			}
			ClearSelection();
			return;
		}
		if (selectedEntity != null && selectedEntity.MainRenderer.enabled != selectionObjectRenderer.enabled)
		{
			selectionObjectRenderer.enabled = selectedEntity.MainRenderer.enabled;
		}
		// Shrinks 0.25 per frame on x and z until at or below the target: with selectionScale 1 on
		// a non-building, 1.75 goes to 1.5, 1.25, then 1.0.
		if (selectionObject.localScale.x > selectionObjectScale)
		{
			selectionObject.localScale = new Vector3(selectionObject.localScale.x - 0.25f, 0.01f, selectionObject.localScale.z - 0.25f);
		}
		if (selectedEntity != null && selectionObjectRenderer.enabled != selectedEntity.MainRenderer.enabled)
		{
			selectionObjectRenderer.enabled = selectedEntity.MainRenderer.enabled;
		}
	}

	public void SelectVendor(VendorEntity vendor)
	{
		// Vendors get the neutral marker at scale 1 but no silhouette, HUD target or death
		// subscription.
		ClearSelection();
		if (vendor == null)
		{
			return;
		}
		selectedEntity = vendor;
		selectionObject = (Transform)UnityEngine.Object.Instantiate(selectionNeutralPrefab);
		selectionObjectScale = 1f;
		selectionObject.parent = vendor.gameObject.transform;
		selectionObject.rotation = Quaternion.identity;
		selectionObject.localPosition = new Vector3(0f, 0.05f, 0f);
		selectionObject.localScale = new Vector3(selectionObjectScale * 1.75f, 0.01f, selectionObjectScale * 1.75f);
		selectionObjectRenderer = selectionObject.renderer;
	}

	public void Select(IEntityControllable entity, bool active = true)
	{
		ClearSelection();
		if (entity == null)
		{
			return;
		}
		selectedEntity = entity;
		// The death handler stays attached after ClearSelection, so OnEntityDeath must check the
		// entity is still selected.
		selectedEntity.LocalEntity.onDeath += OnEntityDeath;
		if (selectedEntity != null)
		{
			// The silhouette uses the team color, or gray for untargetable entities, at 0.8 alpha.
			Color color = selectedEntity.LocalEntity.TeamColor;
			if (!selectedEntity.IsTargetable)
			{
				color = Color.gray;
			}
			color.a = 0.8f;
			Singleton<SilhouetteController>.instance.AddSilhouette(selectedEntity.LocalEntity.MainRendererComponent, color);
		}
		if (active)
		{
			// Allies always get the ally marker; others get the enemy marker when active and the
			// inactive marker otherwise.
			if (entity.EntityTeam == Singleton<PlayerManager>.instance.LocalHeroTeam)
			{
				selectionObject = (Transform)UnityEngine.Object.Instantiate(selectionAllyPrefab);
			}
			else
			{
				selectionObject = (Transform)UnityEngine.Object.Instantiate(selectionEnemyPrefab);
			}
		}
		else if (entity.EntityTeam == Singleton<PlayerManager>.instance.LocalHeroTeam)
		{
			selectionObject = (Transform)UnityEngine.Object.Instantiate(selectionAllyPrefab);
		}
		else
		{
			selectionObject = (Transform)UnityEngine.Object.Instantiate(selectionInactivePrefab);
		}
		// Spectators select through the player HUD and center the camera; players set the target
		// HUD.
		if (Singleton<NetworkManager>.instance.Spectator)
		{
			PersistentSingleton<GUIManager>.instance.GameLayout.HudPlayer.SelectEntity(entity);
			Singleton<CameraController>.instance.SetCenteringOnEntity(entity);
		}
		else
		{
			PersistentSingleton<GUIManager>.instance.GameLayout.HudTarget.Target = entity;
		}
		// Only buildings get a radius-based marker. Others use the base selection scale.
		selectionObjectScale = selectionScale * ((!entity.IsBuilding) ? 1f : entity.Radius);
		selectionObject.parent = entity.Trans;
		selectionObject.rotation = Quaternion.identity;
		selectionObject.localPosition = new Vector3(0f, 0.05f, 0f);
		selectionObject.localScale = new Vector3(selectionObjectScale * 1.75f, 0.01f, selectionObjectScale * 1.75f);
		selectionObjectRenderer = selectionObject.renderer;
		// Enemy towers also get a range viewer, which ClearSelection destroys.
		if (entity.EntityType == EType.Tower && entity.EntityTeam != Singleton<PlayerManager>.instance.LocalHeroTeam)
		{
			rangeViewerShadered = (RangeViewerShadered)UnityEngine.Object.Instantiate(rangeOfSelectionPref);
			rangeViewerShadered.Init((IAttackerControllable)entity);
		}
		lastSelectionTime = Time.time;
	}

	public void ClearSelection()
	{
		// The silhouette Select added is removed for every kind of entity.
		if (selectedEntity != null)
		{
			Singleton<SilhouetteController>.instance.RemoveSilhouette(selectedEntity.LocalEntity.MainRendererComponent);
		}
		if (selectedEntity != null)
		{
			selectedEntity = null;
		}
		if (selectionObject != null)
		{
			UnityEngine.Object.Destroy(selectionObject.gameObject);
			selectionObject = null;
		}
		if (rangeViewerShadered != null)
		{
			UnityEngine.Object.Destroy(rangeViewerShadered.gameObject);
			rangeViewerShadered = null;
		}
	}

	private void OnEntityDeath(IEntityControllable entity)
	{
		entity.LocalEntity.onDeath -= OnEntityDeath;
		// Always unsubscribes, but clears only when this entity is still the selection.
		if (selectedEntity == entity)
		{
			ClearSelection();
		}
	}
}
