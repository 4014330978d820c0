/*
 * Draws entity pawns on the minimap. CreatePawn gives each entity a slot index in an array for its
 * kind: either a particle slot or an instantiated icon renderer. The local hero instead gets its
 * own icon that follows its transform. SetPawnSettings later writes the position, color and
 * progress into that slot. Update pushes the particle arrays to their particle systems on timers,
 * while renderer icons are moved directly. Arrays only grow by one per created pawn.
 */
using UnityEngine;
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Client;
using System;
using Assets._Debug;

public class PawnDrawer : MonoBehaviour {
	public ParticleSystem particleSystemHero;
	public ParticleSystem particleSystemMinion;
	public ParticleSystem particleSystemBase;
	public ParticleSystem particleSystemTower;
	public ParticleSystem particleSystemHealingTower;
	public ParticleSystem particleSystemMonster;
	public ParticleSystem particleSystemVendor;
	public ParticleSystem particleSystemConquestPlace;

	public Renderer commanderEastIconPrefab;
	public Renderer commanderWestIconPrefab;
	public Renderer towerIconPrefab;
	public Renderer conquestIconPrefab;
	public Renderer localHeroIconPrefab;

	/// <summary>
	/// Each array stays null until the first pawn of its kind is created, and Update skips null
	/// arrays.
	/// </summary>
	private ParticleSystem.Particle[] particlesHero;
	private ParticleSystem.Particle[] particlesMinion;
	private ParticleSystem.Particle[] particlesBase;
	private ParticleSystem.Particle[] particlesHealingTower;
	private ParticleSystem.Particle[] particlesTower;
	private ParticleSystem.Particle[] particlesMonster;
	private ParticleSystem.Particle[] particlesVendor;
	private ParticleSystem.Particle[] particlesConquestPlace;

	private Renderer[] rendsCommander;
	private Renderer[] rendsTower;
	private Renderer[] rendsConquest;
	private Transform transRendLocalHero;

	private float lastFastUpdate;
	private float lastUpdate;

	/// <summary>
	/// Minion, hero, monster and siege particles are pushed every 0.1 s. Base and vendor particles
	/// are pushed at most once per second; that timer is checked inside the fast branch, so it is
	/// only polled on 0.1 s ticks.
	/// </summary>
	private void Update() {
		if (lastFastUpdate + 0.1f < Time.time) {
			lastFastUpdate = Time.time;

			if (particlesMinion != null)
				particleSystemMinion.SetParticles(particlesMinion, particlesMinion.Length);
			if (particlesHero != null)
				particleSystemHero.SetParticles(particlesHero, particlesHero.Length);
			if (particlesMonster != null)
				particleSystemMonster.SetParticles(particlesMonster, particlesMonster.Length);
			if (particlesTower != null)
				particleSystemTower.SetParticles(particlesTower, particlesTower.Length);

			if (lastUpdate + 1f < Time.time) {
				lastUpdate = Time.time;

				if (particlesBase != null)
					particleSystemBase.SetParticles(particlesBase, particlesBase.Length);
				if (particlesVendor != null)
					particleSystemVendor.SetParticles(particlesVendor, particlesVendor.Length);
			}
		}

	}

	/// <summary>
	/// The return value is the pawn id that SetPawnSettings expects. Growing an array returns its
	/// new length, so the first minion gets id 0 and the second gets id 1. Kinds that are not
	/// drawn, and the local hero, return 0 without allocating, and unknown kinds return -1.
	/// </summary>
	public int CreatePawn(Entity entity) {
		switch (entity.EntityType) {
			case EType.Hero:
				if (PlayerManager.IsEntityLocalHero(entity)) {
					InitHeroPrefab(entity);
					return 0;
				} else
					return ResizeParticleArray(ref particlesHero) - 1;
			case EType.Minion:
			case EType.Worker:
				return ResizeParticleArray(ref particlesMinion) - 1;
			case EType.Base:
				return 0;
			case EType.Commander:
				return ResizeRendArray(ref rendsCommander, entity.EntityTeam == Team.West ? 
					commanderEastIconPrefab : commanderWestIconPrefab) - 1;
			case EType.Tower:
				return ResizeRendArray(ref rendsTower, towerIconPrefab) - 1;
			case EType.Siege:
				return ResizeParticleArray(ref particlesTower) - 1;
			case EType.HealingTower:
				return 0;
			case EType.Monster:
				return ResizeParticleArray(ref particlesMonster) - 1;
			case EType.Spawn:
			case EType.Chest:
			case EType.BridgeSupport:
				return 0;//skip
			case EType.Activator:
				// Activators get a slot only when visible on the minimap, which matches the check
				// in SetPawnSettings.
				if (((EntityActivator)entity).isVisibleOnMinimap)
					return ResizeParticleArray(ref particlesVendor) - 1;
				return 0;
			case EType.ConquestPoint:
				int a = ResizeRendArray(ref rendsConquest, conquestIconPrefab) - 1;
				return a;
			case EType.Vendor:
			case EType.ChestVendor:
				return 0;//skip
			// Drop has no case here, so it falls to this branch, logs an error and returns -1.
			default:
				Debug.LogError("Undefinied pawn type " + entity.EntityType);
				return -1;
		}
	}

	private void InitHeroPrefab(Entity entity) {
		Renderer rend = Instantiate(localHeroIconPrefab) as Renderer;
		transRendLocalHero = rend.transform;
		transRendLocalHero.parent = transform;
		// The icon tracks the hero's rotation with a step of 0.2 and is repositioned through
		// SetPawnSettings.
		RotationFollow follow = transRendLocalHero.gameObject.AddComponent<RotationFollow>(); ;
		follow.target = entity.Trans;
		follow.step = 0.2f;
	}

	private int ResizeParticleArray(ref ParticleSystem.Particle[] array) {
		if (array == null) {
			array = new ParticleSystem.Particle[1];
		} else
			Array.Resize(ref array, array.Length + 1);

		return array.Length;
	}

	private int ResizeRendArray(ref Renderer[] array, Renderer rendPrefab) {
		// With no prefab, this returns 0, so CreatePawn's id becomes -1.
		if (rendPrefab == null) {
			Debug.LogError("Null rend prefab");
			return 0;
		}

		// The icon is parented to the drawer and stored in the new last slot.
		Renderer rend = Instantiate(rendPrefab) as Renderer;
		rend.transform.parent = transform;
		if (array == null) {
			array = new Renderer[1];
		} else
			Array.Resize(ref array, array.Length + 1);

		array[array.Length - 1] = rend;
		return array.Length;
	}



	public void SetPawnSettings(int pawnId, Entity entity, Vector3 entityPos, Color color, float progress = -1) {
		if (entity == null) {
			Debug.LogError("Null entity!");
			return;
		}

		// The world height is replaced by the minimap plane height plus pawnOffset; the small
		// extra offsets below place heroes above minions.
		entityPos.y = MinimapScreener.instance.fullViewMapPlane.position.y + MinimapScreener.instance.pawnOffset;

		switch (entity.EntityType) {
			case EType.Hero:
				// Only a non-local hero needs the particle array; the local hero uses its own icon
				// transform.
				if (particlesHero == null && !PlayerManager.IsEntityLocalHero(entity)) {
					Debug.LogError("Null particlesHero!");
					return;
				}

				entityPos.y += 0.1f;
				if (PlayerManager.IsEntityLocalHero(entity)) {
					transRendLocalHero.position = entityPos;
				} else {
					particlesHero[pawnId].position = entityPos;

					// A new slot starts with a default color, so the first call with any other
					// color also sets its size from startSize. After that, the size is reset only
					// when the color changes.
					if (particlesHero[pawnId].color != color) {
						particlesHero[pawnId].color = color;
						particlesHero[pawnId].size = particleSystemHero.startSize;
					}
				}
				return;

			case EType.Minion:
			case EType.Worker:
				entityPos.y += 0.09f;
				particlesMinion[pawnId].position = entityPos;

				if (particlesMinion[pawnId].color != color) {
					particlesMinion[pawnId].color = color;
					particlesMinion[pawnId].size = particleSystemMinion.startSize;
				}
				return;
			case EType.Base:
				return;
			case EType.Commander:
				rendsCommander[pawnId].transform.position = entityPos;
				return;
			case EType.Tower:
				rendsTower[pawnId].transform.position = entityPos;
				rendsTower[pawnId].material.SetColor("_Color", color);
				// Tower progress is always written, including -1, whereas conquest points below
				// skip -1.
				rendsTower[pawnId].material.SetFloat("_Progress", progress);
				return;
			case EType.Siege:
				particlesTower[pawnId].position = entityPos;

				if (particlesTower[pawnId].color != color) {
					particlesTower[pawnId].color = color;
					particlesTower[pawnId].size = particleSystemTower.startSize;
				}
				return;
			case EType.HealingTower:
				return;
			case EType.Monster:
				particlesMonster[pawnId].position = entityPos;

				if (particlesMonster[pawnId].color != color) {
					particlesMonster[pawnId].color = color;
					particlesMonster[pawnId].size = particleSystemMonster.startSize;
				}
				return;
			case EType.Vendor:
			case EType.ChestVendor:
				return;
			case EType.ConquestPoint:
				rendsConquest[pawnId].transform.position = entityPos;

				// The material color is read first, so SetColor is called only when the color
				// differs.
				Color colorRend = rendsConquest[pawnId].material.GetColor("_Color");
				if (colorRend != color)
					rendsConquest[pawnId].material.SetColor("_Color", color);

				if (progress != -1)
					rendsConquest[pawnId].material.SetFloat("_Progress", progress);
				return;
			case EType.Spawn:
			case EType.Chest:
			case EType.Drop:
			case EType.BridgeSupport:
				return;//skip
			case EType.Activator:
				// Hidden activators were given no slot in CreatePawn, so they return before
				// indexing.
				if (!((EntityActivator)entity).isVisibleOnMinimap)
					return;
				particlesVendor[pawnId].position = entityPos;

				if (particlesVendor[pawnId].color != color) {
					particlesVendor[pawnId].color = color;
					particlesVendor[pawnId].size = particleSystemVendor.startSize;
				}
				return;
			default:
				Debug.LogWarning("Undefinied pawn type:" + entity.EntityType);
				return;
		}
	}
}
