/*
 * Gives an entity an automatic basic attack, skill use, and a set of attack stats and status
 * effects. Initialize builds one preference object per stat. Received or removed boosts and stat
 * changes are routed to those objects, and the public properties read their full values. When the
 * attack debug option is on, a coroutine repeats an attack cycle: wait out the interval, hold a
 * preparation phase, shoot a bullet at the target, then idle until the next interval. Target,
 * attack mode and last cast skill are synced through OnPropertyChanged, and skills are dispatched
 * by targeting type to overloads that activate them and enter the Cast state.
 */
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using Assets;
using Assets._Controllable._EntityPreferences;
using UnityEngine;
using Assets._Common;
using Assets._Controller;
using ScriptableSkills;
using Assets._Debug;
using Assets._Network.Codes;

namespace Assets._Controllable.BasicEntity
{
  public abstract class Attacker : Entity, IAttackerControllable
  {
    public const float baseAttackAnimTime = 1;

    public event NewAttackTargetEvent onAttackTargetChanged;
    public event Action<IAttackerControllable, EntityState> onAttackStart;
    public event Action<IAttackerControllable> onAttackFired;
    public event Action<IAttackerControllable, EntityState> onAttackStopped;

    public event OnAutoAttack OnAutoAttackStart;
    public event OnAutoAttack OnAutoAttackRelease;
    public event OnAutoAttack OnAutoAttackBreak;

    public event Action<IEntityControllable> onTargetChange;
    public event Action<IEntityControllable> onStunned;
    public event Action<IEntityControllable> onStunEnded;

    public event BulletHitEvent onSimpleBulletHit;

    /// <summary>
    /// Lets subclasses raise onAttackTargetChanged, since a C# event can only be invoked from its
    /// declaring class.
    /// </summary>
    protected void FireNewAttackTargetEvent(IAttackerControllable attacker, IEntityControllable target)
    {
      if (onAttackTargetChanged != null) onAttackTargetChanged(attacker, target);
    }

    protected ASpeedPreference attackSpeed;
    protected SimplePreference attackDmg;
    protected SimplePreference expertise;
    protected SimplePreference distortion;
    protected DownLimitPreference attackRange;

    private SimplePreference stunPref;
    protected SimplePreference vampirism;
    private SimplePreference blindness;
    private SimplePreference confusion;
    private SimplePreference disarm;
    protected SimplePreference cooldownReduction;

    private BulletEffect simpleAttackBullet;

    /// <summary>
    /// Backing store for both AttackTarget and AttackTargetNonSync; the auto-attack coroutine reads
    /// it to pick what to shoot at.
    /// </summary>
    protected IEntityControllable entityTarget;

    /// <summary>
    /// Start time of the latest attack or entity-targeted skill; the coroutine waits until this
    /// plus AttackInterval has passed before attacking again.
    /// </summary>
    private float lastAttackTime;

    /// <summary>
    /// Fraction of the attack animation spent preparing before the bullet leaves;
    /// AttackPreparationTime scales it.
    /// </summary>
    public float attackPreparingFracTime;

    /// <summary>
    /// The most recently fired basic-attack bullet; its hit relay clears it again once it lands.
    /// </summary>
    protected BulletEffect lastSimpleBullet;
    protected AttackerVisual attackerVisual;

    public override void Initialize(IEntityController controller, EntityInitValues initValues, _Client.Team team, int entityId = 0)
    {
      base.Initialize(controller, initValues, team, entityId);
      // initValues must really be an AttackerInitValues, or this cast throws InvalidCastException.
      var attackedInitValues = (AttackerInitValues)initValues;

      powerType = attackedInitValues.powerType;

      attackSpeed = new ASpeedPreference(attackedInitValues.attackSpeed);
      attackDmg = new SimplePreference(attackedInitValues.damage);
      attackRange = new DownLimitPreference(attackedInitValues.attackRange);

      // All status effects start at zero, so IsStunned, IsBlind, IsConfused and IsDisarmed start
      // false until a boost raises them.
      vampirism = new SimplePreference(0);
      stunPref = new SimplePreference(0);
      blindness = new SimplePreference(0);
      confusion = new SimplePreference(0);
      disarm = new SimplePreference(0);

      expertise = new SimplePreference(0);
      distortion = new SimplePreference(0);
      // Uses the CooldownReducePreference subclass, unlike the other SimplePreference fields.
      cooldownReduction = new CooldownReducePreference(0);
      
      shootOffset = attackedInitValues.shootOffset;

      this.IsAutoTargetEnabled = true;

      // Turns state changes into onAttackStart and onAttackStopped events.
      onStateChanged += Attacker_onStateChanged;

      // Watches the stun preference's full value so stun start and end can be reported as events.
      new StatObserver(this, stunPref).onFullValueChanged += stunPref_onFullValueChanged;

    }

    /// <summary>
    /// Fires only on crossings of zero: 0 to 2 raises onStunned, 2 to 0 raises onStunEnded, and 1
    /// to 2 raises neither.
    /// </summary>
    private void stunPref_onFullValueChanged(SimplePreference preference, float fullValueBefore, float fullValueNow)
    {
      if (fullValueBefore == 0 && fullValueNow > 0)
      {
        if (onStunned != null)
          onStunned(this);
      }
      else
        if (fullValueBefore > 0 && fullValueNow == 0)
        {
          if (onStunEnded != null)
            onStunEnded(this);
        }
    }

    public void OnEnable()
    {
      // The attack loop runs only while the attack debug option is set; otherwise no basic attacks
      // are fired by this component.
      if (DebugManager.options[DebugOption.attack])
        StartCoroutine(UseAttackCoroutine());
    }

    /// <summary>
    /// Both checks can run for one change, but before and after differ whenever this fires, so at
    /// most one event is raised.
    /// </summary>
    private void Attacker_onStateChanged(EntityState before, EntityState after, IEntityControllable entity)
    {
      if (after == EntityState.Attack)
        if (onAttackStart != null)
          onAttackStart(this, before);
      if (before == EntityState.Attack)
        if (onAttackStopped != null)
          onAttackStopped(this, after);
    }

    protected override void InitVisuals(EntityInitValues initValues)
    {
      // Reuses an existing AttackerVisual component if present, and keeps a typed copy so
      // attack-specific visual calls need no cast.
      entityVisual = this.AddComponentIfMissing<AttackerVisual>().Initialize(this, initValues);
      attackerVisual = (AttackerVisual)entityVisual;
    }

    protected override void OnTakeEntityDataPackage(EntityDataPackage pack)
    {
      base.OnTakeEntityDataPackage(pack);
      // The bullet template for basic attacks comes from the data package; the attack loop logs an
      // error if it is still null when shooting.
      simpleAttackBullet = pack.bullet;
    }

    protected virtual void UseAttack()
    {
      throw new NotSupportedException();
    }

    private IEnumerator UseAttackCoroutine()
    {
      // Set after an attack whose interval had not yet run out, so the next attack first restores
      // the attack animation from the idle pose.
      bool wasIdleAnim = false;
      while (true)
      {
        // Each gate is rechecked every frame: the state must be Attack, the entity not disarmed or
        // stunned, a live target present, and the interval elapsed.
        if (State != EntityState.Attack || IsDisarmed || IsStunned || AttackTarget == null || LastAttackTime + AttackInterval > Time.time || AttackTarget.State == EntityState.Dead)
        {
          yield return null;
          continue;
        }

        if (this.animationController != null)
        {
          // Adding 0.51 and wrapping gives 0, 0.51, 0.02, 0.53, …, so consecutive attacks
          // alternate between the low and high halves of the shuffle range.
          this.animationController.AttackShuffleFloat = (this.animationController.AttackShuffleFloat + 0.51f) % 1;
        }

        if (wasIdleAnim)
        {
          UpdateAnimation(EntityState.Stay, State);
        }
        wasIdleAnim = false;

        // The target is captured here so that a target switch during preparation can be detected
        // below by comparing Ids.
        var currentTarget = entityTarget;

        if (OnAutoAttackStart != null) OnAutoAttackStart(this, currentTarget);

        lastAttackTime = Time.time;

        RotateTowardsNow(AttackTarget.Position - Position);
        IsFinishingAttack = true;
        // Example: attack speed 2 gives an interval of 0.5, so min(0.5, 1) times a frac of 0.4
        // gives a preparation of 0.2 seconds.
        float preparationTime = AttackPreparationTime;
        // Preparation ends early if the state leaves Attack or the target is cleared; the check
        // after the loop then routes to the break branch.
        while (lastAttackTime + preparationTime > Time.time) // hold cast animation state
          if (state == EntityState.Attack && AttackTarget != null) yield return null;
          else break;

        // A bullet is fired only if, after preparation, the entity still attacks and the target is
        // the same one captured at the start.
        if (state == EntityState.Attack && AttackTarget != null && currentTarget.Id == AttackTarget.Id)
        {
          if (this.simpleAttackBullet == null) Debug.LogError("NULL bullet for " + this.name);

          RotateTowardsNow(AttackTarget.Position - Position);
          lastSimpleBullet = EffectManager.ShotBullet(SimpleAttackBullet, entityTarget.Trans, this, Damage, null);
          // Each bullet gets its own relay, which forwards the first hit to onSimpleBulletHit and
          // then detaches itself.
          lastSimpleBullet.onHit += new SimpleBulletHitRelay(this, lastSimpleBullet).Hit;
          if (OnAutoAttackRelease != null) OnAutoAttackRelease(this, entityTarget);
          if (onAttackFired != null)
            onAttackFired(this);

          // Waits up to one second after the attack start, or the whole interval if shorter; with
          // an interval of 0.5 it waits until lastAttackTime + 0.5.
          float finishHitTime = lastAttackTime + (1 < AttackInterval ? 1 : AttackInterval);
          float waitTime = finishHitTime - Time.time;
          if (waitTime > 0)
          {
            yield return new WaitForSeconds(waitTime);
          }

          IsFinishingAttack = false;

          // If time remains before the next attack is allowed, the animation drops to Stay so the
          // attack pose is not held; wasIdleAnim restores it later.
          if (State == EntityState.Attack && Time.time < lastAttackTime + AttackInterval)
          {
            UpdateAnimation(state, EntityState.Stay);
            wasIdleAnim = true;
          }
        }
        else
        {
          // Reported with a null target because the attack never reached a victim.
          if (OnAutoAttackBreak != null) OnAutoAttackBreak(this, null);
        }

        // Also reached from the break branch, so IsFinishingAttack never stays true after an
        // abandoned attack.
        IsFinishingAttack = false;
        yield return null;
      }
    }

    /// <summary>
    /// Reports a simple bullet hit; each bullet's relay unsubscribes itself after the first hit, so
    /// each bullet reports one hit.
    /// </summary>
    private void OnSimpleBulletHit(IEntityControllable victim)
    {
      if (onSimpleBulletHit != null) onSimpleBulletHit(victim);
    }

    /// <summary>
    /// Pairs a bullet with its owner so the hit handler can unsubscribe exactly this bullet.
    /// </summary>
    private sealed class SimpleBulletHitRelay
    {
      private readonly Attacker owner;
      private readonly BulletEffect bullet;

      public SimpleBulletHitRelay(Attacker owner, BulletEffect bullet)
      {
        this.owner = owner;
        this.bullet = bullet;
      }

      public void Hit(IEntityControllable victim)
      {
        owner.OnSimpleBulletHit(victim);
        bullet.onHit -= Hit;
        // Only cleared if no newer bullet has replaced it, so a later shot's reference is kept.
        if (owner.lastSimpleBullet == bullet) owner.lastSimpleBullet = null;
      }
    }

    public virtual void RotateTowardsNow(Vector3 vector3)
    {
    }

    /// <summary>
    /// Setting the same state does nothing; otherwise the change time, event, animation and
    /// lastState are updated before the field.
    /// </summary>
    public override EntityState State
    {
      set
      {
        if (state == value) return;
        lastStateChangeTime = Time.time;
        // The event is raised while the field still holds the old state, so handlers reading State
        // see the previous value.
        FireOnEntityStateChange(state, value);
        UpdateAnimation(state, value);
        lastState = state;
        state = value;
      }
      get
      {
        return state;
      }
    }

    /// <summary>
    /// Attack and Cast animations play at the attack speed: an interval of 0.5 gives an anim speed
    /// of 2, and other states play at 1.
    /// </summary>
    protected override void UpdateAnimation(EntityState before, EntityState after)
    {
      float animSpeed = 1f;
      if (after == EntityState.Attack || after == EntityState.Cast)
        animSpeed = 1f / AttackInterval;
      if (animationController != null)
        animationController.SetState((byte)after, animSpeed);
    }

    public bool IsStateEqualAttack()
    {
      return State == EntityState.Attack;
    }

    public bool IsPreparingAttack
    {
      // The extra deltaTime keeps this true for one more frame: with the attack at 10, a
      // preparation of 0.2 and frames of 0.016, it stays true until 10.216.
      get { return Time.time < LastAttackTime + AttackPreparationTime + Time.deltaTime; }
    }
    /// <summary>
    /// True from the attack start until the post-shot wait ends, and reset at the end of every
    /// cycle.
    /// </summary>
    public bool IsFinishingAttack { get; protected set; }

    protected override void OnPreferenceChange(Statistics boost)
    {
      base.OnPreferenceChange(boost);

      // Stat values are added to the bases on every call, so repeated calls accumulate; stun,
      // blind, confusion and disarm take no stat input here.
      attackSpeed.BaseValue += boost.GetStatistic(StatisticType.AttackSpeed).Value;
      attackRange.BaseValue += boost.GetStatistic(StatisticType.AttackRange).Value;
      attackDmg.BaseValue += boost.GetStatistic(StatisticType.Damage).Value;
      vampirism.BaseValue += boost.GetStatistic(StatisticType.Vampirism).Value;

      distortion.BaseValue += boost.GetStatistic(StatisticType.Distortion).Value;
      expertise.BaseValue += boost.GetStatistic(StatisticType.Expertise).Value;
      cooldownReduction.BaseValue += boost.GetStatistic(StatisticType.CooldownReduction).Value;
    }

    /// <summary>
    /// Each boost type goes to exactly one preference; types not listed here are left to the base
    /// class.
    /// </summary>
    public override void OnBoostRecieve(EntityBoost boost)
    {
      base.OnBoostRecieve(boost);
      if (boost.type == BoostType.ASpeed) attackSpeed.AddBoost(boost);
      if (boost.type == BoostType.Attack) attackDmg.AddBoost(boost);
      if (boost.type == BoostType.Stunned) stunPref.AddBoost(boost);
      if (boost.type == BoostType.Vampirism) vampirism.AddBoost(boost);

      if (boost.type == BoostType.Distortion) distortion.AddBoost(boost);
      if (boost.type == BoostType.Expertise) expertise.AddBoost(boost);
      if (boost.type == BoostType.Blind) blindness.AddBoost(boost);
      if (boost.type == BoostType.Confusion) confusion.AddBoost(boost);
      if (boost.type == BoostType.Disarm) disarm.AddBoost(boost);
      if (boost.type == BoostType.CooldownReduction) cooldownReduction.AddBoost(boost);
      if (boost.type == BoostType.AttackRange) attackRange.AddBoost(boost);
    }

    /// <summary>
    /// Mirror of OnBoostRecieve: removes the boost from the same preference it was added to.
    /// </summary>
    public override void OnBoostRemove(EntityBoost boost)
    {
      base.OnBoostRemove(boost);
      switch (boost.type)
      {
        case BoostType.ASpeed: attackSpeed.RemoveBoost(boost); break;
        case BoostType.Attack: attackDmg.RemoveBoost(boost); break;
        case BoostType.Stunned: stunPref.RemoveBoost(boost); break;
        case BoostType.Vampirism: vampirism.RemoveBoost(boost); break;
        case BoostType.Distortion: distortion.RemoveBoost(boost); break;
        case BoostType.Expertise: expertise.RemoveBoost(boost); break;
        case BoostType.Blind: blindness.RemoveBoost(boost); break;
        case BoostType.Confusion: confusion.RemoveBoost(boost); break;
        case BoostType.Disarm: disarm.RemoveBoost(boost); break;
        case BoostType.CooldownReduction: cooldownReduction.RemoveBoost(boost); break;
        case BoostType.AttackRange: attackRange.RemoveBoost(boost); break;
      }
    }

    public override IEnumerable<EntityBoost> AllCollectedBoosts
    {
      get
      {
        // Builds a lazy LINQ chain over the base boosts; lists are checked only when they are
        // non-empty, and the stun list is added without a BoostCheck call.
        IEnumerable<EntityBoost> combined = base.AllCollectedBoosts;

        if (attackSpeed.Boosts.Count > 0)
        {
          attackSpeed.BoostCheck();
          combined = combined.Concat(attackSpeed.Boosts);
        }
        if (attackDmg.Boosts.Count > 0)
        {
          attackDmg.BoostCheck();
          combined = combined.Concat(attackDmg.Boosts);
        }
        if (stunPref.Boosts.Count > 0)
        {
          combined = combined.Concat(stunPref.Boosts);
        }
        if (blindness.Boosts.Count > 0)
        {
          blindness.BoostCheck();
          combined = combined.Concat(blindness.Boosts);
        }
        if (confusion.Boosts.Count > 0)
        {
          confusion.BoostCheck();
          combined = combined.Concat(confusion.Boosts);
        }
        if (distortion.Boosts.Count > 0)
        {
          distortion.BoostCheck();
          combined = combined.Concat(distortion.Boosts);
        }
        if (expertise.Boosts.Count > 0)
        {
          expertise.BoostCheck();
          combined = combined.Concat(expertise.Boosts);
        }
        if (disarm.Boosts.Count > 0)
        {
          disarm.BoostCheck();
          combined = combined.Concat(disarm.Boosts);
        }
        if (cooldownReduction.Boosts.Count > 0)
        {
          cooldownReduction.BoostCheck();
          combined = combined.Concat(cooldownReduction.Boosts);
        }
        if (vampirism.Boosts.Count > 0)
        {
          vampirism.BoostCheck();
          combined = combined.Concat(vampirism.Boosts);
        }
        if(attackRange.Boosts.Count >0)
        {
          attackRange.BoostCheck();
          combined = combined.Concat(attackRange.Boosts);
        }

        return combined;
      }
    }

    /// <summary>
    /// Backing field for AttackMode, changed through its syncing setter.
    /// </summary>
    private AttackMode _attackMode;

    public IEntityControllable AttackTargetNonSync
    {
      get
      {
        return entityTarget;
      }
      set
      {
        
        // The raw value is mapped to its IEntity before the comparison, so two wrappers of the
        // same entity count as no change.
        if (value != null) value = value.IEntity;
        //если значение entityTarget такое же как до присваивания или entityTarget и value = null, то ничего не меняется - выходим из setter'а
        if (entityTarget == value)
          return;

        //Если запись entityTarget меняется, то вызывается event onTargetChange
        if (onTargetChange != null) onTargetChange(value);

        //если новое записываемое значение = null, значит цель для атаки очищается - присваиваем entityTarget = null
        if (value == null)
        {
          // Clearing always succeeds; the targetability check below applies only to setting a
          // non-null target.
          entityTarget = null;
          return;
        }

        //если цель невидима, то с ней нельзя взаимодействовать - цель не меняется
        if (!value.IsTargetableBy(this) && this.EntityType != EType.Hero && NetworkManager.IsGameMaster)
          return;

        //все прошли проверку - цель может быть писана в переменную
        entityTarget = value;

        //рассылает событие о том что запись обновилась
        if (onAttackTargetChanged != null) onAttackTargetChanged(this, value);
      }
    }

    public IEntityControllable AttackTarget
    {
      set
      {
        // Sync is sent with the target Id, or -1 when clearing; the comparison uses the raw value,
        // before AttackTargetNonSync maps it.
        if (entityTarget != value) OnPropertyChanged(EntityProperty.AttackTarget, value != null ? value.Id : -1, true, true);
        AttackTargetNonSync = value;
      }
      get
      {
        return entityTarget;
      }
    }

    

    public bool HasAttackTarget
    {
      get { return entityTarget != null; }
    }

    /// <summary>
    /// The change is sent before the field is updated, and an unchanged value sends nothing.
    /// </summary>
    public AttackMode AttackMode
    {
      set
      {
        if (_attackMode == value) return;
        OnPropertyChanged(EntityProperty.AttackMode, value);
        _attackMode = value;
      }
      get
      {
        return _attackMode;
      }
    }

    #region attack

    public float AttackSpeed
    {
      get
      {
        return attackSpeed.FullValue;
      }
    }

    public float AttackSpeedBoostValue
    {
      get
      {
        return attackSpeed.BoostValue;
      }
    }

    public float AttackSpeedBase
    {
      get
      {
        return attackSpeed.BaseValue;
      }
    }

    public float AttackInterval
    {
      // Attacks per second become seconds per attack: a full speed of 1.25 gives 0.8 seconds
      // between attacks.
      get { return 1 / this.attackSpeed.FullValue; }
    }

    public virtual float AttackRange
    {
      get { return this.attackRange.FullValue; }
    }

    public float Distortion
    {
      get { return this.distortion.FullValue; }
    }

    public float Expertise
    {
      get { return this.expertise.FullValue; }
    }

    public float Damage
    {
      get { return this.attackDmg.FullValue; }
    }

    public float DamageBoostValue
    {
      get
      {
        return attackDmg.BoostValue;
      }
    }

    public float DamageBase
    {
      get
      {
        return attackDmg.BaseValue;
      }
    }

    public List<EntityBoost> DamageBoosts
    {
      get
      {
        return attackDmg.Boosts;
      }
    }

    public float Vampirism
    {
      get { return this.vampirism.FullValue; }
    }

    /// <summary>
    /// Any positive stun value counts as stunned; overriders change what the attack loop and
    /// casting checks see.
    /// </summary>
    public virtual bool IsStunned
    {
      get { return this.stunPref.FullValue > 0; }
    }

    public bool IsBlind
    {
      get { return this.blindness.FullValue > 0; }
    }

    public bool IsConfused
    {
      get { return confusion.FullValue > 0; }
    }

    public bool IsDisarmed
    {
      get { return disarm.FullValue > 0; }
    }

    public virtual bool IsWorldBaned
    {
      get { return false; }
    }

    public virtual bool IsSilenced
    {
      get { return false; }
    }

    public bool IsCastingBlockedByBoostsOrDeath
    {
      get
      {
        // Disarm and blindness are not part of this check, so a disarmed entity can still cast.
        return State == EntityState.Dead || State == EntityState.Teleport || IsWorldBaned || IsSilenced || IsStunned;
      }
    }

    public float CooldownReduction
    {
      get
      {
        return cooldownReduction.FullValue;
      }
    }

    public BulletEffect SimpleAttackBullet
    {
      set { this.simpleAttackBullet = value; }
      get { return this.simpleAttackBullet; }
    }

    private bool _isAutoTargetEnabled;
    public bool IsAutoTargetEnabled
    {
      set { this._isAutoTargetEnabled = value; }
      // The stored flag is only one input; the getter is also false while the entity is invisible
      // or auto-attack is off in options.
      get { return this._isAutoTargetEnabled && IsVisible && options.AutoAttack; }
    }
    #endregion

    public float LastAttackTime
    {
      get { return lastAttackTime; }
    }

    /// <summary>
    /// The margin widens the range: a range of 5 with a margin of 0.5 checks against 5.5.
    /// </summary>
    public bool HasInAttackRange(IEntityControllable target, float margin = 0)
    {
      return HasInRange(target, this.AttackRange + margin);
    }

    protected void SetLastAttackTime(float time)
    {
      lastAttackTime = time;
    }

    public float AttackPreparationTime
    {
      // Capped at baseAttackAnimTime, so slow attackers prepare for at most
      // attackPreparingFracTime seconds.
      get { return Mathf.Min(AttackInterval, baseAttackAnimTime) * attackPreparingFracTime; }
      set { attackPreparingFracTime = value; }
    }

    /// <summary>
    /// Casts controller.Entity to IAttackerControllable, which fails for an entity that does not
    /// implement it.
    /// </summary>
    protected IAttackerControllable thisAttacker { get { return (IAttackerControllable)this.controller.Entity; } }

    public AttackerVisual AttackerVisual { get { return attackerVisual; } }

    private AttackPowerType powerType;
    private Skill _lastCastedSkill;

    #region skills
    /// <summary>
    /// When send is true the use is passed to Sender first. For every targeting type except None,
    /// data must be non-null because its fields are read.
    /// </summary>
    public virtual void UseSkill(Skill skill, Assets._Controller.Dispatcher.SkillParams data = null, bool send = true)
    {
      if (send)
        OnUseSkill(skill, data);
      
      if (skill.TargetingType == Skill.TargetType.Entity)
        UseSkill(skill, data.targetEntity);
      else if (skill.TargetingType == Skill.TargetType.Pos)
        UseSkill(skill, data.targetPosition);
      else if (skill.TargetingType == Skill.TargetType.Line)
        UseSkill(skill, data.startPosition, data.endPosition);
      else if (skill.TargetingType == Skill.TargetType.Curve)
        UseSkill(skill, data.points);
      else
      {
        // Only the None branch sets LastCastedSkill and the Cast state here; the other branches
        // leave that to their overloads.
        if (skill.TargetingType == Skill.TargetType.None)
        {
          skill.Activate();
          SetLastAttackTime(Time.time);
        }
        else Debug.LogWarning("Bad skill targeting type for this method - NONE targeting type only skill allowed\n"+skill.name);
        // Reached even after the warning, so a mismatched skill is still recorded and the state
        // still changes to Cast.
        thisAttacker.LastCastedSkill = skill;
        State = EntityState.Cast;
      }
    }

    public virtual void UseSkill(Skill skill, IEntityControllable reciever)
    {
      // Uses the non-syncing setter, so the target change is not sent through OnPropertyChanged.
      AttackTargetNonSync = reciever;
      skill.Activate(reciever);

      // Resetting the attack time makes the auto-attack loop wait a full interval after this cast
      // before its next basic attack.
      SetLastAttackTime(Time.time);
      thisAttacker.LastCastedSkill = skill;
      State = EntityState.Cast;
    }

    public virtual void UseSkill(Skill skill, Vector3 position)
    {
      if (skill.TargetingType == Skill.TargetType.Pos)
        skill.Activate(position);
      else Debug.LogWarning("Bad skill type for this method - position targeting skill type only skill allowed\n"+skill.name);
      thisAttacker.LastCastedSkill = skill;
      // Skills whose template is a BombTemplate do not put the entity into the Cast state.
      if (!(skill.ScriptableSkill is BombTemplate))
        State = EntityState.Cast;
    }

    public virtual void UseSkill(Skill skill, Vector3 beg, Vector3 end)
    {
      if (skill.TargetingType == Skill.TargetType.Line)
        skill.Activate(beg, end);
      else Debug.LogWarning("Bad skill type for this method - line(begin+end) targeting skill type only skill allowed\n" + skill.name);
      thisAttacker.LastCastedSkill = skill;
      State = EntityState.Cast;
    }

    public virtual void UseSkill(Skill skill, Vector3[] points)
    {
      if (skill.TargetingType == Skill.TargetType.Curve)
        skill.Activate(points);
      else Debug.LogWarning("Bad skill type for this method - line(begin+end) targeting skill type only skill allowed\n" + skill.name);
      thisAttacker.LastCastedSkill = skill;
      State = EntityState.Cast;
    }

    public virtual Skill GetSkill(int id)
    {
      throw new NotSupportedException();
    }

    public virtual int FindSkillId(Skill skill)
    {
      throw new NotSupportedException();
    }

    public Skill LastCastedSkill
    {
      get
      {
        return _lastCastedSkill;
      }
      set
      {
        if (_lastCastedSkill == value) return;
        // Sends the skill's MyId, or -1 when cleared, before storing it; an unchanged skill sends
        // nothing.
        OnPropertyChanged(EntityProperty.LastCastedSkillId, value != null ? value.MyId : -1);
        _lastCastedSkill = value;
      }
    }
    #endregion

    public AttackPowerType PowerType
    {
      get
      {
        return powerType;
      }
    }

    public virtual WeaponType WeaponType
    {
      get { return weaponType; }
    }

    #region отправка событий в Sender + логгирующий класс
    private void OnUseSkill(Skill skill, Assets._Controller.Dispatcher.SkillParams param)
    {
      if (Sender!= null)
        Sender.OnUseSkill(skill, param);
    }

    /// <summary>
    /// The preferences must exist first, so this has to run after Initialize; each logger is tagged
    /// with its own boost type.
    /// </summary>
    public override void AddBoostLogger(BattleLogger battleLogger)
    {
      base.AddBoostLogger(battleLogger);
      attackSpeed.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.ASpeed, attackSpeed);
      attackDmg.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Attack, attackDmg);
      stunPref.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Stunned, stunPref);
      vampirism.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Vampirism, vampirism);
      distortion.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Distortion, distortion);
      expertise.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Expertise, expertise);
      blindness.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Blind, blindness);
      confusion.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Confusion, confusion);
      disarm.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Disarm, disarm);
      cooldownReduction.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.CooldownReduction, cooldownReduction);
      attackRange.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.AttackRange, attackRange);
    }
    #endregion
  }
}
