/*
 * Keeps a link between the attacker and a target, and at each search interval damages or heals
 * entities in a square probe that slides along the link. Initialize sets the target, either
 * following a Transform or using a fixed point extended to full range for shot skills, and InitMe
 * attaches the sender point and scales the effect. Update ends the link when the work time runs
 * out, the attacker is disabled, dies or teleports, the target dies, or the link grows too long.
 * Explode without wantedToExplode only attaches the bind point, so teardown happens only once the
 * flag is set.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using QTree;
using UnityEngine;
using System.Collections;

public class JoinBulletEffect : BulletEffect
{
	public Transform senderPointPrefab;
	public Transform bindPointPrefab;
	/// <summary>
	/// When set, a Transform target is reduced to its current position instead of being followed.
	/// </summary>
	public bool forceToPositionJoin;


	public float lineSearchInterval = 0.01f;
	private float lastLineSearch;
	public float rangeScale = 1;

	private Transform senderPoint;
	private Transform bindPoint;
	/// <summary>
	/// Fraction of the attacker-to-bullet distance where the probe currently sits; wrapped back
	/// below 1 after each step.
	/// </summary>
	private float progress;

	private float startTime;

	private bool wantedToExplode;

	private float joinRange;

	public float JoinRange
	{
		get {return joinRange;}
		set {joinRange = value;}
	}

	public override void Initialize(Transform target, IAttackerControllable attacker, float dmg, Skill skill)
	{
		if (forceToPositionJoin)
		{
			base.Initialize(target.position, attacker, dmg, skill);
		}
		else
		{
			base.Initialize(target, attacker, dmg, skill);
		}
		InitMe();
	}

	public override void Initialize(Vector3 targetPosition, IAttackerControllable attacker, float dmg, Skill skill)
	{
		if (skill.Type == SkillType.FrontShot ||
		    skill.Type == SkillType.LineShot ||
		    skill.Type == SkillType.LineShotCutTarget)
		{
			if ((attacker.Position - targetPosition).magnitude < skill.Range)
			{
				var bulletRange = targetPosition - attacker.Position;
				bulletRange = bulletRange.normalized*skill.Range;
				targetPosition = attacker.Position + bulletRange;
			}
		}
		base.Initialize(targetPosition, attacker, dmg, skill);
		InitMe();
	}

	void InitMe()
	{
		wantedToExplode = false;
		// maxRange is lifted; Update instead ends the link once it is longer than joinRange plus
		// ExplosionRange.
		maxRange = float.PositiveInfinity;
		joinRange = skill.Range;
		if (senderPointPrefab != null)
		{
			senderPoint = (Transform) Instantiate(senderPointPrefab);
			MainRenderer mr = attacker.LocalEntity.MainRendererComponent;
			// The sender point follows the renderer's shoot offset when present, otherwise the
			// attacker's transform.
			senderPoint.transform.parent = mr != null && mr.shootOffsetTransform != null ? mr.shootOffsetTransform : attacker.Trans;
			senderPoint.localPosition = Vector3.zero;
		}
		
		if (realisticMoveEffect.isTurnedOn)
		{
			Debug.LogWarning("Theres no possibillity to make realistic line bullet!");
			realisticMoveEffect.isTurnedOn = false;
		}

		// Only x and z are scaled, matching the probe size on the ground.
		transform.localScale = new Vector3(skill.ExplosionRange*rangeScale, transform.localScale.y, skill.ExplosionRange*rangeScale);
		startTime = Time.time;

	}

	public override void Update()
	{
		if (trans == null)
			return;
		// Any of these conditions ends the link at once, with the flag set so Explode does the
		// full teardown.
		if (startTime + skill.WorkTime < Time.time 
			|| attacker.IsStunned
			|| attacker.EntityType == Assets._Controllable.BasicEntity.EType.Hero && ((IHeroControllable) attacker).IsSilenced
			|| (entityTarget != null && entityTarget.State == EntityState.Dead)
			|| attacker.IsForcedToMove
			|| attacker.State == EntityState.Dead
			|| attacker.State == EntityState.Teleport
		)
		{
			wantedToExplode = true;
			Explode();
			return;
		}
		if (lastLineSearch + lineSearchInterval < Time.time)
		{
			Vector3 dir = trans.position - attacker.Position;
			float dist = dir.magnitude;
			if (dist > joinRange + skill.ExplosionRange)
			{
				wantedToExplode = true;
				Explode();
				return;
			}

			// The probe advances speed units per search and wraps: speed 2 over distance 10 adds
			// 0.2, so it crosses the link in about five searches before restarting near the
			// attacker.
			progress += speed/dist;
			if (progress > 1)
				progress--;
			Vector2 mid = speed != float.PositiveInfinity
				? new Vector2(attacker.Position.x + dir.x*progress, attacker.Position.z + dir.z*progress)
				: new Vector2(target.position.x, target.position.z);

			// A square of side 2*ExplosionRange centred on the probe; no victim list is kept, so
			// an entity inside it is hit again at every search.
			List<Entity> objects = QuadTreeFinder.FindRect(mid.x - skill.ExplosionRange, mid.y - skill.ExplosionRange,
				skill.ExplosionRange*2, skill.ExplosionRange*2);
			
			for (int i = 0; i < objects.Count; i++)
			{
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
					else if (!missAlly)
					{
						e.Controller.HandleSupport(skill.Heal, TrueSender, skill);
						if (onHit != null)
							onHit(e);
					}
				}
			}
			lastLineSearch = Time.time;
		}

		base.Update();
	}

	protected override void Explode()
	{
		// Without the flag, the bind point is created once and becomes the fog-of-war part,
		// destroying the previous one, and the link keeps running.
		if (!wantedToExplode)
		{
			if (bindPoint == null && bindPointPrefab != null)
			{
				bindPoint = (Transform)Instantiate(bindPointPrefab);
				bindPoint.transform.parent = trans;
				bindPoint.localPosition = Vector3.zero;
				bindPoint.rotation = Quaternion.identity;

				if (partToFowDeactivate)
					Destroy(partToFowDeactivate);
				partToFowDeactivate = bindPoint.gameObject;
			}
			return;
		}

		if (explosionPrefab != null && attacker.MainRenderer.enabled)
		{
			EffectManager.CreateFxEffect(explosionPrefab, EffectManager.Transform, target.position,
				explosionPrefab.rotation);
		}
		if (onExplode != null)
			onExplode (trans.position);

		if (senderPoint != null)
		{
			DestroyImmediate(senderPoint.gameObject);
		}
		if(bindPoint != null)
		{
			DestroyImmediate(bindPoint.gameObject);
		}
		Release ();
	}

	/// <summary>
	/// Waits for the end of the frame, then sets the flag so Explode tears the link down.
	/// </summary>
	protected override System.Collections.IEnumerator ForceExplodeCoroutine()
	{
		yield return new WaitForEndOfFrame();
		wantedToExplode = true;
		Explode();
	}
}
