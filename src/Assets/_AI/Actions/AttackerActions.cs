using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using QTree;
using React;
using UnityEngine;

/// <summary>
/// Behaviour-tree actions of an entity that attacks.
/// </summary>
public class AttackerActions : EntityActions
{
    public IAttackerControllable Attacker { get; private set; }

    public override void Initialize(IEntityControllable entity)
    {
        Attacker = (IAttackerControllable)entity;
        base.Initialize(entity);
    }

    /// <summary>
    /// Entities within range of the attacker, from the quadtree.
    /// </summary>
    protected ICollection<Entity> GetEntitiesInArea(float range)
    {
        return QuadTreeFinder.FindCircle(new Vector2(Attacker.Position.x, Attacker.Position.z), range);
    }

    public bool HasAttackTarget()
    {
        return Attacker.HasAttackTarget;
    }

    public bool IsEnemyInSight()
    {
        return FindNearestEnemy(EType.Any) != null;
    }

    /// <summary>
    /// Takes the nearest enemy in sight as attack target.
    /// </summary>
    public IEnumerator<NodeResult> AttackNearestEnemy()
    {
        var enemy = FindNearestEnemy(EType.Any);
        if (enemy == null)
        {
            yield return NodeResult.Failure;
            yield break;
        }
        Attacker.AttackMode = AttackMode.Auto;
        Attacker.AttackTarget = enemy;
        yield return NodeResult.Success;
    }

    protected IEntityControllable FindNearestEnemy(EType type)
    {
        var controller = Attacker.Controller as AttackerMasterController;
        return controller != null ? controller.FindNearestEnemy(Attacker.VisibilityRange, type) : null;
    }
}
