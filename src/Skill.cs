/*
 * Represents one castable ability of an entity as a Unity component. Initialize deep-copies the
 * SkillData, resolves the casting entity and its owner, and derives a targeting mode from the
 * skill type. It also requests audio, bullets, effects and spawn prefabs, which arrive later
 * through DataPackageManager callbacks. Each Activate overload checks that mode, lets an optional
 * scriptable skill veto the cast, and fires a bullet through EffectManager whose hit and explode
 * events come back to this skill. It then charges the cost and restarts the cooldown. Ability
 * strings in the data are parsed and evaluated by the interpreter to produce damage, heal, boosts
 * and tooltip text, while coroutines drive passive skills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using Assets._Manager;
using ScriptableSkills;
using UnityEngine;
using Random = UnityEngine.Random;

public class Skill : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Context handed to the interpreter on every formula evaluation; it is created in Initialize,
    /// so Dmg, Heal, boosts and Description depend on Initialize having run.
    /// </summary>
    AbilityCalculator.InterpretationData interpreterData;

    /// <summary>
    /// Searches the enemy effects for the first untimed HPChange entry and negates its interpreted
    /// value, so an entry evaluating to -30 reports damage 30; returns 0 when no such entry exists.
    /// </summary>
    public float Dmg
    {
        get
        {
            IterpretationOut interpOut;
            if (TryFindAndCalcAbility(out interpOut, BoostType.HPChange, false, false))
                return -interpOut.val;
            return 0;
        }
    }

    /// <summary>
    /// Searches the ally effects the same way as Dmg but keeps the sign, so an untimed HPChange
    /// entry evaluating to 15 reports a heal of 15.
    /// </summary>
    public float Heal
    {
        get
        {
            IterpretationOut interpOut;
            if (TryFindAndCalcAbility(out interpOut, BoostType.HPChange, true, false))
                return interpOut.val;
            return 0;
        }
    }

    /// <summary>
    /// Factor that SetCircleRangeVisibility applies to range plus sender radius to get the circle's
    /// local scale.
    /// </summary>
    public const float rangeScale = 0.205f;


    /// <summary>
    /// Per-instance deep copy made in Initialize; level upgrades, ChangeCoolDown and the property
    /// setters mutate only this copy.
    /// </summary>
    public SkillData skillData;

    /// <summary>
    /// The entity that actually fires the skill; for a spawn, trueSender below is the spawn's owner
    /// instead, and cooldown reduction and boost attribution come from trueSender.
    /// </summary>
    protected IAttackerControllable sender;
    protected IAttackerControllable trueSender;
    protected int lvl;
    protected Renderer rangeCircle;

    /// <summary>
    /// Starts at int.MinValue so the first IsActivable check passes at once, because server time
    /// exceeds MinValue plus any realistic cooldown.
    /// </summary>
    float activationTime = int.MinValue;
    /// <summary>
    /// -1 means not looked up yet; MyId fills it lazily from sender.FindSkillId.
    /// </summary>
    int myId = -1;
    /// <summary>
    /// External switch written through IsActivable's setter and combined there with cooldown and
    /// level.
    /// </summary>
    bool activable = true;

    public bool IsActivable
    {
        get
        {
            // Requires all three: cooldown strictly elapsed, level at least 1, and not switched
            // off. Activated at 100 with a cooldown of 8, the skill becomes activable once server
            // time passes 108.
            return Singleton<NetworkManager>.instance.ServerTimeInSeconds > ActivationTime + CoolDown && lvl > 0 && activable;
        }
        set { activable = value; }
    }

    // Events
    public BulletHitEvent onCurrentBulletHit;
    /// <summary>
    /// These per-bullet callbacks are raised from SetBulletEvents and the bullet handlers below;
    /// the onSkillBullet actions also receive this skill and lastBullet.
    /// </summary>
    public BulletPosEvent onCurrentBulletExplode;
    public BulletSpawnEvent onCurrentBulletSpawn;
    public event OnSkillLevelChange onSkillLevelChange;
    public event OnSkillLevelChanged onSkillLevelChanged;
    public event Action<Skill> onEnable;
    public event Action<Skill> onDisable;
    public Action<Skill, BulletEffect, Vector3> onSkillBulletExplode;
    public Action<Skill, BulletEffect, IEntityControllable> onSkillBulletHit;

    /// <summary>
    /// Most recent bullet passed to SetBulletEvents; ReleaseBullet clears it only if it is the one
    /// released. IsCastLocking reads it, and the hit and explode handlers report it as the source
    /// bullet.
    /// </summary>
    protected BulletEffect lastBullet;
    /// <summary>
    /// Hash of SkillName computed once in Initialize; GetBoosts adds the boost type to it to form
    /// boost ids.
    /// </summary>
    int nameHashCode;
    /// <summary>
    /// Companion skill built from skillData.passiveSkill; ChangeLvl keeps its level equal to this
    /// skill's, and UpdatePassiveAbility fires it periodically.
    /// </summary>
    Skill passiveSkill;

    /// <summary>
    /// Optional script hook created from skillData.scriptableSkill; each Activate overload asks it
    /// first and stops when it returns false.
    /// </summary>
    ScriptableSkills.ScriptableSkill scriptableSkill;
    Dictionary<int, object> scriptableData;

    /// <summary>
    /// Chosen once in Initialize from Type; it decides which Activate overload accepts a cast.
    /// </summary>
    public enum TargetType
    {
        Pos,
        Entity,
        None,
        Line,
        Curve
    }

    public TargetType TargetingType { get; protected set; }

    #endregion

    #region Unity functions

    /// <summary>
    /// InitRangeCircle does nothing once the circle exists; calling it again here gives it another
    /// chance when the local-hero conditions were not met during Initialize.
    /// </summary>
    void Start()
    {
        InitRangeCircle();
    }

    #endregion

    /// <summary>
    /// Goes through the ActivationTime setter, so a hero's HeroSender is also notified of the
    /// reset.
    /// </summary>
    public void ResetCooldown()
    {
        ActivationTime = int.MinValue;
    }

    #region Init

    /// <summary>
    /// Set in OnTakeSkillDataPackage. Bullet and Icon tolerate it being unset, but Bullets,
    /// StackEffects, FXEffects and Morphs read it directly and need the package to have arrived.
    /// </summary>
    SkillDataPackage skillDataPackage;
    /// <summary>
    /// Filled from the package sounds keyed by event code; a later entry with the same code
    /// replaces an earlier one.
    /// </summary>
    System.Collections.Generic.Dictionary<SkillAudioEventCode, SkillAudioEvent> audioEvents;

    /// <summary>
    /// Looked up once when the package arrives; each stays null if the package has no event for
    /// that code.
    /// </summary>
    AudioEvent startAudioEvent;
    AudioEvent hitAudioEvent;

    /// <summary>
    /// Must run before the skill is used. The order matters: skillData is copied first because
    /// SkillName and Type read it, and sender is assigned before InitRangeCircle, which reads
    /// sender.Id. Any exception is logged and leaves the skill partly initialized.
    /// </summary>
    public void Initialize(IAttackerControllable sender, SkillData initData)
    {
        try
        {
            // Unity's overloaded equality makes this true for a destroyed object as well as a real
            // null.
            if (this.gameObject == null)
                return;

            if (sender == null)
                throw new Exception("Unable to initialize skill without any sender");

            // Deep copy so later level and cooldown changes do not write back into the shared
            // initData.
            skillData = (SkillData) ObjectCopier.DeepCopy(initData);
            lvl = 0;
            name = SkillName;
            nameHashCode = SkillName.GetHashCode();
            transform.parent = sender.Trans;
            transform.localPosition = sender.ShootOffset * 0.2f;
            this.sender = sender;

            audioEvents = new System.Collections.Generic.Dictionary<SkillAudioEventCode, SkillAudioEvent>();
            // During loading the skill joins the waiting list; OnTakeSkillDataPackage removes it,
            // so loading waits for this skill's package.
            if (GameStateManager.Current.Type == GameStateType.LoadingGame)
                (GameStateManager.Current.State as LoadingGameState).AddMeToWaitingList(this);
            
            InitUsedSpawns();

            // For spawns the owner becomes trueSender; a missing owner throws, and the catch below
            // logs it.
            if (sender.EntityType == EType.Spawn)
            {
                var owners = ((IAttackerControllable) ((ISpawnControllable) sender).SpawnOwner);
                if (owners != null)
                    trueSender = owners;
                else
                    throw new Exception("Spawn has to have spawn owner!");
            }
            else trueSender = sender;

            InitRangeCircle();

            // For example, LineShot maps to Line and AreaTarget to Pos; every type not listed,
            // such as Aura, Area or Passive, gets None and is handled by the parameterless
            // Activate.
            switch (Type)
            {
                    case SkillType.TargetShot:
                    case SkillType.TargetSupport:
                    case SkillType.TargetAny: TargetingType = TargetType.Entity;
                        break;
                    case SkillType.AreaTarget : TargetingType = TargetType.Pos;
                        break;
                    case SkillType.LineShot:
                    case SkillType.LineShotCutTarget:
                    case SkillType.FrontShot:
                    case SkillType.Wall: TargetingType = TargetType.Line;
                        break;
                    case SkillType.Drawed: TargetingType = TargetType.Curve;
                        break;
                    default: TargetingType = TargetType.None;
                        break;
            }

            interpreterData = new AbilityCalculator.InterpretationData(sender, this);

            // Passive scriptable skills need a coroutine, and Unity cannot start one on an
            // inactive GameObject, so the start is deferred through isSkillToInitialize until
            // OnEnable.
            if (!string.IsNullOrEmpty(skillData.scriptableSkill))
            {
                scriptableSkill = ScriptableSkillManager.CreateScriptableSkill(skillData.scriptableSkill, this);
                scriptableSkill.OnEnableSkill(this);
                if (Type == SkillType.Passive)
                {
                    if (gameObject.activeInHierarchy)
                        StartCoroutine(UpdatePassiveScriptableAbility());
                    else
                        isSkillToInitialize = true;
                }
            }

            if (!string.IsNullOrEmpty(skillData.passiveSkill))
            {
                passiveSkill = SkillManager.CreateSkill(skillData.passiveSkill, sender);

                if (gameObject.activeInHierarchy)
                    StartCoroutine(UpdatePassiveAbility());
                else
                    isSkillToInitialize = true;
            }

            // The package name comes from the sender's local entity. The callback can run later,
            // and it is what fills the bullets, sounds and icon.
            Singleton<DataPackageManager>.instance.TakeSkillPackage(sender.LocalEntity.SkillDataPackageName, skillData.skillDataPackage, OnTakeSkillDataPackage);
        }
        catch (Exception ex)
        {
            Debug.LogError("Skill" + name + " init problem:\n" + ex);
        }
    }

    /// <summary>
    /// Requests entity packages for spawnUnit (for every matching spawn entry) and for each
    /// usedSpawns name (for the first match only). Names equal to spawnUnit are skipped there
    /// because they were already requested.
    /// </summary>
    private void InitUsedSpawns()
    {
        if (!string.IsNullOrEmpty(skillData.spawnUnit))
        {
            foreach (SpawnInitValues spawn in PersistentSingleton<InitDataManager>.instance.Spawns)
            {
                if (skillData.spawnUnit == spawn.entityName)
                    Singleton<DataPackageManager>.instance.TakeEntityPackage(spawn.dataPackage, OnTakeSpawnDataPackage);
            }
        }

        if (skillData.usedSpawns == null) return;

        foreach (var skillUsedSpawn in skillData.usedSpawns)
        {
            if (skillUsedSpawn == skillData.spawnUnit)
                continue;
            foreach (var spawn in PersistentSingleton<InitDataManager>.instance.Spawns)
            {
                if (skillUsedSpawn == spawn.entityName)
                {
                    Singleton<DataPackageManager>.instance.TakeEntityPackage(spawn.dataPackage, OnTakeSpawnDataPackage);
                    break;
                }
            }
        }
    }

    void OnDestroy()
    {
        if (scriptableSkill != null) scriptableSkill.OnSkillDestroy();
    }

    /// <summary>
    /// Set when Initialize could not start a passive coroutine because the object was inactive;
    /// OnEnable consumes it once.
    /// </summary>
    bool isSkillToInitialize;

    void OnEnable()
    {
        if (onEnable != null) onEnable(this);
        // Each enable clears the local lock.
        locallyLocked = false;

        if (isSkillToInitialize && gameObject.activeInHierarchy)
        {
            isSkillToInitialize = false;

            if (!string.IsNullOrEmpty(skillData.scriptableSkill) && Type == SkillType.Passive)
                StartCoroutine(UpdatePassiveScriptableAbility());

            if (!string.IsNullOrEmpty(skillData.passiveSkill))
                StartCoroutine(UpdatePassiveAbility());
        }
    }

    void OnDisable()
    {
        if (onDisable != null) onDisable(this);
    }

    /// <summary>
    /// Stores the package, then moves it under this skill and indexes its sounds. It registers its
    /// bullets, morphs, FX and stacks with EffectManager, hides the package object, releases the
    /// loading wait and schedules PostInitialize.
    /// </summary>
    void OnTakeSkillDataPackage(SkillDataPackage skillDataPackage)
    {
        this.skillDataPackage = skillDataPackage;
        if (skillDataPackage.gameObject == null)
        {
            return;
        }
        skillDataPackage.transform.parent = transform;
        skillDataPackage.transform.localPosition = Vector3.zero;

        if (skillDataPackage.sounds != null)
        {
            foreach (SkillAudioEvent skillEvent in skillDataPackage.sounds.skillEvents)
            {
                //import sound
                skillEvent.audioEvent.m_AudioCategory = Singleton<AudioManager>.instance.categorySounds;
                // Indexer assignment, so a duplicate event code replaces the earlier entry instead
                // of throwing.
                audioEvents[skillEvent.eventCode] = skillEvent;
            }
        }

        startAudioEvent = GetAudioEvent(SkillAudioEventCode.StartSkill);
        hitAudioEvent = GetAudioEvent(SkillAudioEventCode.BulletHit);

        foreach (BulletEffect bullet in skillDataPackage.bullets)
            Singleton<EffectManager>.instance.AddBulletEffectToList(bullet);
        foreach (Transform skillMorph in skillDataPackage.morphs)
            Singleton<EffectManager>.instance.AddMorphToList(skillMorph);
        foreach (Transform fx in skillDataPackage.effects)
        {
            if (fx == null)
                Debug.LogError("Null FX in " + name, this);
            else
                Singleton<EffectManager>.instance.AddFXToList(fx);
        }
        foreach (var stack in skillDataPackage.stacks)
            Singleton<EffectManager>.instance.AddStackToList(stack);
        // The package object is deactivated; the templates registered above are still referenced
        // by EffectManager.
        skillDataPackage.gameObject.SetActive(false);

        if (GameStateManager.Current.Type == GameStateType.LoadingGame)
            (GameStateManager.Current.State as LoadingGameState).RemovedMeFromWaitingList(this);

        // Waiting for the end of the frame lets PostInitialize run after this frame's setup work.
        StartCoroutine(RunScriptablePostInitialize());
    }

    IEnumerator RunScriptablePostInitialize()
    {
        yield return new WaitForEndOfFrame();

        if (scriptableSkill != null) scriptableSkill.PostInitialize();
    }

    /// <summary>
    /// Moves the spawn package under DataPackageManager's transform and registers its Entity
    /// component as a spawn prefab.
    /// </summary>
    void OnTakeSpawnDataPackage(EntityDataPackage spawnDataPackage)
    {
        var spawn = spawnDataPackage.skin.GetComponent<Entity>();
        spawnDataPackage.transform.parent = Singleton<DataPackageManager>.instance.transform;
        Singleton<SpawnManager>.instance.AddSpawnToPrefabs(spawn);
    }

    /// <summary>
    /// Creates the range indicator only for skills of the initialized local hero, only when the
    /// range is finite, and only once. The ExplosionRange resource starts inactive until
    /// SetCircleRangeVisibility shows it; any exception is logged rather than rethrown.
    /// </summary>
    public void InitRangeCircle()
    {
        try
        {
            if (rangeCircle == null && Range != float.PositiveInfinity && Singleton<PlayerManager>.instance.LocalHero != null && Singleton<PlayerManager>.instance.LocalHero.Inited && sender.Id == Singleton<PlayerManager>.instance.LocalHero.Id)
            {
                var instance = (GameObject) Instantiate(Resources.Load("ExplosionRange"));
                instance.transform.parent = transform;
                instance.transform.localPosition = Vector3.zero;
                rangeCircle = instance.GetComponent<Renderer>();
                instance.SetActive(false);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Skill error[" + name + "]:\n" + ex);
        }
    }

    public void PlayStartSound()
    {
        if (startAudioEvent != null)
        {
            sender.Audio.PlaySpecialEvent(startAudioEvent);
        }
    }

    /// <summary>
    /// Returns null for codes the package did not provide; callers check for null before playing.
    /// </summary>
    public AudioEvent GetAudioEvent(SkillAudioEventCode code)
    {
        SkillAudioEvent aEvent;
        if (!audioEvents.TryGetValue(code, out aEvent))
            return null;
        return aEvent.audioEvent;
    }
    #endregion
    #region Activate

    /// <summary>
    /// HitEmAll, Passive and None fire nothing here but still set the cooldown, pay the cost and
    /// play the start sound. Aura and SelfSupport fire at the sender's transform, while Area fires
    /// at the sender's current position.
    /// </summary>
    public void Activate() // for NONE
    {
        if (TargetingType != TargetType.None)
        {
            Debug.LogWarning("Wrong method for this skill type (" + Type + "," + TargetingType + ") - NONE targeting only");
            return;
        }
        if (scriptableSkill != null && !scriptableSkill.Activate()) 
            return;
        switch (Type)
        {
            case SkillType.HitEmAll: break;
            case SkillType.Aura:
            case SkillType.SelfSupport:
                            {
                                BulletEffect bullet = EffectManager.ShotBullet(Bullet, sender.Trans, sender, Dmg, this);
                                SetBulletEvents(bullet);
                            }   break;
            case SkillType.Passive:
            case SkillType.None:break;
            case SkillType.Area: {
                    BulletEffect bullet = EffectManager.ShotBullet(Bullet, sender.Position, sender, Dmg, this);
                    SetBulletEvents(bullet);
            }
                break;
            default:
                Debug.LogWarning("Unable to activate skill with type: " + Type + " because usability is not definied!");
                break;
        }
        ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
        SpendSkillCost();
        PlayStartSound();
    }

    /// <summary>
    /// Dispatches by targeting mode; each overload checks the mode again, and the fields of data
    /// that the mode does not use are ignored.
    /// </summary>
    public void Activate(SkillParams data)
    {
        if (TargetingType == TargetType.None)
            Activate();
        else if (TargetingType == TargetType.Entity)
            Activate(data.targetEntity);
        else if (TargetingType == TargetType.Pos)
            Activate(data.targetPosition);
        else if (TargetingType == TargetType.Line)
            Activate(data.startPosition, data.endPosition);
        else if (TargetingType == TargetType.Curve)
            Activate(data.points);
    }

    /// <summary>
    /// Fires only at an enemy target, or at any team for TargetSupport and TargetAny. A null or
    /// same-team target still costs energy and starts the cooldown, and a shot exception is logged
    /// without skipping either.
    /// </summary>
    public void Activate(IEntityControllable target)
    {
        if (TargetingType != TargetType.Entity)
        {
            Debug.LogWarning("Wrong method for this skill type (" + Type + "," + TargetingType + ") - Entity targeting only");
            return;
        }
        LastCastWasRupted = false;
        if(scriptableSkill != null && !scriptableSkill.Activate(target))
        {
            LastCastWasRupted = true;
            return;
        }

        try
        {
            if (target != null)
            {
                if (target.EntityTeam != sender.EntityTeam || Type == SkillType.TargetSupport || Type == SkillType.TargetAny)
                {
                    //cause special entity effect
                    if (CasterEffect != EntitySkillEffect.None)
                        CauseEntityEffect(CasterEffect, sender, target.Position);
                    //bullet cause TargetEffect
                    BulletEffect bullet = EffectManager.ShotBullet(Bullet, target.Trans, sender, Dmg, this);
                    SetBulletEvents(bullet);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Activation skill error: " + ex + "\nFor:" + name, this);
        }
        SpendSkillCost();

        ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
        PlayStartSound();
    }

    /// <summary>
    /// The target is pulled onto walkable ground first, and the scriptable skill then sees the
    /// adjusted position.
    /// </summary>
    public void Activate(Vector3 targetPos)
    {
        if (TargetingType != TargetType.Pos)
        {
            Debug.LogWarning("Wrong method for this skill type (" + Type + "," + TargetingType + ") - Position targeting only");
            return;
        }
        LastCastWasRupted = false;
        Vector3 dir = targetPos - sender.Position;
        // Makes up to 10 attempts, each stepping back toward the sender by a tenth of the original
        // offset. It stops when the nearest graph point lies within sqrt(0.2), about 0.45,
        // horizontally. A target 10 units away moves back 1 unit per attempt and can reach the
        // sender's position at most.
        for (int i = 0; i < 10; i++)
		{
			Vector3 take = AstarPath.active.GetNearest(targetPos).clampedPosition;
			take.y = 0;
			Vector3 clic = targetPos;
			clic.y = 0;
			if ((clic - take).sqrMagnitude > 0.2f)
				targetPos -= dir * 0.1f;
			else break;
		}
        if (scriptableSkill != null && !scriptableSkill.Activate(targetPos)) 
        { LastCastWasRupted = true; return; }
        //cause special entity effect
        if (CasterEffect != EntitySkillEffect.None)
            CauseEntityEffect(CasterEffect, sender, targetPos);
        //bullet cause TargetEffect
        BulletEffect bullet = EffectManager.ShotBullet(Bullet, targetPos, sender, Dmg, this);
        SetBulletEvents(bullet);
        SpendSkillCost();
        ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
        PlayStartSound();
    }

    /// <summary>
    /// Line casts use posToCast, the midpoint flattened to y = 0, and the vector from beg to end.
    /// </summary>
    public void Activate(Vector3 beg, Vector3 end)
    {
        if (TargetingType != TargetType.Line)
        {
            Debug.LogWarning("Wrong method for this skill type (" + Type + "," + TargetingType + ") - Line targeting only");
            return;
        }
        LastCastWasRupted = false;
        Vector3 posToCast = (beg + end) * 0.5f;
        posToCast.y = 0;
        Vector3 targetDir = end - beg;
        if (scriptableSkill != null && !scriptableSkill.Activate(beg, end)) 
        {
            LastCastWasRupted = true; return;
        }
        if (Type == SkillType.Wall)
        { 
            if (!string.IsNullOrEmpty(SpawnUnit))
            {
                // (z, 0, -x) turns the line direction 90 degrees in the ground plane. The spawn is
                // placed at the midpoint facing across the line, with its x scale set to
                // ExplosionRange.
                Vector3 spawnDir = new Vector3(targetDir.z, 0, -targetDir.x);
                Singleton<SpawnManager>.instance.CreateSpawn(this, posToCast, spawnDir + posToCast, new Vector3(ExplosionRange, 1, 1), string.Empty);
            }
            //bullet cause TargetEffect
            BulletEffect bullet = EffectManager.ShotBullet(Bullet, end, sender, Dmg, this);
            SetBulletEvents(bullet);
        }
        else if (Type == SkillType.LineShot || Type == SkillType.LineShotCutTarget || Type == SkillType.FrontShot)
        {
            // The length is clamped to Range but applied from the sender's position, not from beg.
            // With beg (0,0,0), end (0,0,20) and Range 12, the bullet goes to sender.Position +
            // (0,0,12).
            Vector3 trueTarget = end - beg;
            if (Range < trueTarget.magnitude)
                trueTarget = trueTarget.normalized * Range;

            Vector3 clampAdjust = sender.Position + trueTarget;
            if (CasterEffect != EntitySkillEffect.None)
                CauseEntityEffect(CasterEffect, sender, clampAdjust);

            BulletEffect bullet = EffectManager.ShotBullet(Bullet, clampAdjust, sender, Dmg, this);
            SetBulletEvents(bullet);
        }
        else
        {
            Debug.LogWarning("Unkown line cast skill type");
        }
        SpendSkillCost();
        ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
        PlayStartSound();
    }

    /// <summary>
    /// Aims at the last point, so points must hold at least one element.
    /// </summary>
    public void Activate(Vector3[] points)
    {
        if (TargetingType != TargetType.Curve)
        {
            Debug.LogWarning("Wrong method for this skill type (" + Type + "," + TargetingType + ") - Curve targeting only");
            return;
        }
        LastCastWasRupted = false;
        if (scriptableSkill != null && !scriptableSkill.Activate(points)) 
        { LastCastWasRupted = true; return; }
        //cause special entity effect

        if (CasterEffect != EntitySkillEffect.None)
            CauseEntityEffect(CasterEffect, sender, points[points.Length - 1]);
        //bullet cause TargetEffect
        BulletEffect bullet = EffectManager.ShotBullet(Bullet, points[points.Length - 1], sender, Dmg, this);
        SetBulletEvents(bullet);
        // Only TrackingBulletEffect receives the waypoints; for any other bullet the cast yields
        // null, and the resulting exception is swallowed.
        try
        {
            (bullet as TrackingBulletEffect).DefineWaypoints(points);
        }catch{}
        
        SpendSkillCost();
        ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
        PlayStartSound();
    }

    /// <summary>
    /// Only heroes pay, and only on the game master. The five mana-like energy types add ManaCost
    /// to LostMana, Life adds it to LostLife, and other types just log a warning.
    /// </summary>
    void SpendSkillCost()
    {
        if (sender.EntityType == EType.Hero && NetworkManager.IsGameMaster)
        {
            var hero = (IHeroControllable)sender;
            if (hero.SkillEnergyType == EnergyType.Leadership || hero.SkillEnergyType == EnergyType.Mana
                || hero.SkillEnergyType == EnergyType.Rage || hero.SkillEnergyType == EnergyType.Focus || hero.SkillEnergyType == EnergyType.Stamina)
                hero.LostMana += ManaCost;

            else if (hero.SkillEnergyType == EnergyType.Life)
                hero.LostLife += ManaCost;
            else
                Debug.LogWarning("Unsupported cost type");
        }
    }

    #endregion

    /// <summary>
    /// Replaces each {a:b:c} group with the value at index id. "Deals {10:20:30} damage" with id 1
    /// splits into "Deals " and "10:20:30} damage", takes "20", and gives "Deals 20 damage". A
    /// group with too few values throws, and the unchanged string is returned.
    /// </summary>
    public string ParseStringForSelectableValue(string str, int id)
    {
        try
        {
            string[] strs = str.Split('{');
            string ret = strs[0];
            for (int i = 1; i < strs.Length; i++)
            {
                string[] widStr = strs[i].Split('}');
                string[] vals = widStr[0].Split(':');
                if (vals.Length <= id)
                    throw new Exception("Id is bigger than count of selectable values");
                ret += vals[id];
                if (widStr.Length > 1)
                    ret += widStr[1];
            }
            return ret;
        }
        catch (Exception ex)
        {
            Debug.LogWarning(name + " Unable to parse selective: " + str + " for id " + id + "\n" + ex);
            return str;
        }
    }

    #region Bullet Events

    /// <summary>
    /// Each new bullet starts a fresh lastEnemiesHit list. The sound coroutine runs on the
    /// GameManager component, so its lifetime is tied to that object rather than this skill.
    /// </summary>
    void SetBulletEvents(BulletEffect b)
    {
        if (b == null)
        {
            Debug.LogError("Null bullet for events in skill " + name);
            return;
        }
        lastEnemiesHit = new List<IEntityControllable>();
        Singleton<Assets.game.GameManager>.instance.StartCoroutine(PlaySoundOnBulletRelease(b));

        if (onCurrentBulletSpawn != null) onCurrentBulletSpawn(b);
        b.onHit += OnCurrentBulletHit;
        b.onExplode += OnCurrentBulletExplode;
        lastBullet = b;
    }

    /// <summary>
    /// Undoes the subscriptions made in SetBulletEvents and forwards the release to the scriptable
    /// skill.
    /// </summary>
    public void ReleaseBullet(BulletEffect b)
    {
        b.onHit -= OnCurrentBulletHit;
        b.onExplode -= OnCurrentBulletExplode;
        if (lastBullet == b)
            lastBullet = null;
        if (scriptableSkill != null)
            scriptableSkill.ReleaseBullet(b);
    }

    /// <summary>
    /// Polls every 0.02 s while the bullet is sending. Afterwards, if the bullet still exists and
    /// is not pooled, it plays the release sound at the sender's position and the move sound
    /// attached to the bullet's transform.
    /// </summary>
    IEnumerator PlaySoundOnBulletRelease(BulletEffect b)
    {
        AudioEvent aeBMove = GetAudioEvent(SkillAudioEventCode.BulletMove);
        AudioEvent aeBRelease = GetAudioEvent(SkillAudioEventCode.BulletRelease);
        if ((aeBRelease == null && aeBMove == null) || b == null)
            yield break;

        while (b != null && b.IsSending)
            yield return new WaitForSeconds(0.02f);
        if (b != null && b.IsInPool == false)
        {
            if (aeBRelease != null)
                Singleton<AudioManager>.instance.PlaySpecialEvent(sender, aeBRelease, sender.Position);
            if (aeBMove != null)
                Singleton<AudioManager>.instance.PlaySpecialEvent(sender, aeBMove, b.transform);
        }
    }

    /// <summary>
    /// Raises both hit callbacks, records only victims the sender treats as enemies, and plays the
    /// hit sound at the victim.
    /// </summary>
    protected void OnCurrentBulletHit(IEntityControllable victim)
    {
        if (onCurrentBulletHit != null)
            onCurrentBulletHit(victim);
        if (onSkillBulletHit != null)
            onSkillBulletHit(this, lastBullet, victim);
        if (sender.IsEnemy(victim))
            lastEnemiesHit.Add(victim);
        if (hitAudioEvent != null)
        {
            Singleton<AudioManager>.instance.PlaySpecialEvent(sender, hitAudioEvent, victim.Position);
        }
    }

    /// <summary>
    /// The explosion sound is looked up on every explosion instead of being cached like the hit
    /// sound.
    /// </summary>
    protected void OnCurrentBulletExplode(Vector3 pos)
    {
        if (onCurrentBulletExplode != null)
            onCurrentBulletExplode(pos);
        if (onSkillBulletExplode != null)
            onSkillBulletExplode(this, lastBullet, pos);
        AudioEvent aeExplode = GetAudioEvent(SkillAudioEventCode.Explosion);
        if (aeExplode != null)
        {
            Singleton<AudioManager>.instance.PlaySpecialEvent(sender, aeExplode, pos);
        }
    }

    #endregion

    /// <summary>
    /// Adds four slots per stance to the index, so index 1 in stance 2 returns skill 9; stance 0
    /// uses the index as given.
    /// </summary>
    public static Skill GetSkillForHero(int index, IHeroControllable Hero)
    {
        if (Hero == null)
            return null;
         return Hero.Stance == 0 ? Hero.GetSkill(index) : Hero.GetSkill(index + 4*Hero.Stance);
    }

    /// <summary>
    /// Ignores the stance and returns the base slot.
    /// </summary>
    public static Skill GetSkillForHeroTooltip(int index, IHeroControllable Hero)
    {
        if (Hero == null)
            return null;
        return  Hero.GetSkill(index);
    }

    #region Casting effects

    /// <summary>
    /// Slide and Push both slide the entity to pos, and an entity that is not a mover makes the
    /// cast fail silently. Teleport sets the position directly without syncing it, and other
    /// effects do nothing.
    /// </summary>
    public static void CauseEntityEffect(EntitySkillEffect effect, IEntityControllable entity, Vector3 pos)
    {
        switch (effect)
        {
            case EntitySkillEffect.Slide:
            case EntitySkillEffect.Push:
                try {(entity as IMoverControllable).Controller.SlideToPosition(pos);}catch{}
                break;
            case EntitySkillEffect.Teleport:
                entity.PositionNonSync = pos;
                break;
        }
    }

    #endregion

    #region Variables access

    public int MyId
    {
        get
        {
            if (myId == -1)
                myId = sender.FindSkillId(this);
            return myId;
        }
    }

    /// <summary>
    /// Moves one level only; a factor other than ±1 is rejected. Moving up from level 0 skips the
    /// AfterLevelUpgrade deltas, while later steps add or subtract them.
    /// </summary>
    void ChangeLvl(float factor)
    {
        if (factor != -1 && factor != 1)
        {
            Debug.LogWarning("Wrong changeLevel factor");
            return;
        }
        // At MaxLvl only raising the level is refused; lowering a maxed skill still goes through.
        if (lvl == MaxLvl && factor == 1)
            return;
        int prevLvl = lvl;
        lvl += (int)factor;
        // Remaining cooldown is captured before the stats change so it can be restored afterwards.
        float cdLeft = ActivationTime + CoolDown - Singleton<NetworkManager>.instance.ServerTimeInSeconds;//get time left to cooldown
        // An Aura with no work time activates on every level step, up or down, before the upgrade
        // deltas apply.
        if (Type == SkillType.Aura && WorkTime <= 0)
        {
            Activate();
        }
        if (prevLvl != 0) // if not 0 then its from instance - we dont want upgrade from starting lvl to another
        {
            skillData.manaCost += AfterLevelUpgrade.manaCost * factor;
            skillData.coolDown += AfterLevelUpgrade.coolDown * factor;
            skillData.range += AfterLevelUpgrade.range * factor;
            skillData.explosionRange += AfterLevelUpgrade.explosionRange * factor;
            skillData.additionalBullets += (int)(AfterLevelUpgrade.additionalBullets * factor);
            skillData.workTime += AfterLevelUpgrade.workTime * factor;
        }
        // Rebases ActivationTime so the remaining time survives a cooldown change. With 6 s left
        // and a new cooldown of 8, ActivationTime becomes now - 2, and CoolDownLeft is again 8 - 2
        // = 6.
        ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds + cdLeft - CoolDown;
        
        if (passiveSkill != null)
            passiveSkill.Level = lvl;
    }

    /// <summary>
    /// Ignores unchanged values and values above MaxLvl, then steps one level at a time so every
    /// step applies its upgrade. onSkillLevelChange receives the old and requested levels.
    /// </summary>
    public int Level
	{
		get 
		{ 
            return lvl;
        }
		set 
        {
            if (lvl == value || value > MaxLvl) 
                return;
            if (onSkillLevelChange != null)
                onSkillLevelChange(lvl, value, this);
            while (value > lvl)
                ChangeLvl(1);
            while (value < lvl)
                ChangeLvl(-1);
            if (onSkillLevelChanged != null)
                onSkillLevelChanged(lvl, value, this);
        }
	}

	/// <summary>
	/// For heroes with a HeroSender, every write is reported there, including those from
	/// ResetCooldown and ChangeLvl.
	/// </summary>
	public float ActivationTime
	{
		get { return activationTime; }
		set 
		{ 
            activationTime = value;
		    if (sender.EntityType == EType.Hero && (sender as Hero).HeroSender != null)
                (sender as Hero).HeroSender.OnSetSkillActivationTime(this);
		}
	}

	/// <summary>
	/// Hiding only deactivates the object. Showing scales it to rangeScale times (Range + sender
	/// radius), so range 10 and radius 1 give 2.255, and resets its rotation to world-aligned.
	/// </summary>
	public void SetCircleRangeVisibility(bool ON)
	{
		if (Range == 0 || Range == float.PositiveInfinity || rangeCircle == null)
			return;
		rangeCircle.gameObject.SetActive(ON);
        if (ON)
        {
            rangeCircle.transform.localScale = new Vector3(rangeScale * (Range + sender.Radius), 1, rangeScale * (Range + sender.Radius));
            rangeCircle.transform.rotation = Quaternion.identity;
            rangeCircle.enabled = ON;
        }
	}

    #endregion

    #region Passive updates

    /// <summary>
    /// Loops until this skill is destroyed, the sender is gone, or a spawn sender is dead. The wait
    /// is the own CoolDown for Passive skills with a nonzero cooldown, otherwise the sender's
    /// attack interval. Modes other than Entity and Pos go to the parameterless overload, which
    /// acts only for None.
    /// </summary>
    public IEnumerator UpdatePassiveAbility()
    {
        while (this != null && sender != null
            && (sender.EntityType != EType.Spawn || sender.State != EntityState.Dead))
        {
            yield return new WaitForSeconds(Type == SkillType.Passive && CoolDown != 0 ? CoolDown : sender.AttackInterval);

            if (passiveSkill.Level > 0 && Sender.State != EntityState.Dead)
               switch (passiveSkill.TargetingType)
               {
                   case TargetType.Entity: passiveSkill.Activate(sender.AttackTarget);
                       break;
                       case TargetType.Pos: passiveSkill.Activate(sender.Position);
                       break;
                       default : passiveSkill.Activate();
                       break;
               }
        }
    }

    /// <summary>
    /// Same loop shape as UpdatePassiveAbility, but it waits on CoolDown whenever it is nonzero and
    /// activates the scriptable skill only while this skill has a level.
    /// </summary>
    public IEnumerator UpdatePassiveScriptableAbility()
    {
        while (this != null && sender != null && (sender.EntityType != EType.Spawn || sender.State != EntityState.Dead))
        {
            yield return new WaitForSeconds(CoolDown != 0 ? CoolDown : sender.AttackInterval);
            if (Level > 0 && Sender.State != EntityState.Dead)
                scriptableSkill.Activate();
        }
    }
    #endregion


    public delegate void AfterTimeRunFun();
    /// <summary>
    /// The delay runs as a coroutine on this component, and the callback is skipped if the skill
    /// has been destroyed by then.
    /// </summary>
    public void RunFunAfterTime(AfterTimeRunFun fun, float time)
    {
        StartCoroutine(RunFunAfterTimeCoroutine(fun, time));
    }

    IEnumerator RunFunAfterTimeCoroutine(AfterTimeRunFun fun, float time)
    {
        yield return new WaitForSeconds(time);
        if (this != null)
            fun();
    }

    public delegate void AfterTimeRunFunArg(object arg);
    public void RunFunAfterTime(AfterTimeRunFunArg fun, float time, object arg)
    {
        StartCoroutine(RunFunAfterTimeCoroutine(fun, time, arg));
    }

    IEnumerator RunFunAfterTimeCoroutine(AfterTimeRunFunArg fun, float time, object arg)
    {
        yield return new WaitForSeconds(time);
        if (this != null)
            fun(arg);
    }

    #region Skill Effects

    /// <summary>
    /// Result of one ability entry: the interpreted value, the duration (0 for untimed entries) and
    /// the stack size.
    /// </summary>
    public struct IterpretationOut
    {
        public float val;
        public float time;
        public int stackSize;
    }

    /// <summary>
    /// Evaluates every ally or enemy entry that matches getTimed into a dictionary keyed by
    /// BoostType. Two selected entries with the same BoostType make Dictionary.Add throw to the
    /// caller.
    /// </summary>
    Dictionary<BoostType, IterpretationOut> CalcAllAbilities(bool ally, bool getTimed)
    {
        Dictionary<BoostType, IterpretationOut> abilitiesVals = new Dictionary<BoostType, IterpretationOut>();
        if (skillData == null)
            return abilitiesVals;

        var ae = skillData.allyAbilityEffect;
        if (!ally)
            ae = skillData.enemyAbilityEffect;
        
        if (ae == null)
            return abilitiesVals;
        BoostType interpreted = BoostType.None;
        string timeStr = string.Empty, valStr = string.Empty;

        for (int i = 0; i < ae.Length; i++)
        {
            SplitAbilityString(ae[i].value, ref interpreted, ref timeStr, ref valStr);
            // && binds tighter than ||, so an entry is skipped when timed entries are wanted and
            // it has no time, or untimed ones are wanted and it has one.
            if (getTimed && timeStr.Length == 0 || !getTimed && timeStr.Length > 0) continue;
            IterpretationOut tmp;
            if (timeStr.Length > 0)
                tmp.time = SkillManager.Interpreter.Calculate(timeStr, interpreterData);
            else
                tmp.time = 0;
            tmp.stackSize = ae[i].stackSize;
            tmp.val = SkillManager.Interpreter.Calculate(valStr, interpreterData);
            abilitiesVals.Add(interpreted, tmp);
        }

        return abilitiesVals;
    }

    /// <summary>
    /// Returns the first entry matching the type and timed-ness, with interp zeroed beforehand; it
    /// returns false when the list is null or nothing matches.
    /// </summary>
    bool TryFindAndCalcAbility(out IterpretationOut interp, BoostType bType, bool ally, bool getTimed)
    {
        interp = new IterpretationOut();
        var ae = skillData.allyAbilityEffect;
        if (!ally)
            ae = skillData.enemyAbilityEffect;

        BoostType interpreted = BoostType.None;
        string timeStr = string.Empty, valStr = string.Empty;

        if (ae == null)
            return false;
        for (int i = 0; i < ae.Length; i++)
        {
            SplitAbilityString(ae[i].value, ref interpreted, ref timeStr, ref valStr);
            if (getTimed && timeStr.Length == 0 || (!getTimed && timeStr.Length > 0) || interpreted != bType) continue;
            
            interp.stackSize = ae[i].stackSize;
            interp.val = SkillManager.Interpreter.Calculate(valStr, interpreterData);
            if (timeStr.Length > 0)
                interp.time = SkillManager.Interpreter.Calculate(timeStr, interpreterData);
            else
                interp.time = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Parses "Type(time)=value". "HPChange(5)=-20" gives HPChange, "5" and "-20", and without
    /// parentheses timeStr is empty. The enum name must match exactly. On failure the error is
    /// logged and the ref arguments keep their previous contents.
    /// </summary>
    void SplitAbilityString(string toSplit, ref BoostType interpreted, ref string timeStr, ref string valStr)
    {
        try
        {
            string[] tmpStrs = toSplit.Split('='); // hp=8(2+(heh)) 
            string[] tmpTypes = tmpStrs[0].Split('(');// hp 8(2+(heh))
            interpreted = (BoostType)Enum.Parse(typeof(BoostType), tmpTypes[0]);
            if (tmpTypes.Length > 1)
                timeStr = tmpTypes[1].Split(')')[0];
            else timeStr = string.Empty;
            valStr = tmpStrs[1];
        }
        catch (Exception e)
        {
            Debug.LogError("Unable to parse skill ability from " + toSplit + "\n" + e);
        }
    }

    /// <summary>
    /// Builds one boost per timed entry, turning HPChange into LifeRegen, using a stack size of at
    /// least 1, attributing it to TrueSender, and giving it the id NameHashCode plus the boost type
    /// value.
    /// </summary>
    List<EntityBoost> GetBoosts(bool ally)
    {
        List<EntityBoost> boosts = new List<EntityBoost>();
        var interps = CalcAllAbilities(ally, true);
        foreach (var kvp in interps)
        {
            var interpeted = kvp.Key;
            var res = kvp.Value;
            if (kvp.Key == BoostType.HPChange)
                interpeted = BoostType.LifeRegen;
            int stackSize = 1;
            if (res.stackSize > 1) stackSize = res.stackSize;
            EntityBoost b = new EntityBoost(res.val, ally, interpeted, res.time, TrueSender, this, string.Empty, NameHashCode + (int)interpeted, stackSize);
            boosts.Add(b);
        }
        return boosts;
    }


    /// <summary>
    /// Recomputed through the interpreter on every access.
    /// </summary>
    public List<EntityBoost> AllyBoosts { get { return GetBoosts(true); } }
    public List<EntityBoost> EnemyBoosts { get { return GetBoosts(false); } }

    #endregion
    #region Skill Data Access

    public BulletEffect Bullet
    {
        get
        {
            if (skillDataPackage && skillDataPackage.bullets != null && skillDataPackage.bullets.Length > 0)
                return skillDataPackage.bullets[0];
            return null;
        }
    }

    public BulletEffect[] Bullets
    {
        get { return skillDataPackage.bullets; }
    }

    public StackEffect[] StackEffects
    {
        get { return skillDataPackage.stacks;}
    }

    public Transform[] FXEffects
    {
        get { return skillDataPackage.effects; }
    }

    public Transform[] Morphs
    {
        get { return skillDataPackage.morphs; }
    }

    /// <summary>
    /// The base cooldown is reduced by the owner's fraction, so 10 s with a reduction of 0.25 gives
    /// 7.5 s.
    /// </summary>
    public float CoolDown
    {
        get { return skillData.coolDown * (1 - TrueSender.CooldownReduction); }
    }

    /// <summary>
    /// Changes the base value, before cooldown reduction is applied.
    /// </summary>
    public void ChangeCoolDown(float valueToAdd)
    {
        skillData.coolDown += valueToAdd;
    }

    public float CastTime
    {
        // Floored at 0.01, so a zero or negative cast time still reports a small positive value.
        get { return Mathf.Max(skillData.castTime, 0.01f); }
        set { skillData.castTime = value; }
    }

    public float CoolDownLeft
    {
        // Negative once the skill is off cooldown; for example, cooldown 8 activated 10 s ago
        // gives -2.
        get { return CoolDown - (Singleton<NetworkManager>.instance.ServerTimeInSeconds - ActivationTime); }
    }

    /// <summary>
    /// Builds tooltip text from the localized description. It picks the level's selectable values
    /// (level 0 uses the first), fills the fixed placeholders, and replaces boost tokens such as
    /// [enemyliferegen]. Each &lt;expr&gt; is replaced with the interpreter's result.
    /// </summary>
    public string Description
	{
		get 
		{
            string des = skillData.LocalizedDescription;
            des = ParseStringForSelectableValue(des, Level == 0 ? 0 : Level - 1);
			des = des.Replace("[dmg]", Dmg.ToString());
            des = des.Replace("[heal]", Heal.ToString());
            des = des.Replace("[range]", Range.ToString());
            des = des.Replace("[explosionrange]", ExplosionRange.ToString());
            des = des.Replace("[manacost]", ManaCost.ToString());
            des = des.Replace("[worktime]", WorkTime.ToString());
            for (int i = 0; i < 3; i++)
            {
                des = des.Replace("[cust" + i + "]", GetCustomizationValue(i).ToString());
                des = des.Replace("[pcust" + i + "]", (1f + GetCustomizationValue(i)).ToString());
            }

            var boosts = EnemyBoosts;
            foreach (var b in boosts)
            {
                if(b.type == BoostType.LifeRegen)
                {
                    // The lifedegen tokens appear only for negative regen and show it as a
                    // positive number.
                    if (!b.isPositive)
                        des = des.Replace("[enemylifedegen]", (-b.val).ToString());
                    des = des.Replace("[enemyhpchange]", b.val.ToString());
                }
                des = des.Replace("[enemy" + b.type.ToString().ToLower() + "]", b.val.ToString());
            }

            boosts = AllyBoosts;
            foreach (var b in boosts)
            {
                if (b.type == BoostType.LifeRegen)
                {
                    if (!b.isPositive)
                        des = des.Replace("[allylifedegen]", (-b.val).ToString());
                    des = des.Replace("[allyhpchange]", b.val.ToString());
                }
                des = des.Replace("[ally" + b.type.ToString().ToLower() + "]", b.val.ToString());
            }

            
            // A segment without exactly one '>' is put back with its '<' and left unevaluated.
            string[] strs = des.Split('<');
            des = strs[0];
            for (int i = 1; i < strs.Length; i++)
            {
                string[] parsing = strs[i].Split('>');
                if (parsing.Length != 2)
                {
                    des += "<" + strs[i];
                    continue;
                }
                des += SkillManager.Interpreter.Calculate(parsing[0], interpreterData);
                des += parsing[1];
            }
            return des;
        }
	}

    #region Temporal Additions

    /// <summary>
    /// Reads the hero's stored byte for this skill slot and scales the customization value by (byte
    /// - 2). A byte of 4 with value 0.1 gives 0.2, and a byte of 2 gives 0. Errors, including a
    /// non-hero sender, are logged and return 0.
    /// </summary>
    public float GetCustomizationValue(int valueId)
    {
        try{
            byte customValue = 2;
            var hero = sender as IHeroControllable;
            if (hero.HeroProfileParams.skillCustomizations.Length <= MyId)
            {
                Debug.LogWarning("Unable to find HeroProfileParams.skillCustomizations data for skill " + name);
                return 0;
            }
                
            switch (valueId)
            {
                case 0: customValue = hero.HeroProfileParams.skillCustomizations[MyId].first; break;
                case 1: customValue = hero.HeroProfileParams.skillCustomizations[MyId].second; break;
                case 2: customValue = hero.HeroProfileParams.skillCustomizations[MyId].third; break;
                default : Debug.LogError("Unknown valueId " + valueId);break;
            }

            float tmpCalc = customValue - 2; 
            
            return CustomizationData[valueId].value * tmpCalc;
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }
        return 0;
    }
    #endregion

    public string GetScriptableValue(SkillDescriptionStatisticType type)
    {
        ScriptableSkillStatistic stat = skillData.FindScriptableStatistic(type);
        // Returns "0" when the statistic is absent.
        return stat != null ? stat.Values : "0";
    }

    public string GetScriptableValue(int id)
    {
        return skillData.ScriptableSkillStats[id].Values;
    }

    public Texture2D Icon
    {
        get
        {
            if (skillDataPackage)
                return skillDataPackage.icon;
            return null;
        }
    }

	public float ManaCost
	{
		get { return skillData.manaCost; }
        set { skillData.manaCost = value; }
	}

	public float Range
	{
		get { return skillData.range; }
        set { skillData.range = value; }
	}

	public float WorkTime
	{
		get { return skillData.workTime; }
        set { skillData.workTime = value; }
	}

	public float ExplosionRange
	{
		get { return skillData.explosionRange; }
        set { skillData.explosionRange = value; }
	}

	public float SecondaryRange
	{
		get { return skillData.secondaryRange; }
	}

	public int AdditionalBullets
	{
		get { return skillData.additionalBullets; }
	}

	public string SkillName
	{
		get { return skillData.skillName; }
	}

	public string LocalizedSkillName
    {
        get { return skillData.LocalizedSkillName; }
    }

    public SkillType Type
	{
		get { return skillData.type; }
	}

	public SkillData.AfterLevelUpgrade AfterLevelUpgrade
	{
		get { return skillData.afterLevelUpgrade; }
	}

	public IAttackerControllable Sender
	{
		get { return sender; }
	}

    public IAttackerControllable TrueSender
    {
        get { return trueSender; }
        set { trueSender = value; }
    }

	public string SpawnUnit
	{
		get { return skillData.spawnUnit; }
	}

    public string[] UsedSpawns
    {
        get { return skillData.usedSpawns; }
    }

	public EntitySkillEffect CasterEffect
	{
		get { return skillData.casterEffect; }
	}

	public EntitySkillEffect TargetEffect
	{
		get { return skillData.targetEffect; }
	}

	public float AbilityScale
	{
		get { return skillData.abilityScale; }
	}

    public AbilityCalculator.InterpretationData InterpreterData
    {
        get { return interpreterData; }
    }

    public int NameHashCode
    {
        get { return nameHashCode; }
    }

    public bool CanBeCastedInRun
    {
        get { return skillData.canBeCastedInRun; }
    }

    int globalId;

    /// <summary>
    /// Setting the id also registers this skill with SkillManager under it.
    /// </summary>
    public int GlobalId
    {
        get { return globalId; }
        set
        {
            globalId = value;
            Singleton<SkillManager>.instance.SetupSkillForGlobalId(globalId, this);
        }
    }

    public bool IsCastLocking
    {
        get
        {
            // Returns true only while the latest bullet exists and reports that it locks casting.
            if (lastBullet == null) return false;
            return lastBullet.IsLockingCast;
        }
    }

    public BehaviourAfterCast AfterCastBehaviour
    {
        get { return skillData.behaviourAfterCast; }
    }

    /// <summary>
    /// Null until the first bullet is set; it collects enemies hit by the latest bullet only.
    /// </summary>
    List<IEntityControllable> lastEnemiesHit;

    public List<IEntityControllable> LastEnemiesHit
    {
        get { return lastEnemiesHit; }
    }

    bool locallyLocked;

    public bool LocallyLocked
    {
        get { return locallyLocked; }
        set { locallyLocked = value; }
    }

    public ScriptableSkill ScriptableSkill { get { return scriptableSkill; } }

    public Dictionary<int, object> ScriptableData
    {
        get
        {
            // Created lazily on first read through the setter.
            if (scriptableData == null) ScriptableData = new Dictionary<int, object>();
            return scriptableData;
        }
        set { scriptableData = value; }
    }

    public SkillCustomizationData[] CustomizationData
    {
        get { return skillData.customization; }
    }

	/// <summary>
	/// Heroes not using their ultimate skill get 4. Otherwise a slot with MyId % 4 == 2 gets 2, so
	/// MyId 6 gives 2; every other slot, including -1, gets 4.
	/// </summary>
	public int MaxLvl
    {
        get
        {
            if (sender.EntityType == EType.Hero && (sender as IHeroControllable).NotUsingUltimateSkill)
                return 4;
            if (MyId%4 == 2) return 2;
            return 4;
        }
    }

    #endregion

    #region Skill Tooltip description

    public string ToString(List<int> custValues = null)
    {
        return skillData.ToString(OutGameDisplayType.Tooltip, interpreterData, null, custValues);
    }

    #endregion

    public bool StartsFromEndOfRange { get {return skillData.startsFromEndOfRange; } }
    /// <summary>
    /// True once the sender has reported an id for this skill.
    /// </summary>
    public bool IsBasicSkill { get { return !(MyId == -1); } }
    /// <summary>
    /// Set when the scriptable skill vetoes a targeted cast, and reset at the start of each
    /// targeted Activate.
    /// </summary>
    public bool LastCastWasRupted { get; private set; }
}
