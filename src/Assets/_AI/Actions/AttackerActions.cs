using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using QTree;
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
}
