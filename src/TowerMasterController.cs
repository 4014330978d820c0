/*
 * Controller that drives a tower as an attacker. It gives the tower a network sender in
 * multiplayer and raises its level to the requested minion level. It answers help calls by
 * targeting enemy heroes.
 */
using Assets._AI.Controller.BasicEntity;
using Assets._Controllable.BasicEntity;
using Assets._Controllable.Tower;

using Assets._Network.Sender.BasicEntity;

public class TowerMasterController : AttackerMasterController
{
    public override IEntityControllable Entity
    {
        get
        {
            return Tower;
        }
    }

    protected override IAttackerControllable Attacker
    {
        get
        {
            return Tower;
        }
    }

    protected Assets._Controllable.Tower.Tower Tower { get; set; }

    public override void Initialize()
    {
        // Unlike the spawn controllers, every Initialize looks the tower up again and, in
        // multiplayer, creates a new sender.
        Tower = GetEntityComponent<Assets._Controllable.Tower.Tower>();
        
        if (NetworkManager.instance.isMultiplayer)
        {
            Tower.Sender = new AttackerSender(Tower);
        }

        base.Initialize();
    }

    protected override void Update()
    {
        base.Update();

        // While the tower's level is below the requested minion level, its Exp is set one past
        // NextLevelExp on each update, until the levels match.
        if(Tower.Lvl < MinionManager.instance.RequestedMinionLvl)
        {
            Tower.Exp = Tower.NextLevelExp + 1;
        }
    }

    /// <summary>
    /// An existing hero target is kept. Otherwise, if a hero was last hit by a hero this attacker
    /// may target, that hitter becomes the new target.
    /// </summary>
    public override void AnswerHelpCall(IEntityControllable attacked)
    {
        IEntityControllable lastHitter = attacked.LastHitter;
        if (Attacker.AttackTarget != null && Attacker.AttackTarget.EntityType == EType.Hero)
        {
            return; // has a hero target already
        }

        if (attacked.EntityType == EType.Hero && lastHitter.EntityType == EType.Hero && Attacker.CanTargetEnemy(lastHitter))
        { // attacked is from enemy team
            Attacker.AttackTarget = lastHitter;
        }
    }
}
