/*
 * Slave-side controller for a healing tower that applies the tower's aura on each regeneration
 * tick the base reports. Initialize fetches the HealingTower component and, when the tower lists
 * target catch points, stores them as a polygon on the XZ plane. UpdateRegen gathers entities from
 * the quad tree, then damages and debuffs enemies or boosts allies. It returns whether the base
 * tick happened.
 */
using System.Collections.Generic;
using Assets._AI.Controller;
using Assets._Controllable.BasicEntity;
using Assets._Controllable.HealingTower;
using Assets._Client;
using ExitGames.Client.Photon;
using UnityEngine;

class HealingTowerSlaveController : AttackerSlaveController
{
	private Vector2[] catchPoints;

	public override IEntityControllable Entity
	{
		get { return HealingTower; }
	}

	protected override IAttackerControllable Attacker
	{
		get { return HealingTower; }
	}

	protected IHealingTowerControllable HealingTower { get; set; }

	#region Initialize

	public override void Initialize()
	{
		HealingTower = GetEntityComponent<HealingTower>();
		base.Initialize();

		Transform[] transforms = ((HealingTower) HealingTower.LocalEntity).targetsCatchPoints;
		if (transforms.Length > 0)
		{
			catchPoints = new Vector2[transforms.Length];
			for (int i = 0; i < transforms.Length; i++)
			{
				// Only x and z are kept and y is dropped; with no catch points, catchPoints stays
				// null and the square search is used instead.
				catchPoints[i] = new Vector2(transforms[i].position.x, transforms[i].position.z);
			}
		}
	}

	#endregion

	public override bool UpdateRegen()
	{
		if (base.UpdateRegen())
		{
			var h = (HealingTower) HealingTower.LocalEntity;

			List<Entity> availableEnemies = null;

			if (catchPoints == null)
			{
				// The square is centred on the tower with a side of twice the explosion range; for
				// example, range 5 at x=10 covers x from 5 to 15.
				availableEnemies = QTree.QuadTreeFinder.FindRect(h.Position.x - h.skillAura.ExplosionRange, h.Position.z - h.skillAura.ExplosionRange,
					h.skillAura.ExplosionRange*2, h.skillAura.ExplosionRange*2);
			}
			else
			{
				availableEnemies = QTree.QuadTreeFinder.FindInPoly(catchPoints);
			}

			foreach (Entity e in availableEnemies)
			{
				if (!e.IsTargetable) continue;

				// A Jungle-team tower never hits; it boosts any entity that is not in the Attack
				// state, and Jungle entities in any state. Damage is 30% of max life plus the
				// target's regen, so 1000 max life and 5 regen gives 305.
				if (e.EntityTeam != h.EntityTeam && h.EntityTeam != Team.Jungle)
				{
					e.Controller.HandleHit(e.MaxLife*0.3f + e.LifeRegen, HealingTower, null);
					if (h.enemyBoosts == null)
						Debug.LogError("Null enemu boosts for healing tower");
					else
						e.Controller.HandleEntityBoosts(h.enemyBoosts);
				}
				else if ((h.EntityTeam == Team.Jungle && (e.State != EntityState.Attack)) || e.EntityTeam == h.EntityTeam)
				{
					if (h.boosts == null)
						Debug.LogError("Null ally boosts for healing tower");
					else
					{
						e.Controller.HandleEntityBoosts(h.boosts);
						if (e.IsHero)
						{
							var hero = (Hero) e;
							// Heroes that died after both their last attack and their last cast
							// also get the invulnerability boosts.
							if (hero.LastDeathTime > hero.LastAttackTime && hero.LastDeathTime > hero.LastCastTime)
							{
								e.Controller.HandleEntityBoosts(h.invulerabilityBoosts);
							}

						}
					}
				}
			}
			return true;
		}
		return false;
	}
}
