/*
 * Gives behaviour-tree conditions and actions to an attacking spawn: lifetime, expiry and
 * enemy-in-range checks, plus actions that fire its skill or mark it dead. UseSkill sets the flag
 * read by both skill checks, and a self-destructing spawn is marked dead one second after its
 * skill.
 */
using System.Collections;
using System.Collections.Generic;

using React;
using UnityEngine;

using Assets._Controllable.BasicEntity;

internal class AttackingSpawnActions : AttackerActions
{
    public float minLifeTime;
    protected bool isSkillUsed;

    protected IAttackingSpawnControllable AttackingSpawn { get; set; }


    public override void Initialize(IEntityControllable entity)
    {
        // AttackingSpawn is assigned before the base setup runs; an entity without this interface
        // throws InvalidCastException here.
        this.AttackingSpawn = (IAttackingSpawnControllable)entity;
        base.Initialize(entity);
    }

    public bool IsMinLifeTimeExpired()
    {
        // InitTime 10 with minLifeTime 3 turns true once Time.time passes 13.
        return Entity.LocalEntity.InitTime + minLifeTime < Time.time;
    }

    public bool IsEnemyInAttackRange()
    {
        // Entities near the attack range are narrowed by the loop to the first enemy that
        // HasInAttackRange also accepts.
        ICollection<Entity> entities = GetEntitiesInArea(Attacker.AttackRange);
        foreach (Entity entity in entities)
        {
            if (AttackingSpawn.IsEnemy(entity) && Attacker.HasInAttackRange(entity, 0f))
            {
                return true;
            }
        }
        return false;
    }

    public IEnumerator<NodeResult> UseSkill()
    {
        AttackingSpawn.UseSkill();
        this.isSkillUsed = true;

        if (AttackingSpawn.IsSelfDestruct)
        {
            // The coroutine delays the death, so this node still returns Success at once.
            this.StartCoroutine(this.KillThyselfAfterSecond());
        }

        yield return NodeResult.Success;
    }

    public bool IsExpired()
    {
        return AttackingSpawn.LifeTimeLeft <= 0;
    }

    public IEnumerator KillThyselfAfterSecond()
    {
        yield return new WaitForSeconds(1.0f);
        AttackingSpawn.StateSync = EntityState.Dead;
    }

    public IEnumerator<NodeResult> KillThyself()
    {
        AttackingSpawn.StateSync = EntityState.Dead;
        yield return NodeResult.Success;
    }

    public bool IsSkillUsed()
    {
        return this.isSkillUsed;
    }

    public bool IsSkillUnUsed()
    {
        return !this.isSkillUsed;
    }
}
