using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using UnityEngine;

/// <summary>
/// Master side of an attacker: picks and drops attack targets and puts the attacker into the
/// Attack state while its target is in range; the attacker's own attack loop then fires at it.
/// </summary>
public abstract class AttackerMasterController : EntityMasterController
{
    /// <summary>
    /// Seconds between two searches for a new target.
    /// </summary>
    public float targetSearchInterval = 0.25f;
    private float lastTargetSearchTime;

    protected abstract IAttackerControllable Attacker { get; }

    public override void Initialize()
    {
        base.Initialize();

        Attacker.AttackMode = AttackMode.Auto;
    }

    public override void UpdateController()
    {
        base.UpdateController();

        if (!Attacker.IsAlive)
            return;

        UpdateCast();
        UpdateAttackTarget();
        UpdateAttackState();
    }

    /// <summary>
    /// A cast ends once the skill's cast time has passed; the state then goes back to what the
    /// attacker did before.
    /// </summary>
    protected virtual void UpdateCast()
    {
        if (Attacker.State != EntityState.Cast)
            return;

        var skill = Attacker.LastCastedSkill;
        if (skill == null || Attacker.LastStateChangeTime + skill.CastTime <= Time.time)
            Attacker.StateSync = Attacker.LastState == EntityState.Attack || Attacker.LastState == EntityState.Run ? Attacker.LastState : EntityState.Stay;
    }

    /// <summary>
    /// A target that died, hid or left the search range is dropped; in auto mode the nearest enemy
    /// in range is taken.
    /// </summary>
    protected virtual void UpdateAttackTarget()
    {
        var target = Attacker.AttackTarget;
        if (target != null && Attacker.IsEnemy(target) && !IsValidTarget(target))
        {
            Attacker.AttackTarget = null;
            target = null;
        }

        if (target != null || Attacker.AttackMode != AttackMode.Auto || !Attacker.IsAutoTargetEnabled
            || lastTargetSearchTime + targetSearchInterval > Time.time)
            return;

        lastTargetSearchTime = Time.time;
        var nearest = FindNearestEnemy(TargetSearchRange);
        if (nearest != null)
            Attacker.AttackTarget = nearest;
    }

    /// <summary>
    /// Units that move look for targets as far as they see; buildings only within their reach.
    /// </summary>
    protected virtual float TargetSearchRange
    {
        get { return Attacker.IsMover ? Attacker.VisibilityRange : Attacker.AttackRange; }
    }

    protected virtual bool IsValidTarget(IEntityControllable target)
    {
        return target.IsAlive && Attacker.CanTargetEnemy(target) && Attacker.HasInRange(target, TargetSearchRange);
    }

    public IEntityControllable FindNearestEnemy(float range)
    {
        IEntityControllable nearest = null;
        float nearestSqrDistance = float.MaxValue;
        foreach (Entity enemy in Singleton<EntityManager>.instance.GetEnemyEntities(Attacker))
        {
            if (!enemy.IsAlive || !Attacker.CanTargetEnemy(enemy) || !Attacker.HasInRange(enemy, range))
                continue;

            float sqrDistance = (enemy.Position - Attacker.Position).sqrMagnitude;
            if (sqrDistance < nearestSqrDistance)
            {
                nearestSqrDistance = sqrDistance;
                nearest = enemy;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Attack while an enemy target is in reach and the attacker is free to; stand otherwise.
    /// </summary>
    protected virtual void UpdateAttackState()
    {
        if (Attacker.State == EntityState.Cast || Attacker.State == EntityState.Teleport)
            return;

        var target = Attacker.AttackTarget;
        if (target != null && Attacker.IsEnemy(target) && Attacker.HasInAttackRange(target) && !Attacker.IsStunned && !Attacker.IsDisarmed)
            Attacker.StateSync = EntityState.Attack;
        else if (Attacker.State == EntityState.Attack)
            Attacker.StateSync = EntityState.Stay;
    }

    public override void HandleEntityDeath(IEntityControllable victim, IAttackerControllable attacker, IEnumerable<HitInfo> assisters)
    {
        base.HandleEntityDeath(victim, attacker, assisters);

        if (Attacker.AttackTarget != null && Attacker.AttackTarget.Id == victim.Id)
            Attacker.AttackTarget = null;
    }
}
