/*
 * Controller that binds to a MovingSpawn and exposes it as entity, attacker and mover to the base
 * mover controller.
 */
using Assets._Controllable.BasicEntity;

public class MovingSpawnMasterController : Assets._AI.Controller.BasicEntity.MoverMasterController
{
    public override IEntityControllable Entity
    {
        get
        {
            return Spawn;
        }
    }

    protected override IAttackerControllable Attacker
    {
        get
        {
            return Spawn;
        }
    }

    protected override IMoverControllable Mover
    {
        get
        {
            return Spawn;
        }
    }

    protected MovingSpawn Spawn { get; set; }

    public override void Initialize()
    {
        // The first Initialize finds the spawn and, in multiplayer, gives it a new
        // MovingSpawnSender. Later calls reactivate that sender, which resends its initial values,
        // before base initialization runs.
        if (Spawn == null)
        {
            Spawn = GetEntityComponent<MovingSpawn>();
            if (NetworkManager.instance.isMultiplayer)
            {
                Spawn.Sender = new MovingSpawnSender(Spawn);
            }
        }
        else if (NetworkManager.instance.isMultiplayer)
        {
            Spawn.Sender.Reactivate();
        }

        base.Initialize();
    }
}
