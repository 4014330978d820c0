/*
 * Turns a bullet into a lasting aura attached to its skill. Initialize parents it to the skill's
 * transform, shares the skill's ally and enemy boost lists, and shortens each boost's activeTime
 * to just under one pulse. While the bullet is not sending, Update pulses every updateInterval
 * seconds. Each pulse queries the quad tree for entities within the skill's explosion range, gives
 * live, targetable, non-building entities the boost list for their team, and calls onHit for each
 * of them. It explodes when its work time runs out, when the attacker dies, or, for skills with no
 * work time, when the skill level differs from the level recorded at activation.
 */
using UnityEngine;

using Assets._Controllable;
using System.Collections.Generic;

using Assets._Controllable.BasicEntity;


using Assets._Controllable._EntityPreferences;
using QTree;

public class AuraBulletEffect : BulletEffect
{
    /// <summary>
    /// When set, the aura is forced to explode as soon as the attacker is stunned, silenced, forced
    /// to move, world-banned or dead.
    /// </summary>
    public bool explodeOnBlockHero;
    /// <summary>
    /// Seconds between two aura pulses; each boost's activeTime is also derived from it.
    /// </summary>
    public float updateInterval = 0.5f;
    /// <summary>
    /// Time of the last pulse. It starts at 0, so the first pulse comes on the first non-sending
    /// frame after updateInterval seconds of game time.
    /// </summary>
    private float lastUpdateTime;
    private Renderer rend;
    private float workTime;

    private List<EntityBoost> allyBoosts;
    private List<EntityBoost> enemyBoosts;

    protected override void Awake()
    {
        base.Awake();
        rend = renderer;
    }

    protected override void UniqueAwake()
    {
    }

    public override void Initialize(Vector3 targetPosition, IAttackerControllable attacker, float dmg, Skill skill)
    {
        // The position is ignored: the aura always targets the attacker's own transform.
        this.Initialize(attacker.Trans, attacker, dmg, skill);
    }


    public override void Initialize(Transform target, IAttackerControllable attacker, float dmg, Skill skill)
    {
        base.Initialize(target, attacker, dmg, skill);

        // A work time of 0 or less means no time limit. Such an aura ends only through a level
        // change, a forced explosion or the attacker's death.
        workTime = skill.WorkTime;

        transform.parent = skill.transform;
        transform.localPosition = Vector3.zero;

        // These are the skill's own list objects, and EntityBoost must be a class for the indexer
        // assignment below to compile, so the activeTime changes alter the skill's boosts
        // themselves.
        allyBoosts = skill.AllyBoosts;
        enemyBoosts = skill.EnemyBoosts;

        for (int i = 0; i < allyBoosts.Count; i++)
        {
            // With the default interval of 0.5 s, each applied boost lasts 0.499999 s and so ends
            // just before the next pulse reapplies it.
            allyBoosts[i].activeTime = updateInterval - 0.000001f;// to naprawi problem z odpalaniem semi boostu 
        }
        for (int i = 0; i < enemyBoosts.Count; i++)
        {
            enemyBoosts[i].activeTime = updateInterval - 0.000001f;// to naprawi problem z odpalaniem semi boostu 
        }
    }

    public override void Update()
    {
        if (trans == null) return;

        if(workTime > 0)
        {

            // Example: initTime 10 and workTime 3 explode the aura on the first frame after 13 s.
            if (initTime + workTime < Time.time || attacker.State == EntityState.Dead)
            {
                Explode();

                return;
            }
        }

        if (attacker.State == EntityState.Dead)
            return;

        if (explodeOnBlockHero)
        {
            // The casts require the attacker to be an IHeroControllable whenever
            // explodeOnBlockHero is set.
            if (attacker.IsStunned || ((IHeroControllable)attacker).IsSilenced || attacker.IsForcedToMove || ((IHeroControllable)attacker).IsWorldBaned || attacker.State == EntityState.Dead)
            {
                ForceExplode();
            }
        }

        if (IsSending)
        {
            // While sending, the aura only follows the attacker's shoot start point and skips
            // pulses.
            trans.position = attacker.ShootStartPosition;

            return;
        }
        else if (lastUpdateTime + updateInterval < Time.time)
        {
            lastUpdateTime = Time.time;

            // The search runs in the ground plane, so the position is projected to x and z.
            List<Entity> entities = QuadTreeFinder.FindCircle(new Vector2(trans.position.x, trans.position.z), skill.ExplosionRange);
            for (int i = 0; i < entities.Count; ++i)
            {
                var entity = entities[i];
                if (entity.IsAlive && entity.IsTargetable)
                {
                    if (entity.EntityTeam != attacker.EntityTeam)
                    {
                        if (enemyBoosts != null && enemyBoosts.Count > 0 && !entity.IsBuilding)
                            entity.Controller.HandleEntityBoosts(enemyBoosts);
                        // onHit fires for buildings as well, although they never receive boosts.
                        if (onHit != null)
                            onHit(entity);
                    }
                    else
                    {
                        if (allyBoosts != null && allyBoosts.Count > 0 && !entity.IsBuilding)
                            entity.Controller.HandleEntityBoosts(allyBoosts);
                        if (onHit != null)
                            onHit(entity);
                    }
                }
            }

            if (partToFowDeactivate != null)
            {
                // The fog-of-war part is shown only while the attacker's main renderer is enabled.
                partToFowDeactivate.SetActive(attacker.MainRenderer.enabled);
            }
        }

        // An untimed aura stops once the skill is leveled after activation.
        if (skill.Level != skillLevelAfterActivate && skill.WorkTime == 0)
        {
            Explode();

            return;
        }
    }

    protected override void Explode()
    {
        // The explosion effect is spawned only if the attacker is currently rendered.
        if (explosionPrefab != null && attacker.MainRenderer.enabled)
        {
            var explosion = EffectManager.CreateFxEffect(explosionPrefab);
            explosion.position = target.position;
            explosion.parent = EffectManager.instance.transform;
            
        }




        if (entityTarget == null)
        {
            DestroyImmediate(target.gameObject);
        }

        // onExplode receives the aura's last position before Release returns the effect to the
        // pool.
        onExplode(trans.position);

        Release();
    }
}
