/*
 * Drives a projectile whose hits follow the skill's shape. Line skills sweep the segment travelled
 * since the last check and hit entities in flight, while area and front skills gather victims only
 * when the explosion happens. Initialize prepares the target point and the per-line victim list,
 * and for extra bullets it creates visual clones that Update steers toward fanned-out targets. The
 * explosion takes two calls: the first Explode call only sets expectedToExplode, and the next
 * Update or the forced coroutine calls Explode again to spawn effects and units, apply damage or
 * healing, destroy the clones and release the bullet. Gizmo methods redraw the search shapes for
 * debugging.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using QTree;
using UnityEngine;
using Object = UnityEngine.Object;

public class CollidableBulletEffect : BulletEffect
{
	/// <summary>
	/// When set, a line shot explodes as soon as its newest recorded victim is not the attacker.
	/// </summary>
	public bool explodeOnFirstContact = false;
	public bool onUnitSpawnLookAtSender;
	public bool alwaysVisibleDebug;
	/// <summary>
	/// Set by the first Explode call; while it is set, Update does nothing but finish the
	/// explosion.
	/// </summary>
	private bool expectedToExplode;

	/// <summary>
	/// Visual clones for extra bullets, the first AdditionalBullets on one side and the rest on the
	/// other; fakeCopiesTargets holds the destination for the same index.
	/// </summary>
	private Transform[] fakeCopies;
	private Vector3[] fakeCopiesTargets;

	/// <summary>
	/// Ids of entities already swept by a line shot; only created for line skill types.
	/// </summary>
	private List<int> lineVictims;
	private float lastLineSearch;
	/// <summary>
	/// Start of the strip swept by the next line search; moved to the bullet position after each
	/// search.
	/// </summary>
	private Vector3 lastCheckPosition;

	/// <summary>
	/// Logs only and never calls the base, so initialization with a Transform is skipped entirely
	/// for this bullet.
	/// </summary>
	public override void Initialize(Transform target, IAttackerControllable attacker, float dmg, Skill skill)
	{
		Debug.LogError("This method is NOT allowed for collidable bullet, propably bad skill: " + skill.SkillName);
	}

	public override void Initialize(Vector3 targetPosition, IAttackerControllable attacker, float dmg, Skill skill)
	{
		if (skill == null)
		{
			Debug.LogWarning("This bullet can be initialized only with skill");
		}

		// A non-zero offset pins the target height to the terrain height plus that offset.
		if (forceYOverTarrainForTarget != 0)
		{
			targetPosition.y = HeightMap.GetHeight(targetPosition) + forceYOverTarrainForTarget;
		}
		
		if (skill.Type == SkillType.LineShot ||
		    skill.Type == SkillType.LineShotCutTarget)
		{
			lineVictims = new List<int>();
			lastLineSearch = 0;
		}

		// Short aims are pushed out to full range along the same direction: attacker at origin,
		// target (3,0,4) and Range 10 give (6,0,8).
		if (skill.Type == SkillType.FrontShot ||
		    skill.Type == SkillType.LineShot)
		{
			if ((attacker.Position - targetPosition).magnitude < skill.Range)
			{
				var bulletRange = targetPosition - attacker.Position;
				bulletRange = bulletRange.normalized*skill.Range;
				targetPosition = attacker.Position + bulletRange;
			}
		}

		base.Initialize(targetPosition, attacker, dmg, skill);

		expectedToExplode = false;
		if (skill.AdditionalBullets > 0 && skill.Type != SkillType.Area && skill.Type != SkillType.AreaTarget)
		{
			// Scales the aim direction to ExplosionRange and turns it a quarter turn in the XZ
			// plane (x,z becomes z,-x) to get the sideways fan axis.
			Vector3 sideDisplacement = (targetPosition - attacker.Position);
			sideDisplacement = sideDisplacement.normalized*skill.ExplosionRange;
			float buff = sideDisplacement.z;
			sideDisplacement.z = -sideDisplacement.x;
			sideDisplacement.x = buff;
			// Each step is ExplosionRange/AdditionalBullets, so the outermost clones land
			// ExplosionRange to each side: with 2 extra bullets and range 4, targets sit 2 and 4
			// units out on both sides.
			Vector3 d1 = sideDisplacement/skill.AdditionalBullets;
			Vector3 d2 = -sideDisplacement/skill.AdditionalBullets;

			fakeCopiesTargets = new Vector3[skill.AdditionalBullets*2];
			fakeCopies = new Transform[skill.AdditionalBullets*2];

			for (int i = 0; i < skill.AdditionalBullets; i++)
			{
				fakeCopiesTargets[i] = targetPosition + d2*(i + 1);
				// The clone's bullet component is destroyed at once, so the clone is only a visual
				// moved by this bullet's Update and has no hit logic of its own.
				GameObject fake = (GameObject) Instantiate(gameObject, transform.position, transform.rotation);
				CollidableBulletEffect tempEffect = fake.GetComponent<CollidableBulletEffect>();
				tempEffect.isFakeBullet = true;
				DestroyImmediate(tempEffect);
				fakeCopies[i] = fake.transform;
				fakeCopies[i].parent = transform.parent;
				fakeCopies[i].LookAt(fakeCopiesTargets[i], Vector3.up);
			}

			for (int i = 0; i < skill.AdditionalBullets; i++)
			{
				fakeCopiesTargets[i + skill.AdditionalBullets] = targetPosition + d1*(i + 1);
				GameObject fake = Instantiate(gameObject, transform.position, transform.rotation) as GameObject;
				CollidableBulletEffect tempEffect = fake.GetComponent<CollidableBulletEffect>();
				tempEffect.isFakeBullet = true;
				DestroyImmediate(tempEffect);
				fakeCopies[i + skill.AdditionalBullets] = fake.transform;
				fakeCopies[i + skill.AdditionalBullets].parent = transform.parent;
				fakeCopies[i + skill.AdditionalBullets].LookAt(fakeCopiesTargets[i + skill.AdditionalBullets], Vector3.up);
			}
		}
		// Seeds the first line sweep at the position the bullet has after base initialization.
		lastCheckPosition = trans.position;
	}

	public List<int> LineVictims
	{
		get
		{
			return lineVictims;
		}
	}

	public override void Update()
	{
		if (trans == null)
			return;
		if (expectedToExplode)
		{
			Explode();
			return;
		}
		if (IsSending)
		{
			// While still being sent, the bullet stays at the attacker's shoot point, and an
			// interruption forces the explosion.
			trans.position = attacker.ShootStartPosition;
			if (CheckForRupt())
			{
				ForceExplode();
			}
			return;
		}
		if (skill == null)
			return;
		if (skill.AdditionalBullets > 0 && fakeCopies != null)
		{
			// Clones move step units per frame straight toward their targets; an infinite speed
			// gives an infinite step, so they are left where they are.
			float step = speed*Time.deltaTime*50;
			if (step != float.PositiveInfinity)
			{
				for (int i = 0; i < fakeCopies.Length; i++)
				{
					Vector3 direction = fakeCopiesTargets[i] - fakeCopies[i].position;
					direction.Normalize();
					fakeCopies[i].position = fakeCopies[i].position + direction*step;
				}
			}
		}
		
		if (skill.Type == SkillType.LineShot ||
		    skill.Type == SkillType.LineShotCutTarget)
		{
			// Searches are throttled to once every 0.01/speed seconds, e.g. every 0.02 s at speed
			// 0.5.
			if (lastLineSearch + 0.01f/speed < Time.time)
			{
				// Sweeps the strip between the current and last checked positions,
				// 2*ExplosionRange wide, so a fast bullet does not skip entities between searches.
				List<Entity> objects = QuadTreeFinder.FindInLine(new Vector2(trans.position.x, trans.position.z),
					new Vector2(lastCheckPosition.x, lastCheckPosition.z), skill.ExplosionRange*2);
				
				lastCheckPosition = trans.position;
				HitVictims(objects);
				lastLineSearch = Time.time;
				// The attacker can be recorded as a victim through the ally branch, so it is
				// excluded from triggering the first-contact explosion.
				if (explodeOnFirstContact && lineVictims.Count > 0 && lineVictims[lineVictims.Count - 1] != attacker.Id)
				{
					// Setting the flag first makes this Explode call run the full explosion
					// instead of the arming step.
					expectedToExplode = true;
					Explode();
					return;
				}
			}
		}
		base.Update();
	}

	/// <summary>
	/// Each entity id is handled once per bullet. Enemies take damage and hit effects, and allies
	/// are healed unless missAlly is set. Allies skipped that way are not recorded, so they are
	/// considered again. Dead or untargetable entities are recorded without effect and never
	/// rechecked.
	/// </summary>
	private void HitVictims(List<Entity> objects)
	{
		for (int i = 0; i < objects.Count; i++)
		{
			if (lineVictims.Contains(objects[i].Id)) continue;
			Entity e = objects[i];
			if (e.IsAlive && e.isTargetable)
			{
				if (e.EntityTeam != attacker.EntityTeam)
				{
					e.Controller.HandleHit(damage, TrueSender, skill);
					UseEntityTargetEffect(e);

					if (onHit != null)
					{
						onHit(e);
					}
					StartAfterHitEffect(e.Position);

					if (e.Life < 1 && afterKillPrefab != null && e.CurrentMorphEffect == null)
					{
						SetAfterKillPrefab(e);
					}
				}
				else if(!missAlly)
				{
					e.Controller.HandleSupport(skill.Heal, TrueSender, skill);
					if (onHit != null)
						onHit (e);
				}
				else
				{
					continue;
				}
			};
			lineVictims.Add(e.Id);
		}
	}

	/// <summary>
	/// The first call only arms the explosion and may snap the bullet to terrain height plus
	/// targetYOverTerrain; the full explosion runs on the next call.
	/// </summary>
	protected override void Explode()
	{
		if (!expectedToExplode)
		{
			expectedToExplode = true;
			if (Mathf.Abs(targetYOverTerrain) > 0.00001)
			{
				Vector3 pos = HeightMap.CalcPositionWithHeight(trans.position);
				pos.y += targetYOverTerrain;
				trans.position = pos;
			}
			return;
		}

		// Explosion visuals appear only while the attacker's renderer is enabled and the bullet
		// has left the sender, with one extra per clone.
		if (explosionPrefab != null && attacker != null && attacker.MainRenderer.enabled && !IsSending)
		{
			Transform go = EffectManager.CreateFxEffect(explosionPrefab, Singleton<EffectManager>.instance.trans, trans.position,
				CalcExplosionRotation(), attacker.Id);
			if(vfxControlData != null && vfxControlData.isVfxControllerInExplosion)
			{
				go.GetComponent<VFXController>().SetCustomizationSettings(skill, attacker as IHeroControllable);
			}
			if (skill.AdditionalBullets > 0 && fakeCopies != null)
			{
				for (int i = 0; i < fakeCopies.Length; i++)
				{
					EffectManager.CreateFxEffect(explosionPrefab, Singleton<EffectManager>.instance.trans, fakeCopies[i].position,
						fakeCopies[i].rotation);
				}
			}

			if (terrainExplosionPref != null)
			{
				TerrainExplosionDrawer ted = (TerrainExplosionDrawer) Instantiate(terrainExplosionPref);
				ted.SetPosition(trans.position, skill.ExplosionRange);
			}
		}
		if (skill && !string.IsNullOrEmpty(skill.SpawnUnit))
		{
			if (skill.Type != SkillType.Area && skill.Type != SkillType.AreaTarget)
			{
				if (onUnitSpawnLookAtSender)
					Singleton<SpawnManager>.instance.CreateSpawn(skill, trans.position, skill.Sender.Position, Vector3.one,
						string.Empty, null);
				else
					Singleton<SpawnManager>.instance.CreateSpawn(skill, trans.position, string.Empty, null);
			}
			else
			{
				// Area skills spread 1+AdditionalBullets spawns evenly on a circle of
				// ExplosionRange radius, the first at +Z from the bullet; with 3 extra bullets the
				// angle steps by 90 (360/4).
				float deg = 360f/(1f + skill.AdditionalBullets);
				float offsetRot = 0;
				for (int i = 0; i < 1 + skill.AdditionalBullets; i++)
				{
					float posX = trans.position.x + Mathf.Sin(offsetRot*0.017444445f)*skill.ExplosionRange;
					float posZ = trans.position.z + Mathf.Cos(offsetRot*0.017444445f)*skill.ExplosionRange;
					if (onUnitSpawnLookAtSender)
						Singleton<SpawnManager>.instance.CreateSpawn(skill, new Vector3(posX, trans.position.y, posZ),
							skill.Sender.Position, Vector3.one, string.Empty, null);
					else
						Singleton<SpawnManager>.instance.CreateSpawn(skill, new Vector3(posX, trans.position.y, posZ), 
							string.Empty, null);
					offsetRot += deg;
				}
			}
		}
		
		List<Entity> objects = null;

		// Instant bullets and area skills hit a circle at the target. Front shots hit a triangle
		// from the attacker to a base through the target, ExplosionRange to each side. Line shots
		// already hit their victims in flight, so nothing is searched for them here.
		if (speed == float.PositiveInfinity || skill.Type == SkillType.AreaTarget || skill.Type == SkillType.Area)
		{
			objects = QuadTreeFinder.FindCircle(new Vector2(target.position.x, target.position.z), skill.ExplosionRange);
		}
		else if (skill.Type == SkillType.FrontShot)
		{
			Vector3 bulletRange = target.position - attacker.Position;
			Vector2 d = (new Vector2(bulletRange.z, -bulletRange.x).normalized) * skill.ExplosionRange;
			objects = QuadTreeFinder.FindTriangle(new Vector2(target.position.x, target.position.z) + d,
				new Vector2(target.position.x, target.position.z) - d,
				new Vector2(attacker.Position.x, attacker.Position.z));
		}
		else if (skill.Type != SkillType.LineShot &&
		         skill.Type != SkillType.LineShotCutTarget)
		{
			Debug.Log("Unknown collidable skill!");
		}
		if (objects != null)
		{
			// Applies the same enemy and ally rules as HitVictims, except that no victim list is
			// kept and dead or untargetable entities are simply skipped.
			for (int i = 0; i < objects.Count; i++)
			{
				var currObj = objects[i];
				if (currObj.IsAlive && currObj.isTargetable)
				{
					if (currObj.EntityTeam != attacker.EntityTeam)
					{
						currObj.Controller.HandleHit(damage, TrueSender, skill);
						UseEntityTargetEffect(currObj);
						if (onHit != null)
						{
							onHit(currObj);
						}
						StartAfterHitEffect(currObj.Position);

						if (currObj.Life < 1 && afterKillPrefab != null && currObj.CurrentMorphEffect == null)
						{
							SetAfterKillPrefab(currObj);
						}
					}
					else if (!missAlly)
					{
						currObj.Controller.HandleSupport(skill.Heal, TrueSender, skill);
						if (onHit != null)
							onHit(currObj);
					}
				}
			}
		}
		if (onExplode != null)
			onExplode (trans.position);

		// Clones are destroyed and the arrays cleared so that Update and Explode no longer touch
		// them.
		if (skill.AdditionalBullets > 0 && fakeCopies != null)
		{
			for (int i = 0; i < fakeCopies.Length; i++)
			{
				DestroyImmediate(fakeCopies[i].gameObject);
			}
			fakeCopies = null;
			fakeCopiesTargets = null;
		}
		Release ();
	}

	protected override System.Collections.IEnumerator ForceExplodeCoroutine()
	{
		// Waits for the end of the frame, then sets the flag so the explosion skips the arming
		// step.
		yield return new WaitForEndOfFrame();
		expectedToExplode = true;
		Explode();
	}

	/// <summary>
	/// Draws the search shapes when the object is selected; OnDrawGizmos draws the same shapes only
	/// when alwaysVisibleDebug is set.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (attacker == null || skill == null)
			return;

		if (skill.Type == SkillType.LineShot ||
		    skill.Type == SkillType.LineShotCutTarget)
		{
			DrawLineGizmos();
		}
		if (skill.Type == SkillType.FrontShot)
		{
			DrawFrontShotGizmos();
		}
	}

	private void OnDrawGizmos()
	{
		if (attacker == null || skill == null || !alwaysVisibleDebug)
			return;

		if (skill.Type == SkillType.LineShot ||
		    skill.Type == SkillType.LineShotCutTarget)
		{
			DrawLineGizmos();
		}
		if (skill.Type == SkillType.FrontShot)
		{
			DrawFrontShotGizmos();
		}
	}

	private void DrawLineGizmos()
	{
		Gizmos.color = Color.blue;
		// Blue and white outline the last swept strip at slightly different widths so both stay
		// visible; red outlines the whole path from the spawn position to the target.
		DrawGizmosLineBox(lastCheckPosition, transform.position, skill.ExplosionRange*1.98f);
		Gizmos.color = Color.white;
		DrawGizmosLineBox(lastCheckPosition, transform.position, skill.ExplosionRange*1.96f);

		Gizmos.color = Color.red;
		DrawGizmosLineBox(startSpawnPosition, target.position, skill.ExplosionRange*2.02f);

		Gizmos.color = Color.red;
		Vector2 beg = new Vector2(startSpawnPosition.x, startSpawnPosition.z);
		Vector2 end = new Vector2(target.position.x, target.position.z);
		float width = skill.ExplosionRange*2;
		List<Entity> objects = QuadTreeFinder.FindInLine(beg, end, width);

		// Green marks recorded victims that still exist; red marks entities on the whole path not
		// yet hit, apart from the attacker.
		Gizmos.color = Color.green;
		foreach (int id in lineVictims)
		{
			Entity e = Singleton<EntityManager>.instance.GetEntity(id);
			if (e == null)
				continue;
			Gizmos.DrawSphere(e.Position, e.Radius);
		}

		Gizmos.color = Color.red;
		foreach (Entity e in objects)
		{
			if (lineVictims.Contains(e.Id) || e.Id == attacker.Id) continue;
			Gizmos.DrawSphere(e.Position, e.Radius);
		}
		
		// Yellow is the bounding box of the thick-line polygon, used for a raw quad tree query.
		// Cyan lines go from each entity toward the box centre by its radius, and a sphere marks
		// entities whose centre or that edge point lies inside the polygon.
		MathSupport.ThickLine thick = new MathSupport.ThickLine(beg, end, width);

		Vector2 minir = thick[0];
		Vector2 maxir = thick[0];
		for (int i = 1; i < thick.Count; i++)
		{
			if (thick[i].x < minir.x)
				minir.x = thick[i].x;
			if (thick[i].y < minir.y)
				minir.y = thick[i].y;

			if (thick[i].x > maxir.x)
				maxir.x = thick[i].x;
			if (thick[i].y > maxir.y)
				maxir.y = thick[i].y;
		}

		Vector2 center = (maxir + minir)*0.5f;
		Vector2 size = maxir - minir;

		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(new Vector3(center.x, 0, center.y), new Vector3(size.x, 1, size.y));
		objects = QuadTreeSystem.instance.QuadTree.Query(new BoundingRect(minir.x, minir.y, Mathf.Abs(maxir.x - minir.x),
			Mathf.Abs(maxir.y - minir.y)));
		Gizmos.color = Color.cyan;
		foreach (Entity e in objects)
		{
			Vector2 radPos = e.QuadTreePosition + ((center - e.QuadTreePosition).normalized*e.Radius);
			Gizmos.DrawLine(e.Position, new Vector3(radPos.x, e.Position.y + 0.1f, radPos.y));
			if (MathSupport.IsInPoly(thick, e.QuadTreePosition) || MathSupport.IsInPoly(thick, radPos))
			{
				Gizmos.DrawSphere(e.Position, e.Radius*0.9f);
			}
		}
	}

	/// <summary>
	/// Outlines a rectangle of the given width around the segment, flattened to y=0, by offsetting
	/// both ends along the perpendicular dir.
	/// </summary>
	private void DrawGizmosLineBox(Vector3 beg, Vector3 end, float width)
	{
		beg.y = 0;
		end.y = 0;
		Vector3 raze = (end - beg);
		Vector3 dir = new Vector3(raze.z, 0, -raze.x).normalized*width*0.5f;
		Vector3[] tabik = new Vector3[4]
		{
			beg - dir,
			beg + dir,
			end + dir,
			end - dir
		};
		Gizmos.DrawLine(tabik[0], tabik[1]);
		Gizmos.DrawLine(tabik[1], tabik[2]);
		Gizmos.DrawLine(tabik[2], tabik[3]);
		Gizmos.DrawLine(tabik[3], tabik[0]);
	}

	/// <summary>
	/// Repeats the front-shot triangle query from Explode; spheres turn green once the explosion is
	/// armed or done.
	/// </summary>
	private void DrawFrontShotGizmos()
	{
		Vector3 bulletRange = target.position - attacker.Position;
		Vector2 d = (new Vector2(bulletRange.z, -bulletRange.x).normalized)*skill.ExplosionRange;
		
		List<Entity> objects = QuadTreeFinder.FindTriangle(new Vector2(target.position.x, target.position.z) + d,
			new Vector2(target.position.x, target.position.z) - d,
			new Vector2(attacker.Position.x, attacker.Position.z));
		Gizmos.color = (isExploded || expectedToExplode) ? Color.green : Color.red;
		foreach (Entity e in objects)
		{
			if (e.Id == attacker.Id)
				continue;
			Gizmos.DrawSphere(e.Position, e.Radius);
		}

		Gizmos.color = Color.white;
		Gizmos.DrawLine(attacker.Position, target.position + new Vector3(d.x, 0, d.y));
		Gizmos.DrawLine(attacker.Position, target.position - new Vector3(d.x, 0, d.y));
		Gizmos.DrawLine(target.position + new Vector3(d.x, 0, d.y), target.position - new Vector3(d.x, 0, d.y));
	}
}
