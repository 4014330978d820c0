/*
 * Controller for monsters. Entity, Attacker and Mover all resolve to one Monster component, which
 * Initialize looks up first. In multiplayer, Initialize also attaches a mover sender. Initialize
 * then sets the pathfinding repath rate and initializes the Reactor. OnEnable re-enables the
 * Reactor only after Initialize has run and the react debug option is on.
 */
using Assets._AI.Controller.BasicEntity;
using Assets._Controllable.BasicEntity;
using UnityEngine;

class MonsterMasterController : MoverMasterController
{
    private bool initializeHasRun;

    public override IEntityControllable Entity
    {
        get { return Monster; }
    }

    protected override IAttackerControllable Attacker
    {
        get { return Monster; }
    }

    protected override IMoverControllable Mover
    {
        get { return Monster; }
    }

    protected Monster Monster { get; set; }

    public override void Initialize()
    {
        // Monster has to be set before base.Initialize, because Entity, Attacker and Mover all
        // return it.
        Monster = GetEntityComponent<Monster>();

        if (NetworkManager.instance.isMultiplayer)
        {
            // In multiplayer the sender is attached before base.Initialize runs.
            Monster.Sender = new Assets._Network.Sender.BasicEntity.MoverSender(Monster);
        }

        base.Initialize();

        pathFinding.repathRate = 1f;
        initializeHasRun = true;
        GetComponent<Reactor>().Initialize();
    }

    protected override void OnEnable()
    {
        // The initializeHasRun check keeps an enable that comes before Initialize from touching
        // the Reactor.
        if (initializeHasRun && Assets._Debug.DebugManager.options[Assets._Debug.DebugOption.react])
        {
            GetEntityComponent<Reactor>().enabled = true;
        }
    }
}
