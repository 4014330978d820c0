using Assets._AI.Controller;
using Assets._Controllable;

using Assets._AI.Controller.BasicEntity;
using Assets._Controllable.BasicEntity;
using Assets._Network.Sender.BasicEntity;
using UnityEngine;
using Assets.game;

/// <summary>
/// Controls the Commander and, in multiplayer, gives it a MoverSender. Each Update raises its level
/// to MinionManager's requested level. Hits are ignored when the commander is dead or the attacker
/// cannot target it. The first hit that kills it announces the attacker's team as winner once.
/// </summary>
internal class CommanderMasterController : MoverMasterController {

    public override IEntityControllable Entity { get { return Commander; } }

    protected override IAttackerControllable Attacker { get { return Commander; } }

    protected override IMoverControllable Mover { get { return Commander; } }

    private bool winnerMessageSend;

    protected Commander Commander { get; set; }

    public override void Initialize(){
        Commander = GetEntityComponent<Commander>();
        if (Singleton<NetworkManager>.instance.isMultiplayer)
            Commander.Sender = new MoverSender(Commander);
        base.Initialize();
    }

    protected override void Update(){
        base.Update();

        // Each pass sets Exp one above NextLevelExp, so the loop ends only if the Exp setter
        // raises Lvl.
        while (Commander.Lvl < Singleton<MinionManager>.instance.RequestedMinionLvl)
            Commander.Exp = Commander.NextLevelExp + 1;
    }

    public override void HandleHit(float dmg, IAttackerControllable attacker, Skill skill, bool forceDmg = false){
        // The guard stops hits on a dead commander and from attackers that cannot target it.
        if (!Entity.IsAlive || !attacker.CanTargetEnemy(Entity))
            return;
        base.HandleHit(dmg, attacker, skill, forceDmg);

        if (Entity.State == EntityState.Dead && !winnerMessageSend){
            // The flag is set before ShowWinner, so the winner is announced only once.
            winnerMessageSend = true;
            Singleton<GameManager>.instance.ShowWinner(attacker.EntityTeam, -1, -1);
        }
    }


}
