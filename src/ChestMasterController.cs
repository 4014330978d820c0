using Assets._Controller;
using Assets._Controllable;
using UnityEngine;

using Assets._AI.Controller.BasicEntity;
using Assets._Controllable.BasicEntity;
using Assets._Network.Sender.BasicEntity;


/// <summary>
/// Drives a Chest and, in multiplayer, gives it an EntitySender with a 0.3 interval. While the
/// chest is dead, each update calls DistributeBody with a start time one second after death was
/// first seen. Once that returns true, the chest is deactivated and the timer cleared.
/// </summary>
public class ChestMasterController : EntityMasterController{

    protected Chest Chest { get; set; }

    protected float? startFallAt;

    public override IEntityControllable Entity { get { return Chest; } }

    public override void Initialize(){
        Chest = GetEntityComponent<Chest>();
        if (Singleton<NetworkManager>.instance.isMultiplayer)
            Chest.Sender = new EntitySender(Chest, .3f);
        base.Initialize();
    }

    public override void UpdateController(){
        if (Entity.State == EntityState.Dead){
            // The timer is set once per death, and clearing it after deactivation lets the next
            // death start fresh.
            if (!startFallAt.HasValue)
                startFallAt = Time.time + 1;
            if (Entity.LocalEntity.DistributeBody(startFallAt.Value)){
                Entity.Active = false;
                startFallAt = null;
            }
        }
    }


}
