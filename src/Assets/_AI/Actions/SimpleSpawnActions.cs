using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using React;

/// <summary>
/// Behaviour-tree actions of a spawn that does not attack: it lives for its lifetime and beside
/// its owner.
/// </summary>
public class SimpleSpawnActions : EntityActions
{
    public ISpawnControllable Spawn { get; private set; }

    public IEntityControllable Owner
    {
        get { return Spawn.SpawnOwner; }
    }

    public override void Initialize(IEntityControllable entity)
    {
        Spawn = (ISpawnControllable)entity;
        base.Initialize(entity);
    }

    public bool IsExpired()
    {
        return Spawn.LifeTimeLeft <= 0;
    }

    public bool IsOwnerDead()
    {
        return Owner == null || !Owner.IsAlive;
    }

    public IEnumerator<NodeResult> KillThyself()
    {
        Spawn.StateSync = EntityState.Dead;
        yield return NodeResult.Success;
    }
}
