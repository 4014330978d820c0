/*
 * A projectile that flies through its waypoints in order, moving a fixed step each frame and
 * damaging or healing entities near the path through quadtree queries. It explodes after the last
 * waypoint, when its owner becomes unable to act, or when it sinks below the terrain, but Explode
 * waits until minLifeTime has passed since initTime, so Update keeps retrying it each frame.
 * DefineWaypoints reshapes the waypoint transforms at runtime and then resets progress through
 * InitMe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using QTree;
using UnityEngine;
using Random = UnityEngine.Random;

public class TrackingBulletEffect : BulletEffect
{
    public Transform[] waypoints;
    public float minLifeTime;
    /// <summary>
    /// When true, entities can be hit again after each waypoint is reached.
    /// </summary>
    public bool clearHitVictimsOnWayPoint;
    public bool ignoreLastVictims;
    public bool checkOwnerState;
    /// <summary>
    /// A value greater than 0 overrides the skill's ExplosionRange as the hit radius.
    /// </summary>
    public float forcedExplosionRange;
    public bool isSendingFromFirstWaipoint;
    /// <summary>
    /// How many positions along each frame's step are tested for hits.
    /// </summary>
    public float checksPerStep = 1;
    /// <summary>
    /// IDs of entities already processed, which are skipped unless ignoreLastVictims is set.
    /// </summary>
    private List<int> hitVictims = new List<int>();
    /// <summary>
    /// Index of the waypoint currently being approached. Reaching waypoints.Length means the path
    /// is done.
    /// </summary>
    private int part = 0;

    /// <summary>
    ///  resets vars in case you set the waypoints using DefineWaypoints
    /// </summary>
    private void InitMe()
    {
        part = 0;
        hitVictims = new List<int>();
        foreach (var p in waypoints)
        {
            // Reparenting keeps each waypoint's world position but detaches it from whatever it
            // followed before.
            p.parent = EffectManager.instance.transform;
        }
    }

    public override void Initialize(Transform target, IAttackerControllable attacker, float dmg, Skill skill)
    {
        base.Initialize(target, attacker, dmg, skill);
        transform.LookAt(target.position);
        // Overrides any inspector value with the skill's WorkTime.
        minLifeTime = skill.WorkTime;
        InitMe();
    }

    public override void Initialize(Vector3 targetPosition, IAttackerControllable attacker, float dmg, Skill skill)
    {
        base.Initialize(targetPosition, attacker, dmg, skill);
        transform.LookAt(targetPosition);
        minLifeTime = skill.WorkTime;
        InitMe();
    }

    public override void Update()
    {
        if (trans == null || QuadTreeSystem.instance == null)
            return;

        if (skill == null)
            return;

        // While IsSending, the projectile is pinned to its launch point and does no movement or
        // hit checks.
        if (IsSending)
        {
            if (isSendingFromFirstWaipoint)
            {
                trans.position = waypoints[0].position;
            }
            else
            {
                trans.position = attacker.ShootStartPosition;
            }
            return;
        }

        // Example for the terrain test: with terrain height 5 and acceptedYUnderTerrain 0.5, it
        // explodes once y drops below 4.5.
        if (part == this.waypoints.Length || (checkOwnerState && (attacker.State == EntityState.Dead || attacker.IsStunned ||
                                                ((IHeroControllable)attacker).IsSilenced || attacker.IsForcedToMove)) ||
                                                HeightMap.GetHeight(trans.position) - acceptedYUnderTerrain > trans.position.y)
        {
            this.Explode();
            return;
        }

        var target = this.waypoints[part].position;
        trans.LookAt(target);

        var moveVector = target - this.trans.position;

        float fSqrMagnitude = moveVector.sqrMagnitude;
        // Speed is in units per 1/50 s: speed 0.2 at deltaTime 0.02 gives a step of 0.2 units, or
        // 10 units per second.
        float step = speed * Time.deltaTime * 50;

        moveVector = moveVector.normalized * step;

        // The step reaches the waypoint when its squared length is at least the remaining squared
        // distance. The projectile does not snap to that waypoint; it takes a full step from its
        // current position toward the next one.
        if (moveVector.sqrMagnitude >= fSqrMagnitude)
        {
            part++;
            if (part == this.waypoints.Length)
            {
                trans.position = this.waypoints[part - 1].position;
                this.Explode();
                return;
            }

            if (clearHitVictimsOnWayPoint)
            {
                this.hitVictims.Clear();
            }

            moveVector = (this.waypoints[part].position - this.trans.position).normalized * step;
            trans.position += moveVector;
        }
        else
        {
            this.trans.position += moveVector;
        }

        // Samples backward from the new position. With 4 checks and a 0.2 step, it tests offsets
        // of 0, 0.05, 0.1 and 0.15 behind, so the position at the start of the step is not tested.
        Vector3 checkVector = -moveVector / checksPerStep;
        for (float i = 0; i < checksPerStep; ++i)
        {
            HitOnPos(this.trans.position + checkVector * i);
        }
    }

    /// <summary>
    /// The query is an axis-aligned square in x/z of side 2 × range centred on hitPos, not a
    /// circle. With range 1.5 it covers 3 × 3 units.
    /// </summary>
    private void HitOnPos(Vector3 hitPos)
    {
        float explosionRange = (forcedExplosionRange > 0) ? forcedExplosionRange : this.skill.ExplosionRange;
        float rectSize = explosionRange * 2;
        List<Entity> list = QuadTreeFinder.FindRect(hitPos.x - explosionRange, hitPos.z - explosionRange, rectSize, rectSize);

        for (int i = 0; i < list.Count; i++)
        {	
            if (ignoreLastVictims || this.hitVictims.Contains(list[i].Id) == false)
            {
                Entity entity = list[i];
			
				if (entity.IsAlive && entity.isTargetable) 
				{
					// Entities of another team take damage, while same-team entities are healed
					// unless missAlly is set.
					if (entity.EntityTeam != this.attacker.EntityTeam) 
					{
						entity.Controller.HandleHit(damage, this.TrueSender, (Skill)this.skill, false);
                        UseEntityTargetEffect(entity);
                        if (onHit != null) onHit(entity);
                        StartAfterHitEffect(entity.Position);
						

						if (entity.Life < 1 && afterKillPrefab != null && entity.CurrentMorphEffect == null)
							SetAfterKillPrefab(entity);
					}
					else if(!missAlly) 
					{						
						entity.Controller.HandleSupport(skill.Heal, this.TrueSender, (Skill)this.skill);
                        if (onHit != null) onHit(entity);
					}	
				}
                // The ID is recorded even for dead or untargetable entities, so they are also
                // skipped on later checks.
                this.hitVictims.Add(list[i].Id);
            }
        }
    }

    protected override void Explode()
    {
        // Does nothing until initTime + minLifeTime has passed.
        if (minLifeTime + initTime > Time.time)
            return;

        // The effect is spawned only while the attacker's main renderer is enabled, and it is
        // placed at target's position rather than at the projectile.
        if (explosionPrefab != null && attacker.MainRenderer.enabled)
        {
            Transform cloneExplosion = EffectManager.CreateFxEffect(explosionPrefab);
            cloneExplosion.position = target.position;
			cloneExplosion.parent = EffectManager.instance.trans;
        }
		
		if (onExplode != null)
			onExplode(trans.position);

        Release();
    }


    /// <summary>
    /// Matches the waypoint transforms to the given points. With 3 transforms and 5 points, 3 are
    /// moved and 2 are created. With 5 and 2, 2 are moved, 3 are destroyed and the array shrinks.
    /// With equal counts, only positions change.
    /// </summary>
    public void DefineWaypoints(Vector3[] points)
    {

        if (waypoints.Length == 0 || waypoints.Length != points.Length)
        {
            if (waypoints.Length > points.Length)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    waypoints[i].position = points[i];
                }
                // destroy the remaining
                for (int i = points.Length; i < waypoints.Length; i++)
                {
                    UnityEngine.Object.Destroy(waypoints[i].gameObject);
                }

                Array.Resize(ref waypoints, points.Length);
            }
            else
            {
                int oldSize = waypoints.Length;
                Array.Resize(ref waypoints, points.Length);

                for (int i = 0; i < oldSize; i++)
                {
                    waypoints[i].position = points[i];
                }

                // create the remaining
                for (int i = oldSize; i < waypoints.Length; i++)
                {
                    waypoints[i] = new GameObject("Waypoint weapon").transform;
                    waypoints[i].parent = EffectManager.instance.transform;
                    waypoints[i].position = points[i];
                }
            }

        }
        else
        {
            for (int i = 0; i < waypoints.Length; i++)
            {
                waypoints[i].position = points[i];
            }
        }

        InitMe();
    }

    protected override IEnumerator ForceExplodeCoroutine()
    {
        // Zeroing minLifeTime means the wait in Explode no longer holds back the blast.
        minLifeTime = 0;
        return base.ForceExplodeCoroutine();
    }
}
