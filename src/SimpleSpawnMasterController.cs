/*
 * Controller that binds to a SimpleSpawn, attaches or reactivates its network sender, and filters
 * incoming support.
 */
using Assets._Controllable.BasicEntity;

public class SimpleSpawnMasterController : EntityMasterController
{
    public override IEntityControllable Entity
    {
        get
        {
            return Spawn;
        }
    }

    protected SimpleSpawn Spawn { get; set; }

    public override void Initialize()
    {
        // The first call finds the spawn and, in multiplayer, creates its sender; later calls only
        // reactivate that sender.
        if (Spawn == null)
        {
            Spawn = GetEntityComponent<SimpleSpawn>();
            if (NetworkManager.instance.isMultiplayer)
            {
                Spawn.Sender = new SimpleSpawnSender(Spawn);
            }
        }
        else if (NetworkManager.instance.isMultiplayer)
        {
            Spawn.Sender.Reactivate();
        }

        base.Initialize();
    }

    public override void HandleSupport(float heal, IAttackerControllable supporter, Skill skill)
    {
        // Support passes through unless the spawn is a Shield; a Shield accepts support only from
        // its own owner, compared by id.
        if (Spawn.SpecialistationOfSpawn != SpawnSpecialisation.Shield || supporter.Id == Spawn.SpawnOwner.Id)
        {
            base.HandleSupport(heal, supporter, skill);
        }
    }
}
