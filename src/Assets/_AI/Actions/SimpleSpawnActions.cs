using Assets._Controllable.BasicEntity;

/// <summary>
/// Base of the behaviour-tree actions of a spawn that does not attack: the spawn and its owner.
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
}
