/*
 * Controller that binds to an AttackingSpawn and exposes it as both the entity and the attacker to
 * the base attacker controller.
 */
using Assets._Controllable.BasicEntity;

public class AttackingSpawnMasterController : AttackerMasterController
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

    protected AttackingSpawn Spawn { get; set; }

    public override void Initialize()
    {
        // The first Initialize finds the spawn and, in multiplayer, gives it a new sender. Later
        // calls keep both and only reactivate the sender, and base initialization runs in either
        // case.
        if (Spawn == null)
        {
            Spawn = GetEntityComponent<AttackingSpawn>();
            if (NetworkManager.instance.isMultiplayer)
            {
                Spawn.Sender = new AttackingSpawnSender(Spawn);
            }
        }
        else if (NetworkManager.instance.isMultiplayer)
        {
            Spawn.Sender.Reactivate();
        }

        base.Initialize();
    }
}
