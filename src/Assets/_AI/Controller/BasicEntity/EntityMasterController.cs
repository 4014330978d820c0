using System.Collections.Generic;
using System.Linq;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using Assets._Debug;
using Assets._Network.Codes;
using UnityEngine;

/// <summary>
/// Controller for an entity simulated on this client (the game master): it decides the hits,
/// heals, boosts, deaths and respawns that an EntitySlaveController applies from the network, and
/// the entity's Sender carries the changes when the match is played over the network.
/// </summary>
public abstract class EntityMasterController : IEntityController
{
    /// <summary>
    /// Keys of the entity-specific values the slave controllers read; they are the codes the
    /// entities send them under.
    /// </summary>
    public enum EntityProperties : byte
    {
        CaptureProgress = (byte)EntityProperty.CaptureProgress,
        CurrentTeamColor = (byte)EntityProperty.CurrentTeamColor,
        CapturingTeam = (byte)EntityProperty.CapturingTeam,
        LastCaptureTeam = (byte)EntityProperty.LastCaptureTeam,
        LastCaptureTime = (byte)EntityProperty.LastCaptureTime,
        VendorData = (byte)EntityProperty.ChestData
    }

    public override event OnHandleHit onHandleHit = delegate { };
    public override event OnEntityBoostRecieve onBoostRecieve = delegate { };
    public override event OnEntityBoostRecieve onBoostRemove = delegate { };
    public override event OnHandleKill onHandleKill = delegate { };
    public override event OnHandleSupport onHandleSupport = delegate { };

    OnControllerCommand onCommand;
    public override event OnControllerCommand onCommandEvent
    {
        add { onCommand += value; }
        remove { onCommand -= value; }
    }

    protected Transform trans;
    private float lastRegenUpTime;

    public override bool IsEntityMaster
    {
        get { return true; }
    }

    /// <summary>
    /// The entity's own switches, so the auto attack of Attacker and the regeneration here read
    /// the same values.
    /// </summary>
    public DebugOptions options
    {
        get { return Entity.LocalEntity.options; }
    }

    /// <summary>
    /// Runs after the entity's Initialize; subclasses set their entity and sender before calling
    /// it. Behaviour-tree actions on the object are bound to the entity here.
    /// </summary>
    public override void Initialize()
    {
        trans = transform;
        enabled = true;

        onBoostRecieve -= Entity.OnBoostRecieve;
        onBoostRecieve += Entity.OnBoostRecieve;
        onBoostRemove -= Entity.OnBoostRemove;
        onBoostRemove += Entity.OnBoostRemove;

        base.Initialize();

        var reactor = GetEntityComponent<Reactor>();
        if (reactor != null && reactor.reactable != null)
            reactor.AddComponentsIfMissing(reactor.reactable);
        foreach (EntityActions actions in GetComponents<EntityActions>())
            actions.Initialize(Entity);
    }

    protected virtual void Update()
    {
        if (!isInitialized || !Entity.Active)
            return;

        UpdateController();
        Entity.UpdateEntity(true);
    }

    /// <summary>
    /// Inactive entities are still decided on (a dead hero waits for its respawn) and their last
    /// changes, such as the deactivation, still go out.
    /// </summary>
    public override void UpdateInactive()
    {
        UpdateController();
        Entity.UpdateEntity(false);
    }

    public override void UpdateController()
    {
        UpdateRegen();

        if (Entity.State == EntityState.Dead && Entity.LocalEntity.DistributeBody(0))
            OnBodyDistributed();
    }

    /// <summary>
    /// A dead unit leaves the field once its body is gone; buildings stay as ruins.
    /// </summary>
    protected virtual void OnBodyDistributed()
    {
        if (!Entity.IsBuilding && Entity.Active)
            Entity.Active = false;
    }

    /// <summary>
    /// Once a second, as on the slave side: the base regeneration and every regeneration boost
    /// (a negative one is damage from its owner). Towers and bases do not regenerate.
    /// </summary>
    public virtual bool UpdateRegen()
    {
        if (!Entity.IsAlive || Entity.EntityType == EType.Tower || Entity.EntityType == EType.Base || lastRegenUpTime + 1 > Time.time)
            return false;

        lastRegenUpTime = Time.time;
        if (!options.LifeRegen)
            return true;

        if (Entity.LifeRegenBase > 0 && Entity.LostLife > 0)
            Entity.LostLife = Mathf.Max(0, Entity.LostLife - Entity.LifeRegenBase);

        var lifeRegen = Entity.LocalEntity.lifeRegen;
        lifeRegen.BoostCheck();
        foreach (var boost in lifeRegen.Boosts.ToArray())
        {
            if (boost.val > 0 && Entity.LostLife > 0)
                HandleSupport(boost.val, boost.Owner, null);
            else if (boost.val < 0)
                HandleHit(-boost.val, boost.Owner ?? (IAttackerControllable)Entity, null, true);
        }
        return true;
    }

    /// <summary>
    /// Damage goes first to the live redirect targets, then the entity takes what is left after
    /// its own mitigation; a plain attack heals a vampiric attacker. The hit is reported even on a
    /// dead entity, and the entity dies when the hit (and its listeners) leave it without life.
    /// </summary>
    public override void HandleHit(float dmg, IAttackerControllable attacker, Skill skill, bool forceDmg = false)
    {
        if (Entity.IsAlive)
        {
            if (skill != null)
                HandleEntityBoosts(skill.EnemyBoosts);

            float realDmg = dmg;
            if (!forceDmg)
            {
                for (byte i = 0; i < Entity.DamageRedirectList.Count; i++)
                {
                    DamageRedirectInfo redirectInfo = Entity.DamageRedirectList[i];
                    if (redirectInfo.target == null || redirectInfo.target.State == EntityState.Dead)
                        continue;

                    bool wasTargetable = redirectInfo.target.LocalEntity.isTargetable;
                    redirectInfo.target.LocalEntity.isTargetable = true;

                    float lastLife = redirectInfo.target.Life;
                    redirectInfo.target.Controller.HandleHit(realDmg * redirectInfo.dmgFactor, attacker, skill);
                    float passedDmg = lastLife - redirectInfo.target.Life;

                    if (redirectInfo.manaCost > 0 && Entity.EntityType == EType.Hero)
                    {
                        var hero = (IHeroControllable)Entity;
                        float manaNeeded = passedDmg * redirectInfo.manaCost;
                        if (manaNeeded > 0 && hero.Mana < manaNeeded)
                            passedDmg *= hero.Mana / manaNeeded;
                        hero.LostMana += Mathf.Min(manaNeeded, hero.Mana);
                    }

                    redirectInfo.target.LocalEntity.isTargetable = wasTargetable;
                    realDmg -= passedDmg;
                }
            }

            realDmg = Entity.ReceiveHit(Mathf.Max(realDmg, 0), attacker, skill);
            Entity.LostLife = Mathf.Min(Entity.LostLife + realDmg, Entity.MaxLife);

            if (!forceDmg && !Entity.IsBuilding && skill == null && attacker.Vampirism > 0.0f)
                attacker.Controller.HandleSupport(realDmg * attacker.Vampirism, attacker, null);
        }

        onHandleHit(dmg, attacker, skill);

        if (Entity.IsAlive && Entity.Life <= 0)
            Die(attacker);
    }

    /// <summary>
    /// A negative heal is damage that goes past every mitigation (used to remove a player).
    /// </summary>
    public override void HandleSupport(float heal, IAttackerControllable supporter, Skill skill)
    {
        if (!Entity.IsAlive)
            return;

        if (skill != null)
            HandleEntityBoosts(skill.AllyBoosts);

        heal = Entity.ReceiveSupport(heal, supporter, skill);
        Entity.LostLife = Mathf.Clamp(Entity.LostLife - heal, 0, Entity.MaxLife);

        onHandleSupport(heal, supporter, skill);

        if (Entity.IsAlive && Entity.Life <= 0)
            Die(supporter);
    }

    /// <summary>
    /// No life left and the killer, as a slave applies a network death; then, as the boss's master
    /// tells its death, every controller hears of it and credits the kill before the Dead state,
    /// whose handlers may end the match and read the score.
    /// </summary>
    protected virtual void Die(IAttackerControllable attacker)
    {
        Entity.LostLife = Entity.MaxLife;
        Entity.Killer = Entity.ComputeLastKiller() ?? attacker;

        Singleton<EntityManager>.instance.NotifyEntitiesAboutDeath(Entity,
            Entity.Killer,
            (Entity.EntityType == EType.Hero) ? ((Hero)Entity).HitList : Enumerable.Empty<HitInfo>());

        Entity.StateSync = EntityState.Dead;
    }

    public override void Respawn(Vector3 pos)
    {
        // Toggling inactive then active forces the activation side effects, as on the slave.
        if (Entity.Active)
            Entity.Active = false;

        Entity.Active = true;

        Entity.FixedPosition = pos;
        Entity.StateSync = EntityState.Stay;
        Entity.LostLife = 0f;
        Entity.Reset();

        OnCommandEvent();
    }

    public override void OnCommandEvent()
    {
        if (onCommand != null)
            onCommand();
    }

    protected void FireOnHandleKill(IEntityControllable victim, KillState killState)
    {
        onHandleKill(victim, killState);
    }

    /// <summary>
    /// Boosts without an owner are attributed to this entity; copies are applied so the skill's own
    /// list is not shared.
    /// </summary>
    public override void HandleEntityBoosts(List<EntityBoost> boosts)
    {
        foreach (var boost in boosts)
        {
            if (boost.Owner == null)
                boost.Owner = Entity as IAttackerControllable;
            onBoostRecieve(new EntityBoost(boost));
        }
    }

    public override void HandleEntityBoost(EntityBoost boost)
    {
        onBoostRecieve(new EntityBoost(boost));
    }

    public override void HandleRemoveEntityBoosts(List<EntityBoost> boosts)
    {
        foreach (var boost in boosts)
        {
            HandleRemoveEntityBoost(boost);
        }
    }

    public override void HandleRemoveEntityBoost(EntityBoost boost)
    {
        onBoostRemove(boost);
    }

    public override void HandleEntityDeath(IEntityControllable victim, IAttackerControllable attacker, IEnumerable<HitInfo> assisters)
    {
    }

    public override void SetLostEntityLife(float val)
    {
        Entity.LostLife = val;
        if (Entity.IsAlive && Entity.Life <= 0)
            Die(Entity.LastHitter);
    }

    public override void SlideToPosition(Vector3 pos, float slideTime = 0.5f)
    {
        //nop
    }

    public override void BindToPos(Vector3 pos, float range, float slideSpeed, float time)
    {
        //nop
    }

    public override void FlyOverGround(float yOffset, float time)
    {
        //nop
    }

    public override void AddDamageRedirection(DamageRedirectInfo info)
    {
        Entity.DamageRedirectList.Add(info);
    }

    public override void RemoveDamageRedirection(IEntityControllable target)
    {
        for (byte i = 0; i < Entity.DamageRedirectList.Count; i++)
        {
            var info = Entity.DamageRedirectList[i];
            if (info.target.Id == target.Id)
            {
                Entity.DamageRedirectList.RemoveAt(i);
                return;
            }
        }
    }
}
