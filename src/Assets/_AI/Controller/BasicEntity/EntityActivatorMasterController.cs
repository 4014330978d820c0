/*
 * Fires an activator's skills at heroes on three triggers: a hit from a hero, a living hero having
 * the activator in visibility range, and a living hero touching its activation line. Each skill
 * goes through the skill's IsActivable check, so its cooldown limits how often it fires. Automatic
 * targeting is turned off so that these triggers are the only way the activator picks a target.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using Assets._Network.Sender.BasicEntity;
using UnityEngine;

/// <summary>
/// Master side of an activator: its skills go off at the hero that hits it, that sees it, or that
/// crosses its activation line, each as often as the skill's cooldown allows.
/// </summary>
public class EntityActivatorMasterController : AttackerMasterController
{
    public override IEntityControllable Entity { get { return Activator; } }
    protected override IAttackerControllable Attacker { get { return Activator; } }

    protected IEntityActivatorControllable Activator { get; set; }

    /// <summary>
    /// Activator must be assigned before base.Initialize, since the base sets AttackMode through
    /// the Attacker property, which returns Activator.
    /// </summary>
    public override void Initialize()
    {
        var activator = GetEntityComponent<EntityActivator>();
        Activator = activator;
        if (NetworkManager.instance.isMultiplayer)
            activator.Sender = new AttackerSender(activator);

        base.Initialize();

        // Set after the base call, so the base's nearest-enemy search in UpdateAttackTarget stays
        // skipped.
        Activator.IsAutoTargetEnabled = false;
    }

    public override void HandleHit(float dmg, IAttackerControllable attacker, Skill skill, bool forceDmg = false)
    {
        base.HandleHit(dmg, attacker, skill, forceDmg);

        // Hits from non-heroes or with no attacker still take damage through the base but trigger
        // nothing.
        if (attacker != null && attacker.EntityType == EType.Hero)
            Activate(Activator.SkillOnHit, attacker);
    }

    public override void UpdateController()
    {
        base.UpdateController();

        if (!Activator.IsAlive || !Activator.Active)
            return;

        // A single hero can set off both the see skill and the line skill in the same update.
        foreach (Entity hero in Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero))
        {
            if (!hero.IsAlive)
                continue;
            if (hero.HasInVisibilityRange(Activator))
                Activate(Activator.SkillOnSee, hero);
            if (IsOnActivationLine(hero))
                Activate(Activator.SkillOnLineColide, hero);
        }
    }

    /// <summary>
    /// The line runs between two x/z offsets from the activator, as wide as its width.
    /// </summary>
    private bool IsOnActivationLine(IEntityControllable entity)
    {
        // The line's offsets and width are fields of the concrete EntityActivator, not of the
        // interface.
        var activator = (EntityActivator)Activator.LocalEntity;
        if (activator.lineActivationWidth == 0)
            return false;

        Vector2 position = new Vector2(activator.Position.x, activator.Position.z);
        Vector2 begin = position + activator.lineActivationBegin;
        Vector2 line = activator.lineActivationEnd - activator.lineActivationBegin;
        Vector2 point = new Vector2(entity.Position.x, entity.Position.z);
        // Projects the hero onto the segment, clamped to its ends. For example, take an activator
        // at (10,10), offsets (-2,0) to (2,0), width 1, and a hero of radius 0.5 at (9,10.8). Then
        // begin is (8,10) and along is 4/16 = 0.25, so the closest point is (9,10). The distance
        // there is 0.8, which is within 0.5 + 0.5, so the hero counts as on the line. Equal
        // offsets give along 0, which makes a circle around begin.
        float along = line.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(point - begin, line) / line.sqrMagnitude) : 0;
        return (begin + line * along - point).magnitude <= activator.lineActivationWidth * 0.5f + entity.Radius;
    }

    private void Activate(Skill skill, IEntityControllable target)
    {
        // A null skill or one not yet activable is skipped without any effect.
        if (skill == null || !skill.IsActivable)
            return;

        // The target entity and every position are all filled in, so a skill reads the hero
        // whichever of them it uses.
        var skillParams = new SkillParams();
        skillParams.targetEntity = target;
        skillParams.targetPosition = target.Position;
        skillParams.startPosition = Activator.Position;
        skillParams.endPosition = target.Position;
        Activator.UseSkill(skill, skillParams);
    }
}
