using System.Collections.Generic;
using System.Linq;
using Assets._AI.Controller.BasicEntity;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using Assets._Inventory.New;
using UnityEngine;

/// <summary>
/// Master side of a hero: it carries out the commands of the hero's player (HeroCommandExecutor)
/// or of its bot AI, and decides the hero's kills, score, mana, teleports and respawns that
/// HeroSlaveController applies from the network.
/// </summary>
public class HeroMasterController : MoverMasterController
{
    /// <summary>
    /// The hero's bot behaviour; it drives the hero only while its reactor runs.
    /// </summary>
    public HeroActions heroAI;

    private Vector3 teleportTarget;
    private float lastManaRegenTime;

    public IHeroControllable Hero { get; protected set; }

    public override IEntityControllable Entity { get { return Hero; } }
    protected override IAttackerControllable Attacker { get { return Hero; } }
    protected override IMoverControllable Mover { get { return Hero; } }

    public HeroRespawnTime RespawnTime { get; private set; }

    /// <summary>
    /// The skill waiting for its target to come into range.
    /// </summary>
    public SkillQueue SkillController { get; private set; }

    public override void Initialize()
    {
        // Initialize can be called more than once; only the first call binds the hero.
        if (isInitialized) return;

        var hero = GetEntityComponent<Hero>();
        Hero = hero;
        if (Singleton<NetworkManager>.instance.isMultiplayer)
        {
            hero.HeroSender = new HeroSender(hero);
            hero.Sender = hero.HeroSender;
        }

        RespawnTime = new HeroRespawnTime(Hero);
        SkillController = new SkillQueue(Hero);
        heroAI = GetEntityComponent<HeroActions>() ?? gameObject.AddComponent<HeroActions>();

        base.Initialize();
    }

    public override void UpdateController()
    {
        base.UpdateController();

        if (Hero.State == EntityState.Dead)
        {
            if (!Hero.IsManualRespawning && Hero.TimeLeftToRespawn <= 0)
                Respawn(Hero.SpawnPoint);
            return;
        }

        UpdateManaRegen();
        UpdateTeleport();
        UpdateSkillQueue();

        // A walk ordered by hand ends in auto mode, so the hero answers attacks again.
        if (Hero.AttackMode == AttackMode.Manual && Hero.State == EntityState.Stay && !Hero.HasAttackTarget)
            Hero.AttackMode = AttackMode.Auto;
    }

    private void UpdateManaRegen()
    {
        if (lastManaRegenTime + 1 > Time.time)
            return;

        lastManaRegenTime = Time.time;
        if (options.ManaRegen && Hero.ManaRegen != 0)
            Hero.LostMana = Mathf.Clamp(Hero.LostMana - Hero.ManaRegen, 0, Hero.MaxMana);
    }

    /// <summary>
    /// The hero blinks to the teleport target once the cast time is over; anything that stops it
    /// casting (a stun, a hit that forces a move) cancels the teleport.
    /// </summary>
    private void UpdateTeleport()
    {
        if (Hero.State != EntityState.Teleport)
            return;

        if (!Hero.CanContinueTeleport)
        {
            CancelTeleport();
        }
        else if (Hero.TeleportTimeLeft <= 0)
        {
            var hero = (Hero)Hero.LocalEntity;
            hero.FireOnTeleportBlinkEvent();
            Hero.FixedPosition = teleportTarget;
            Hero.MoveTargetPosition = teleportTarget;
            hero.FireOnTeleportBlinkedEvent();
            Hero.StateSync = EntityState.Stay;
        }
    }

    private void UpdateSkillQueue()
    {
        if (SkillController.Skill == null)
            return;

        var target = SkillController.Params.targetEntity;
        if (target == null || !target.IsAlive)
            SkillController.Clear();
        else if (Hero.HasInRange(target, SkillController.Skill.Range))
            UseSkill(SkillController.Skill, SkillController.Params);
    }

    public override void Respawn(Vector3 pos)
    {
        ClearSkillQueue();
        base.Respawn(pos);
    }

    /// <summary>
    /// Every death pays the heroes involved and counts in their score; the hero's own death counts
    /// as a death and lengthens its next respawn.
    /// </summary>
    public override void HandleEntityDeath(IEntityControllable victim, IAttackerControllable attacker, IEnumerable<HitInfo> assisters)
    {
        base.HandleEntityDeath(victim, attacker, assisters);

        if (victim.Id == Hero.Id)
        {
            Hero.Score.AddDeath(attacker);
            RespawnTime.IncreaseTime();
            ClearSkillQueue();
            Singleton<EntityManager>.instance.FireScoreChange(Hero);
            return;
        }

        KillState killState = Hero.UpdateEntityDeath(victim, attacker);
        if (killState == KillState.None || killState == KillState.Victim)
            return;

        if (victim.EntityType == EType.Hero && killState == KillState.Killer)
            Hero.Score.AddKilledHero((IHeroControllable)victim);
        else if (victim.EntityType == EType.Hero && killState == KillState.Assist)
            Hero.Score.AddAssistedHero((IHeroControllable)victim);
        else if (killState == KillState.MinionKiller)
            Hero.Score.AddKilledMinion();

        FireOnHandleKill(victim, killState);
        Singleton<EntityManager>.instance.FireScoreChange(Hero);
    }

    #region Commands

    public void MoveToPositionOnMap(Vector3 pos)
    {
        if (!Hero.IsAlive)
            return;

        CancelTeleport();
        ClearSkillQueue();
        Hero.DirectionOfJoy = Vector3.zero;
        Hero.AttackMode = AttackMode.Manual;
        Hero.MoveTargetPosition = pos;
    }

    /// <summary>
    /// An enemy is attacked, anyone else followed.
    /// </summary>
    public void AttackOrFollow(IEntityControllable target)
    {
        if (!Hero.IsAlive || target == null || target.Id == Hero.Id)
            return;

        CancelTeleport();
        ClearSkillQueue();
        Hero.DirectionOfJoy = Vector3.zero;
        Hero.AttackMode = AttackMode.Manual;
        if (!Hero.IsEnemy(target) || Hero.CanTargetEnemy(target))
            Hero.AttackTarget = target;
    }

    /// <summary>
    /// Attacks the nearest other enemy of that type in sight; with an angle (that of the
    /// dispatcher, atan2(dz, dx) in degrees), the one whose side of the hero is nearest to it.
    /// </summary>
    public void AttackNextTarget(EType targetType, float objectiveAngle = float.NaN)
    {
        if (!Hero.IsAlive)
            return;

        var current = Hero.AttackTarget;
        IEntityControllable best = null;
        float bestScore = float.MaxValue;
        foreach (Entity enemy in Singleton<EntityManager>.instance.GetEnemyEntitiesOfType(Hero, targetType))
        {
            if (!enemy.IsAlive || !Hero.CanTargetEnemy(enemy) || !Hero.HasInVisibilityRange(enemy))
                continue;

            Vector3 toEnemy = enemy.Position - Hero.Position;
            float score;
            if (float.IsNaN(objectiveAngle))
            {
                score = toEnemy.sqrMagnitude;
                if (current != null && current.Id == enemy.Id)
                    score = float.MaxValue / 2;
            }
            else
            {
                float angle = Mathf.Atan2(toEnemy.z, toEnemy.x) * Mathf.Rad2Deg;
                score = Mathf.Abs(Mathf.DeltaAngle(angle, objectiveAngle));
                if (score > 45)
                    continue;
            }

            if (score < bestScore)
            {
                bestScore = score;
                best = enemy;
            }
        }

        if (best != null)
            AttackOrFollow(best);
    }

    public void IncreaseSkillLvl(int skillId)
    {
        if (Hero.CanSkillBeUpgraded(skillId))
            Hero.SetSkillLvl(skillId, Hero.GetSkill(skillId).Level + 1);
    }

    /// <summary>
    /// Buys from a vendor whose shop area the hero stands in.
    /// </summary>
    public bool BuyItem(Id id, VendorEntity vendor)
    {
        if (vendor == null || vendor.Shop == null || !Hero.IsAlive || !vendor.HasInCatchArea(Hero))
            return false;

        return vendor.Shop.Buy(id, Hero.Wallet, Hero.Inventory) != null;
    }

    public bool UseItem(Id id, int slotId, SkillParams skillParams = null)
    {
        if (!Hero.IsAlive || Hero.IsCastingBlockedByBoostsOrDeath || Hero.ConsumableInventory == null)
            return false;

        var slot = Hero.ConsumableInventory.GetSlot(slotId);
        if (slot == null || slot.Item == null || !id.Equals(slot.Item.Id))
            slot = Hero.ConsumableInventory.GetSlotByItemId(id);

        var item = slot != null ? slot.Item as Assets._Inventory.New.Item : null;
        if (item == null || !item.CanBeUsed(Hero.ConsumableInventory))
            return false;

        Hero.UseItem(item, slot.Id, skillParams);
        return true;
    }

    /// <summary>
    /// Casts the skill now, or, when its target is out of range, queues it and goes for the
    /// target.
    /// </summary>
    public void UseSkill(Skill skill, SkillParams skillParams)
    {
        if (skill == null || !Hero.IsAlive || Hero.IsCastingBlockedByBoostsOrDeath || !skill.IsActivable || skill.ManaCost > Hero.Mana)
            return;

        CancelTeleport();
        var target = skillParams != null ? skillParams.targetEntity : null;
        if (skill.TargetingType == Skill.TargetType.Entity && target != null && !Hero.HasInRange(target, skill.Range))
        {
            SkillController.Enqueue(skill, skillParams);
            Hero.AttackTarget = target;
            return;
        }

        SkillController.Clear();
        Hero.UseSkill(skill, skillParams);
    }

    public void ClearSkillQueue()
    {
        SkillController.Clear();
        Hero.ItemInQueue = null;
    }

    public void MoveInDirection(Vector3 direction)
    {
        if (!Hero.IsAlive)
            return;

        if (direction != Vector3.zero)
        {
            CancelTeleport();
            ClearSkillQueue();
        }
        Hero.DirectionOfJoy = direction;
    }

    /// <summary>
    /// Back to the hero's spawn point at the fountain.
    /// </summary>
    public void Teleport()
    {
        Teleport(Hero.SpawnPoint, Hero.TeleportCastTime);
    }

    public void Teleport(Vector3 target, float time)
    {
        if (!Hero.CanTeleport)
            return;

        ClearSkillQueue();
        teleportTarget = target;
        teleportTarget.y = HeightMap.GetHeight(target);
        Hero.AttackTarget = null;
        Hero.MoveTargetPosition = Hero.Position;
        Hero.StartTeleport(teleportTarget, time);
        Hero.StateSync = EntityState.Teleport;
    }

    public void CancelTeleport()
    {
        if (Hero.State == EntityState.Teleport)
            Hero.StateSync = EntityState.Stay;
    }

    public void RunAI()
    {
        heroAI.RunAI();
    }

    public void StopAI()
    {
        heroAI.StopAI();
    }

    #endregion

    /// <summary>
    /// One skill waiting for its target; the hero's SkillInQueue tells the other players.
    /// </summary>
    public class SkillQueue
    {
        private readonly IHeroControllable hero;

        public SkillQueue(IHeroControllable hero)
        {
            this.hero = hero;
        }

        public Skill Skill { get; private set; }
        public SkillParams Params { get; private set; }

        public void Enqueue(Skill skill, SkillParams skillParams)
        {
            Skill = skill;
            Params = skillParams;
            hero.SkillInQueue = skill;
        }

        public void Clear()
        {
            if (Skill == null)
                return;

            Skill = null;
            Params = null;
            hero.SkillInQueue = null;
        }

        public void PrintQueue()
        {
            Debug.Log("[SkillQueue] " + hero.EntityName + ": " + (Skill == null ? "empty" : Skill.SkillName + " on " + Params.targetEntity));
        }
    }
}
