/*
 * Runs a player-controlled hero on top of the generic mover: mana and rage energy, up to four
 * skills per stance, consumable and equipment inventories, a wallet, kill and assist rewards,
 * teleports, stances and thief mode. Setup has to go Awake, then Initialize, then PostInitialize.
 * Initialize folds the boots, belt and gloves bonuses into the init values before the base class
 * runs, builds the inventories and creates the stat preferences. PostInitialize builds the skill
 * array and raises the hero to the start level. Stats are reached through one getter array indexed
 * by StatisticType, and every preference change ends by rebuilding all item-derived stat values
 * from that array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets._Common;
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable.Hero;
using Assets._Controllable._EntityPreferences;
using Assets._Inventory;
using Assets._Inventory.New;
using Assets._Manager;
using Assets._Mutagens.New;
using Assets._Network;
using Assets._Network.Codes;
using Assets._Network.Sender;
using Assets._Network.Sender.NewInventory;
using Assets._OutGame;
using Assets._Shop;
using Assets._Skins;
using Assets._Controller;
using Assets._Controller.Dispatcher;
using Assets._Client;


public partial class Hero : Mover,
                    IAttackerControllable,
                    IEntityControllable,
                    IMoverControllable,
                    IHeroControllable,
                    IHeroInspectable
{
    #region Fields
    public Color playerColor;
    public Transform teleportPrefab;
    public Transform postTeleportPrefab;

    /// <summary>
    /// Mana pool. For rage heroes the whole pool is marked as lost at spawn and again after
    /// respawn, so rage starts empty.
    /// </summary>
    private LifeManaPreference mana;
    private SimplePreference manaRegen;
    /// <summary>
    /// Silence is active whenever this preference's full value is non-zero, which happens when a
    /// Silenced boost is added.
    /// </summary>
    private SimplePreference silencePref;
    private SimplePreference abilityPower;
    /// <summary>
    /// Four base skills, then one block of four per entry in the stance arrays. A stance skill that
    /// matches its base skill shares the same instance.
    /// </summary>
    private Skill[] skills;
    private Assets._Inventory.New.Inventory _inventory;
    private Assets._Inventory.HeroItemPreferences heroItemPreferences;
    private HeroParams heroProfileParams;
    private Score score;
    private HeroStyle style;
    /// <summary>
    /// Zero means no teleport is running, which makes TeleportTimeLeft return infinity.
    /// </summary>
    private float teleportBeginTime;
    private Vector3 teleportPos;
    private Transform teleportObject;
    private Skill skillToCast;
    private float lastCastTime;
    /// <summary>
    /// One entry per attacker who dealt more than one point of damage. An entry is pruned once it
    /// is older than 8000 SyncTools.Time units, but only while a new hit is being processed.
    /// </summary>
    private List<HitInfo> hitList;
    private HeroInitValues initVals;
    private int usedSkillPoints;
    /// <summary>
    /// Time of the last hero kill. The short-time kill counter resets once this is more than ten
    /// seconds old.
    /// </summary>
    private float lastKillUpdate;
    /// <summary>
    /// Hero kills made in quick succession. A value of 2 earns the double-kill bonus, and anything
    /// above 2 earns the triple-kill bonus.
    /// </summary>
    private int killTimeCounter;
    /// <summary>
    /// Last victim rewarded. The same victim reported again within five seconds yields
    /// KillState.None, so a single death is not rewarded twice.
    /// </summary>
    private IEntityControllable lastVictim;
    private float lastKillTime;
    private EntityPath pathFinding;
    private Vector3 lastLineBeg;
    private Vector3 lastLineEnd;
    private Vector3[] lastPoints;
    private int stance;
    /// <summary>
    /// Set when a None-type boost named "Enemy intel" arrives. It is cleared when that boost's
    /// deactivation time passes or when the hero dies.
    /// </summary>
    private bool thiefMode;
    private float lastThiefModeUp;
    private EntityBoost thiefBoost;
    private float lastVoiceMessageTime;
    protected HeroVisual heroVisual;
    private Assets._Inventory.New.IItem _itemToRemove;
    private int _slotIndexToRemove;
    private SkillParams _skillParamsToRemove;
    public HeroSender HeroSender;
    /// <summary>
    /// Flat per-level stats from boots, belt and gloves. They are also summed into
    /// initVals.afterLvlBoost, so they grow the hero on every level.
    /// </summary>
    private Statistics _itemsPerLevelStats;
    /// <summary>
    /// Percentage per-level stats, re-applied as base value × percentage × level each time item
    /// stats are rebuilt.
    /// </summary>
    private Statistics _itemsPerLevelPercentageStats;
    private Statistics _itemsStats;
    private Statistics _itemsPercentageStats;
    private int _killsInRow;
    private Skill _skillInQueue;
    private IBaseItem _itemInQueue;
    private int slashScreenCount;
    /// <summary>
    /// Teleport channel length in seconds. It holds 3 until StartTeleport overwrites it with the
    /// requested time.
    /// </summary>
    private float teleportCastTime = 3;
    #endregion Fields

    #region Events
    public event OnGoldDrop onGetGoldFromEnemy;
    public event OnStanceChange onStanceChange;
    public event OnStanceChange onStanceChanged;
    public event Action<IHeroControllable, EntityState> onTeleportStart;
    public event Action<IHeroControllable> onTeleportCancel;
    public event Action<IHeroControllable> onTeleportBlink;
    public event Action<IHeroControllable> onTeleportBlinked;
    public event Action<IHeroControllable> onCastStart;
    public event Action<IHeroControllable> onVoiceRecieve;
    public event Action<Hero, Skill> onSkillUse;
    public event Action<Hero, Assets._Inventory.New.Item> onItemUsed;
    public event Action<Hero, Assets._Inventory.New.Item> onItemRemoved;
    public event Action<Hero, Assets._Inventory.New.Item> onBombUsed;
    public event Action<Hero, Assets._Inventory.New.Item> onPotionUsed;
    #endregion Events

    #region Get
    /// <summary>
    /// Gives inspectors the same lazily built getter array that the stat code uses, so it is
    /// indexed by StatisticType and has null slots.
    /// </summary>
    Func<SimplePreference>[] IHeroInspectable.GetStats()
    {
        return StatsGetter;
    }
    #endregion Get
    #region Teleport delegates
    public void FireOnTeleportBlinkEvent()
    {
        if (onTeleportBlink != null)
        {
            onTeleportBlink(this);
        }
    }

    public void FireOnTeleportBlinkedEvent()
    {
        // Trails are reset before listeners run, so the renderer does not draw a trail across the
        // blink distance.
        mainRendererComponent.ResetTrails();

        if (onTeleportBlinked != null)
        {
            onTeleportBlinked(this);
        }
    }

    #endregion Teleport delegates
    #region Init
    /// <summary>
    /// The wallet is created here, before Initialize, from the inventory settings' starting cash
    /// and its increase value.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        EntityType = EType.Hero;

        animationController = GetComponent<Assets._Animations.AbstractAnimationController>();
        pathFinding = GetComponent<EntityPath>();
        Wallet = new Wallet(InventorySettings.currentInstance.cash, (int) InventorySettings.currentInstance.cashIncrease);
    }

    /// <summary>
    /// A missing potion or bomb id becomes an empty Id rather than a null. Any exception is only
    /// logged, which can leave the preferences partly filled.
    /// </summary>
    private void InitializeHeroItemPreferences(HeroParams heroParams)
    {
        try
        {
            heroItemPreferences = new HeroItemPreferences();
            HeroItemPreferences.AddItem(ShopCategory.Potions, new Id(heroParams.potion.IsEmptyOrNull() ? string.Empty : heroParams.potion));
            HeroItemPreferences.AddItem(ShopCategory.Bombs, new Id(heroParams.bomb.IsEmptyOrNull() ? string.Empty : heroParams.bomb));          
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    /// <summary>
    /// Has to run after InitializeHeroItemPreferences, because the consumable slots are generated
    /// from HeroItemPreferences. Both inventories route stat changes to OnPreferenceChange.
    /// </summary>
    private void InitializeInventories()
    {
        ConsumableInventory = new ConsumableInventory(this, InventorySettings.currentInstance.maxConsumableItemCount)
        {
            OnInventoryStatChanged = OnPreferenceChange,
            Slots = ShopManager.instance.GenerateBindedItemSlots(HeroItemPreferences, this),
            _owner = this
        };

        Inventory = new Assets._Inventory.New.Inventory(this, InventorySettings.currentInstance.maxItemCount)
        {
            OnInventoryStatChanged = OnPreferenceChange,
            _owner = this
        };
    }

    /// <summary>
    /// The cast throws unless the init values are HeroInitValues.
    /// </summary>
    public override void Initialize(IEntityController controller, EntityInitValues iniValues, Team team, int entityId)
    {
        initVals = (HeroInitValues)iniValues;

        // This runs before base.Initialize because it writes initVals.afterLvlBoost (item
        // per-level stats plus level-up stats), and base.Initialize receives the same init values
        // object.
        InitBootsBeltGlovesStats();
        base.Initialize(controller, iniValues, team, entityId);

        InitializeHeroItemPreferences(initVals.SkinParams);
        InitializeInventories();

        hitList = new List<HitInfo>();
        heroProfileParams = initVals.SkinParams;
        style = initVals.style;

        // The skin is marked unloaded before SetSkin is asked for the skin, armor and weapon.
        SkinLoaded = false;
        SkinManager.SetSkin(this, initVals.skinName, initVals.SkinParams.armor, initVals.SkinParams.weapon);
        
        mana = new LifeManaPreference(initVals.maxMana);
        manaRegen = new SimplePreference(initVals.manaRegen);
        silencePref = new SimplePreference(0);
        abilityPower = new SimplePreference(initVals.abilityPower);

        // Melee heroes take their attack range floor from the init values. Ranged heroes get a
        // fixed floor of 1.5.
        attackRange.downLimit = initVals.fightStyle == HeroFightStyle.Meele ? initVals.attackRange : 1.5f;

        if (SkillEnergyType == EnergyType.Rage)
        {
            // Rage heroes begin with the whole pool lost, so they start with no energy and must
            // build it up.
            LostMana = MaxMana;
        }

        UpdateRendering();

        score = new Score();
        transform.parent = PlayerManager.HeroContainer;
    }

    /// <summary>
    /// Initializing shoes, belt, gloves stats, because they are not inventory items.
    /// </summary>
    private void InitBootsBeltGlovesStats()
    {
        _itemsPerLevelStats = GetBootsBeltGlovesStats(initVals.SkinParams);
        initVals.afterLvlBoost = Assets._Common.Statistics.SumStats(_itemsPerLevelStats, initVals.LevelUpHeroStats, true).ToPreferenceBoost();
        
        _itemsPerLevelPercentageStats = GetBootsBeltGlovesStats(initVals.SkinParams, true);
        _itemsStats = GetBootsBeltGlovesStats(initVals.SkinParams, false, true);
        _itemsPercentageStats = GetBootsBeltGlovesStats(initVals.SkinParams, true, true);
    }

    /// <summary>
    /// Rebuilds every ItemsValue from scratch: it clears them all, then adds per-level percentages,
    /// flat values and flat percentages. Life and mana scale from MaxBaseValue, and other stats
    /// scale from BaseValue. For example, a 0.02 per-level health bonus on a 500 max base at level
    /// 3 adds 500 × 0.02 × 3 = 30. This is registered as a level-up delegate and also called from
    /// OnPreferenceChange.
    /// </summary>
    private void OnLevelUp_AddPercentageAdfixStats(IEntityControllable entity)
    {
        // Without this clear, each level-up would stack the previous level's bonus on top of the
        // new one.
        ClearItemsStats();

        foreach (Statistic statistic in _itemsPerLevelPercentageStats.Stats)
        {
            SimplePreference pref = GetStat(statistic.Type);
            var life = pref as LifeManaPreference;
            if (life != null)
            {
                life.ItemsValue += life.MaxBaseValue * statistic.Value * entity.Lvl;
            }
            else
            {
                pref.ItemsValue += pref.BaseValue * statistic.Value * entity.Lvl;
            }
        }

        // Flat values are added as they are, with no level factor.
        foreach (Statistic statistic in _itemsStats.Stats)
        {
            SimplePreference pref = GetStat(statistic.Type);
            var life = pref as LifeManaPreference;
            if (life != null)
            {
                life.ItemsValue += statistic.Value;
            }
            else
            {
                pref.ItemsValue += statistic.Value;
            }
        }

        // Flat percentages scale with the base value but not with the level. For example, 0.1 on a
        // 200 base adds 20.
        foreach (Statistic statistic in _itemsPercentageStats.Stats)
        {
            SimplePreference pref = GetStat(statistic.Type);
            var life = pref as LifeManaPreference;
            if (life != null)
            {
                life.ItemsValue += life.MaxBaseValue * statistic.Value;
            }
            else
            {
                pref.ItemsValue += pref.BaseValue * statistic.Value;
            }
        }

    }

    /// <summary>
    /// The two flags pick one of four stat kinds. (false, false) gives flat per-level, (true,
    /// false) gives percentage per-level, (false, true) gives flat, and (true, true) gives flat
    /// percentage. Slots whose item description is null are skipped.
    /// </summary>
    private Statistics GetBootsBeltGlovesStats(HeroParams heroProfileParams, bool getPercentageStats = false, bool getFlatStats = false)
    {
        Statistics first = GetOutGameInventoryItemStats(heroProfileParams.boots, getPercentageStats, getFlatStats);
        Statistics second = GetOutGameInventoryItemStats(heroProfileParams.belt, getPercentageStats, getFlatStats);
        Statistics third = GetOutGameInventoryItemStats(heroProfileParams.gloves, getPercentageStats, getFlatStats);

        Statistics output = new Statistics().Initialize();

        if (first != null)
        {
            output = Assets._Common.Statistics.SumStats(output, first, true);
        }

        if (second != null)
        {
            output = Assets._Common.Statistics.SumStats(output, second, true);
        }

        if (third != null)
        {
            output = Assets._Common.Statistics.SumStats(output, third, true);
        }

        return output;
    }

    /// <summary>
    /// Looks up the modifier by id and returns it only when both its percentage flag and its flat
    /// flag match the requested kind. Otherwise it returns null. Legendary items multiply the
    /// value, so 0.05 with a 1.5 rarity multiplier becomes 0.075.
    /// </summary>
    private static Statistic GetOutGameInventoryItemAdfixStat(string adfixName, bool getPercentageStats = false, bool multiplyLegendary = false, bool getFlatStats = false)
    {
        if (adfixName == null)
        {
            return null;
        }

        var adfix = InitDataManager.instance.OutGameEquipmentItemModifiers.FirstOrDefault(fix => fix.ModifierDefId.Equals(adfixName));

        if (adfix != null && adfix.IsPercentageValue == getPercentageStats && adfix.IsFlatValue == getFlatStats)
        {
            float legendaryMultiplier = multiplyLegendary ? InitDataManager.instance.itemRarityStatsMultiplier : 1f;
            // The statistic is always built from the modifier's PerLevelStatistic type and value,
            // whichever kind was requested.
            return new Statistic(adfix.PerLevelStatistic.Type, adfix.PerLevelStatistic.Value * legendaryMultiplier, adfix.PerLevelStatistic.Unique, adfix.IsPercentageValue, false);
        }

        return null;
    }

    /// <summary>
    /// Collects one equipped item's statistics of the requested kind, followed by its first two
    /// prefixes and its suffix. Modifiers are added even when the base item id is not found.
    /// </summary>
    private static Statistics GetOutGameInventoryItemStats(HeroParams.StatItem statItem, bool getPercentageStats = false, bool getFlatStats = false)
    {
        if (statItem == null)
        {
            return null;
        }

        // Matches the equipped item against the out-of-game item definitions by DefId. If no
        // definition matches, only the modifiers contribute.
        EquipmentItem item = InitDataManager.instance.OutGameInventoryItems.FirstOrDefault(item1 => item1.DefId.Equals(statItem.item));
        Statistics output = new Statistics().Initialize();

        if (item != null)
        {
            foreach (Statistic stat in item.Statistics.Stats)
            {
                if (stat != null && stat.GivesPercent == getPercentageStats && stat.IsFlatValue == getFlatStats)
                {
                    output.AddStat(stat, true);
                }
            }
        }
        if (output == null)
        {
            return null;
        }

        // ElementAtOrDefault yields null when there are fewer than two prefixes, so the modifier
        // lookup returns null for a missing prefix.
        output.AddStat(GetOutGameInventoryItemAdfixStat(statItem.prefixes.ElementAtOrDefault(0), getPercentageStats, statItem.isLegendary, getFlatStats), true);
        output.AddStat(GetOutGameInventoryItemAdfixStat(statItem.prefixes.ElementAtOrDefault(1), getPercentageStats, statItem.isLegendary, getFlatStats), true);
        output.AddStat(GetOutGameInventoryItemAdfixStat(statItem.suffix, getPercentageStats, statItem.isLegendary, getFlatStats), true);

        return output;
    }

    /// <summary>
    /// Item's stats per lvl are added to stats at every lvl increment.
    /// That's why we have to clear items stats before every lvl up.
    /// </summary>
    private void ClearItemsStats()
    {
        // Null getters belong to StatisticType values that have no hero preference, so they are
        // skipped.
        foreach (var getter in StatsGetter)
        {
            if (getter != null)
            {
                getter().ItemsValue = 0;
            }
        }
    }

    /// <summary>
    /// Calls the getter stored at the stat type's index. A type with no entry in the array has a
    /// null slot, and calling it throws.
    /// </summary>
    private SimplePreference GetStat(StatisticType s)
    {
        return StatsGetter[(int) s]();
    }

    /// <summary>
    /// Built once on first use. The 20 slots are indexed by the StatisticType value, and 17 of them
    /// are filled. Each entry is a lambda, so it reads the field as it is when called rather than
    /// when the array is built.
    /// </summary>
    private Func<SimplePreference>[] StatsGetter
    {
        get
        {
            if (_statsGetter == null)
            {
                _statsGetter = new Func<SimplePreference>[20];

                _statsGetter[(int) StatisticType.AbilityPower] = () => abilityPower;
                _statsGetter[(int) StatisticType.Armor] = () => armor;
                _statsGetter[(int) StatisticType.AttackRange] = () => attackRange;
                _statsGetter[(int) StatisticType.AttackSpeed] = () => attackSpeed;
                _statsGetter[(int) StatisticType.ChanceToBeSeen] = () => chanceToBeSeen;
                _statsGetter[(int) StatisticType.CooldownReduction] = () => cooldownReduction;
                _statsGetter[(int) StatisticType.Damage] = () => attackDmg;
                _statsGetter[(int) StatisticType.Distortion] = () => distortion;
                _statsGetter[(int) StatisticType.Expertise] = () => expertise;
                _statsGetter[(int) StatisticType.Health] = () => life;
                _statsGetter[(int) StatisticType.HealthRegen] = () => lifeRegen;
                _statsGetter[(int) StatisticType.MagicResist] = () => magicResistance;
                _statsGetter[(int) StatisticType.Mana] = () => mana;
                _statsGetter[(int) StatisticType.ManaRegen] = () => manaRegen;
                _statsGetter[(int) StatisticType.MovementSpeed] = () => moveSpeed;
                _statsGetter[(int) StatisticType.Vampirism] = () => vampirism;
                _statsGetter[(int) StatisticType.VisibilityRange] = () => visibilityRange;
            }

            return _statsGetter;
        }
    }

    Func<SimplePreference>[] _statsGetter; 
    #endregion Init

    #region Visuals
    protected override void InitVisuals(EntityInitValues initValues)
    {
        // Adds a HeroVisual if the object has none, initializes it with the init values, and keeps
        // a typed reference in heroVisual.
        entityVisual = this.AddComponentIfMissing<HeroVisual>().Initialize(this, initValues);
        heroVisual = (HeroVisual)entityVisual;
        moverVisual = moverVisual;
        attackerVisual = attackerVisual;
    }
    #endregion Visuals

    #region Unity Methods
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only the consumable inventory's stat-change handler is detached here.
        if (ConsumableInventory != null)
        {
            if (ConsumableInventory.OnInventoryStatChanged != null)
            {
                ConsumableInventory.OnInventoryStatChanged -= OnPreferenceChange;
            }
        }
    }
    #endregion Unity Methods

    #region Init
    public override void PostInitialize()
    {
        // This only logs. Execution continues into base.PostInitialize even when Initialize was
        // never called.
        if (!Inited)
        {
            Debug.LogError("First you have to initialize this entity!");
        }

        base.PostInitialize();
        
        // Registered before the start-level loop below, so the levels gained there already rebuild
        // the item stats.
        AddOnLevelUpDelegate(OnLevelUp_AddPercentageAdfixStats);

        int[] ints = null;
        // When skills already exist, this is a repeat call. Their levels are saved by index and
        // their objects destroyed, and the saved levels are copied back onto the new array below.
        // This requires the new array to have the same layout.
        if (skills != null)
        {
            ints = new int[skills.Length];
            for (int i = 0; i < skills.Length; i++)
            {
                ints[i] = skills[i].Level;
                Destroy(skills[i].gameObject);
            }
        }

        var skillsList = new List<Skill>
                         {
                             SkillManager.CreateSkill(initVals.skill1, (IAttackerControllable) controller.Entity), 
                             SkillManager.CreateSkill(initVals.skill2, (IAttackerControllable) controller.Entity), 
                             SkillManager.CreateSkill(initVals.skill3, (IAttackerControllable) controller.Entity), 
                             SkillManager.CreateSkill(initVals.skill4, (IAttackerControllable) controller.Entity)
                         };

        // Every stance appends four skills, one per base slot. The stance arrays for slots 2 to 4
        // are indexed by the same i, so each must be at least as long as skillStances1. Reusing
        // the base instance when the ids match keeps levels shared between stances.
        if (initVals.skillStances1 != null && initVals.skillStances1.Length > 0)
        {
            for (int i = 0; i < initVals.skillStances1.Length; i++)
            {
                if (initVals.skillStances1[i] != initVals.skill1)
                {
                    skillsList.Add(SkillManager.CreateSkill(initVals.skillStances1[i], (IAttackerControllable) controller.Entity));
                }
                else
                {
                    skillsList.Add(skillsList[0]);
                }

                if (initVals.skillStances2[i] != initVals.skill2)
                {
                    skillsList.Add(SkillManager.CreateSkill(initVals.skillStances2[i], (IAttackerControllable) controller.Entity));
                }
                else
                {
                    skillsList.Add(skillsList[1]);
                }

                if (initVals.skillStances3[i] != initVals.skill3)
                {
                    skillsList.Add(SkillManager.CreateSkill(initVals.skillStances3[i], (IAttackerControllable) controller.Entity));
                }
                else
                {
                    skillsList.Add(skillsList[2]);
                }

                if (initVals.skillStances4[i] != initVals.skill4)
                {
                    skillsList.Add(SkillManager.CreateSkill(initVals.skillStances4[i], (IAttackerControllable) controller.Entity));
                }
                else
                {
                    skillsList.Add(skillsList[3]);
                }
            }
        }

        skills = skillsList.ToArray();
        // The fourth slot starts at level 1. AviableSkillPoints does not count it, so it costs no
        // skill point.
        skills[3].Level = 1;

        if (initVals.skillStances4 != null)
        {
            for (int i = 0; i < initVals.skillStances4.Length; i++)
            {
                // Index 7 + i × 4 is the fourth skill of stance block i. For stance 0 that is
                // index 7, for stance 1 it is 11, so every stance's fourth skill also starts at
                // level 1.
                skillsList[7 + i * 4].Level = 1;
            }
        }

        if (ints != null)
        {
            for (int i = 0; i < skills.Length; i++)
            {
                skills[i].Level = ints[i];
            }
        }
        
        if (IsControlledByLocalInput)
        {
            // Only the locally controlled hero reports its level-ups to the service manager.
            AddOnLevelUpDelegate(PersistentSingleton<ServiceManager>.instance.UpdateHeroDataOnLevelUp);
        }
        
        // Adds experience in fixed steps until the start level is reached. The loop ends only if
        // Lvl rises as Exp grows, and each level gained runs the registered level-up delegates.
        while (Lvl < Level.Settings.startLevel)
        {
            Exp += Level.Settings.increaseExpPerLevel;
        }

        // Applies the flat per-level item stats once through the normal preference path, which
        // ends by rebuilding the items values.
        OnPreferenceChange(_itemsPerLevelStats);
    }

    /// <summary>
    /// A null string is treated as empty. Statistics from every unpacked mutagen are summed and
    /// applied in one OnPreferenceChange call. Each passive skill id creates a level-1 skill, and a
    /// created skill whose type is not Passive is destroyed again. Null mutagens are logged and
    /// skipped.
    /// </summary>
    public void MutagensInitialization(string mutagens)
    {
        if (mutagens == null)
        {
            mutagens = string.Empty;
        }

        Statistics itemStats = new Statistics();
        itemStats.Initialize();

        foreach (Mutagen mutagen in MutagenManager.instance.UnPackMutagens(mutagens))
        {
            if (mutagen == null)
            {
                Debug.Log("Mutagen null");
                continue;
            }
                
            itemStats = Statistics.SumStats(itemStats, mutagen.Statistics, false);
            
            foreach (var skillId in mutagen.PassiveSkillsIds)
            {
                if (!string.IsNullOrEmpty(skillId.Value))
                {
                    Skill skill = SkillManager.CreateSkill(skillId.Value, this);
                    skill.Level = 1;
                    if (skill.Type != SkillType.Passive)
                    {
                        SkillManager.instance.DestroySkill(skill);
                    }
                }
            }
        }

        OnPreferenceChange(itemStats);
    }
    #endregion Init

    #region Updates
    public bool IsControlledByLocalInput
    {
        // True only when a local hero exists and its Id equals this hero's Id.
        get { return PlayerManager.instance.LocalHero != null && PlayerManager.instance.LocalHero.Id == Id; }
    }

    public float TimeLeftToRespawn
    {
        // The value goes negative once the respawn interval has passed. For example, a death at 40
        // with a 10 second interval gives 2 at time 48.
        get { return LastStateChangeTime + RespawnInterval - Time.time; }
    }

    public override void UpdateEntity(bool updateState)
    {
        base.UpdateEntity(updateState);

        // Kill-streak timing and thief-mode expiry are only tracked while alive.
        if (!IsAlive)
        {
            return;
        }

        LastKillUpdate();
        UpdateThiefMode();
    }

    /// <summary>
    /// Thief mode ends when the boost that turned it on runs out; no preference holds that
    /// boost, so nothing else expires it.
    /// </summary>
    private void UpdateThiefMode()
    {
        // The boost's deactivation time is compared with Unity time. When it passes, the ThiefMode
        // setter removes the boost.
        if (thiefMode && thiefBoost != null && thiefBoost.DeactivationTime < Time.time)
        {
            ThiefMode = false;
        }
    }

    private void LastKillUpdate()
    {
        if (lastKillUpdate + 10 < Time.time)
        {
            killTimeCounter = 0;
        }
    }

    #endregion Updates

    #region State Changes
    /// <summary>
    /// Transitions are handled in a fixed order: reset energy after death, clear combat state on
    /// death, record cast start, cancel a teleport being left, and announce a teleport being
    /// entered.
    /// </summary>
    protected override void OnStateChange(EntityState before, EntityState after)
    {
        base.OnStateChange(before, after);
        // Leaving Dead means a respawn. Rage heroes come back empty and the rest come back with
        // full mana.
        if (before == EntityState.Dead)
        {
            if (SkillEnergyType == EnergyType.Rage)
            {
                ((IHeroControllable)(controller.Entity)).LostMana = MaxMana;
            }
            else
            {
                ((IHeroControllable)(controller.Entity)).LostMana = 0;
            }
        }
        
        if (after == EntityState.Dead)
        {
            if (AttackTarget != null)
            {
                AttackTargetNonSync = null;
            }

            // Dying drops the stance to 0 and resets the kill streak, so a streak cannot survive a
            // death.
            Stance = 0;
            ((IHeroControllable) (controller.Entity)).KillsInRow = 0;

            if (thiefMode)
            {
                ThiefMode = false;
            }
        }

        if (after == EntityState.Cast)
        {
            if (onCastStart != null)
            {
                onCastStart(this);
            }

            lastCastTime = Time.time;
        }

        // Leaving Teleport, whether the teleport finished or was interrupted, clears the timer.
        // The cancel event fires only if the hero is not at the target.
        if (before == EntityState.Teleport)
        {
            CancelTeleport();

        }

        if (after == EntityState.Teleport)
        {
            if (onTeleportStart != null)
            {
                // Listeners also receive the previous state, so they can tell where the teleport
                // was started from.
                onTeleportStart(this, before);
            }


        }

    }

    private void OnReceiveVoiceMessage()
    {
        lastVoiceMessageTime = Time.time;
        if (onVoiceRecieve != null)
        {
            onVoiceRecieve(this);
        }
    }
    #endregion State Changes

    #region Teleport
    public bool CanTeleport
    {
        // A new teleport needs the hero not to be teleporting already, plus every condition in
        // CanContinueTeleport.
        get { return state != EntityState.Teleport && CanContinueTeleport; }
    }

    public bool CanContinueTeleport
    {
        // Checked while the channel runs. Death, forced movement, stun, silence, world ban,
        // casting or disarm all stop the teleport.
        get { return IsAlive && !IsForcedToMove && !IsStunned && !IsSilenced && !IsWorldBaned && state != EntityState.Cast && !IsDisarmed; }
    }

    /// <summary>
    /// The sender is notified first, so remote copies start the same channel. The target's height
    /// is then snapped to the height map before it is stored.
    /// </summary>
    public void StartTeleport(Vector3 pos, float time)
    {
        if (HeroSender != null)
        {
            HeroSender.OnStartTeleport(pos, time);
        }

        teleportCastTime = time;
        teleportBeginTime = Time.time;
        pos.y = HeightMap.GetHeight(pos);
        teleportPos = pos;
    }

    public void CancelTeleport()
    {
        // Infinity means no teleport is pending, so a repeat call does nothing.
        if (TeleportTimeLeft == Mathf.Infinity)
        {
            return;
        }

        teleportBeginTime = 0;

        // Within one unit of the target counts as arrived, so the cancel event is raised only for
        // a teleport that did not finish.
        if (Vector3.Distance(teleportPos, Position) > 1f)
        {
            if (onTeleportCancel != null)
            {
                onTeleportCancel(this);
            }
        }
    }
    #endregion Teleport

    #region Usage
    /// <summary>
    /// The use is sent over the network first, then applied locally, then announced. In owner mode
    /// the method stops before the cooldown time is recorded and before onItemRemoved fires.
    /// </summary>
    public void UseItem(Assets._Inventory.New.Item item, int slotIndex, SkillParams skillParams = null)
    {
        if (Sender != null)
        {
            Sender.OnUseItem(item, slotIndex, skillParams);
        }

        item.Use(this, skillParams);
        FireUseItemEvents(item);

        if (IsInOwnerMode)
        {
            return;
        }

        if (controller.IsEntityMaster)
        {
            // Only the entity master records the activation time, and it uses server time so
            // cooldowns agree across clients.
            ConsumableInventory.SetLastActivationTime(item.Id, Singleton<NetworkManager>.instance.ServerTimeInSeconds);
        }

        if (onItemRemoved != null)
        {
            onItemRemoved(this, item);
        }
    }

    /// <summary>
    /// onItemUsed fires for every item. Bombs also raise onBombUsed and potions also raise
    /// onPotionUsed.
    /// </summary>
    private void FireUseItemEvents(Assets._Inventory.New.Item item)
    {
        if (onItemUsed != null)
        {
            onItemUsed(this, item);
        }

        if (item.ShopCategory == ShopCategory.Bombs)
        {
            if (onBombUsed != null)
            {
                onBombUsed(this, item);
            }
        }
        else if (item.ShopCategory == ShopCategory.Potions)
        {
            if (onPotionUsed != null)
            {
                onPotionUsed(this, item);
            }
        }
    }

    public bool IsInOwnerMode
    {
        get; set;
    }

    /// <summary>
    /// The attack target is set before Activate so the skill activates on the receiver. The Cast
    /// state is set last, so its animation can read LastCastedSkill.
    /// </summary>
    public override void UseSkill(Skill skill, IEntityControllable reciever)
    {
        AttackTargetNonSync = reciever;
        
        if (onSkillUse != null)
        {
            onSkillUse(this, skill);
        }

        RotateOnSkillUsed(skill, reciever.Position - Position);
        skill.Activate(AttackTarget);

        SetLastAttackTime(Time.time);
        ((IAttackerControllable)(controller.Entity)).LastCastedSkill = skill;
        State = EntityState.Cast;
    }

    /// <summary>
    /// A skill whose targeting type does not match is not activated, but LastCastedSkill is still
    /// set and the hero still enters Cast.
    /// </summary>
    public override void UseSkill(Skill skill, Vector3 position)
    {
        if (skill.TargetingType == Skill.TargetType.Pos)
        {
            RotateOnSkillUsed(skill, position - Position);

            if (onSkillUse != null)
            {
                onSkillUse(this, skill);
            }

            skill.Activate(position);
        }
        else
        {
            Debug.LogWarning("Bad skill type for this method - position targeting skill type only skill allowed\n" + skill.name);
        }
        
        ((IAttackerControllable)(controller.Entity)).LastCastedSkill = skill;
        State = EntityState.Cast;
    }

    /// <summary>
    /// Turns toward the line's end point, not its start.
    /// </summary>
    public override void UseSkill(Skill skill, Vector3 beg, Vector3 end)
    {
        if (skill.TargetingType == Skill.TargetType.Line)
        {
            RotateOnSkillUsed(skill, end - Position);

            if (onSkillUse != null)
            {
                onSkillUse(this, skill);
            }

            skill.Activate(beg, end);
        }
        else
        {
            Debug.LogWarning("Bad skill type for this method - line(begin+end) targeting skill type only skill allowed\n" + skill.name);
        }
        
        ((IAttackerControllable)(controller.Entity)).LastCastedSkill = skill;
        State = EntityState.Cast;
    }

    /// <summary>
    /// The hero turns toward the first point, so the array must not be empty.
    /// </summary>
    public override void UseSkill(Skill skill, Vector3[] points)
    {
        if (skill.TargetingType == Skill.TargetType.Curve)
        {
            RotateOnSkillUsed(skill, points[0] - Position);
            
            if (onSkillUse != null)
            {
                onSkillUse(this, skill);
            }

            skill.Activate(points);
        }
        else
        {
            Debug.LogWarning("Bad skill type for this method - line(begin+end) targeting skill type only skill allowed\n" + skill.name);
        }

        ((IAttackerControllable)(controller.Entity)).LastCastedSkill = skill;
        State = EntityState.Cast;
    }

    /// <summary>
    /// The hero turns instantly unless the skill can be cast while running and the hero is running.
    /// It also does not turn when IsCastingSkillWhileRunning is true.
    /// </summary>
    private void RotateOnSkillUsed(Skill skill, Vector3 direction)
    {
        if ((!skill.CanBeCastedInRun) || state != EntityState.Run)
        {
            if (!IsCastingSkillWhileRunning(skill))
            {
                RotateTowardsNow(direction);
            }
        }
    }

    /// <summary>
    /// True when a run-castable skill that returns to the last target is being recast while in Cast
    /// state that came from Run. lastState holds the state before the most recent actual change.
    /// </summary>
    private bool IsCastingSkillWhileRunning(Skill skill)
    {
        return state == EntityState.Cast && lastState == EntityState.Run && skill.CanBeCastedInRun && skill.AfterCastBehaviour == BehaviourAfterCast.BackToLastTarget;
    }
    #endregion

    #region Skills
    /// <summary>
    /// The skill-upgrade buttons on the HUD are refreshed only for the local hero, and only when a
    /// game layout exists.
    /// </summary>
    public void SetSkillLvl(int skillId, int level)
    {
        skills[skillId].Level = level;
        if (IsControlledByLocalInput && PersistentSingleton<GUIManager>.instance.GameLayout)
        {
            PersistentSingleton<GUIManager>.instance.GameLayout.HUDSkills.UpdateSkillPlusButtons();
        }

        if (HeroSender != null)
        {
            HeroSender.OnSetSkillLvl();
        }
    }

    /// <summary>
    /// Only the base slot (id % 4) is checked, so a stance copy follows its base skill. Slots 0 and
    /// 1 go up to level 4. Slot 2 needs hero level 4 for its first level and level 8 for its
    /// second, with no level beyond that. Slot 3 never qualifies unless NotUsingUltimateSkill, in
    /// which case every slot uses the level-4 cap.
    /// </summary>
    public bool CanSkillBeUpgraded(int skillId)
    {
        if (AviableSkillPoints <= 0)
        {
            return false;
        }

        var skillNr = skillId % 4;

        if (skillNr == 0 || skillNr == 1 || NotUsingUltimateSkill)
        {
            return GetSkill(skillNr).Level < 4;
        }

        if (skillNr == 2)
        {
            switch (GetSkill(skillNr).Level)
            {
                case 0:
                    return Lvl >= 4;
                case 1:
                    return Lvl >= 8;
                default:
                    return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Linear search that returns the first match. A stance skill that shares the base instance
    /// therefore reports its base index. Returns -1 when the skill is not found.
    /// </summary>
    public override int FindSkillId(Skill skill)
    {
        for (int i = 0, size = GetSkillCount(); i < size; i++)
        {
            if (GetSkill(i) == skill)
            {
                return i;
            }
        }
        return -1;
    }
    #endregion

    #region Kills
    /// <summary>
    /// Returns KillState.None for a null victim or attacker, a teammate, itself, or the same victim
    /// within five seconds. Otherwise it pays experience and gold for the kill, an assist or a team
    /// share, and returns the role played.
    /// </summary>
    public KillState UpdateEntityDeath(IEntityControllable victim, IAttackerControllable attacker)
    {
        if (victim == null || attacker == null || victim.EntityTeam == EntityTeam || victim.Id == Id ||
            (lastVictim != null && lastVictim.Id == victim.Id && Time.time - lastKillTime < 5))
        {
            return KillState.None;
        }

        var lvlSettings = Level.Settings;
        var settings = InventorySettings.currentInstance;

        lastKillTime = Time.time;
        lastVictim = victim;
        
        // Team share, which every qualifying hero gets on top of its own reward. For a Hero victim
        // the Team reward is the settings' per-kill team cash and 0 experience.
        float givenGoldView = victim.GetGivenGold(RewardKillState.Team);
        int givenExpView = victim.GetGivenExp(RewardKillState.Team);
        
        if (attacker.Equals(this))
        {
            switch (victim.EntityType)
            {
                case EType.Hero:
                    killTimeCounter++;
                    lastKillUpdate = Time.time;
                    ((IHeroControllable) controller.Entity).KillsInRow++;

                    int givenExp = victim.GetGivenExp(RewardKillState.Kill) + givenExpView;
                    float givenGold = victim.GetGivenGold(RewardKillState.Kill) + givenGoldView;
                    
                    // Quick-kill bonus. The second kill within ten seconds gives the double bonus,
                    // and a third or later gives the triple bonus.
                    if (killTimeCounter == 2)
                    {
                        givenExp += lvlSettings.perDoubleKill;
                        givenGold += settings.perDoubleKill;
                    }
                    else if (killTimeCounter > 2)
                    {
                        givenExp += lvlSettings.perTripleKill;
                        givenGold += settings.perTripleKill;
                    }

                    // Streak bonus, checked independently of the quick-kill bonus. For example,
                    // the third kill in a row inside ten seconds earns both perTripleKill and
                    // per3rdKill.
                    if (KillsInRow == 2)
                    {
                        givenExp += lvlSettings.per2ndKill;
                        givenGold += settings.per2ndKill;
                    }
                    else if (KillsInRow > 2)
                    {                        
                        givenExp += lvlSettings.per3rdKill;
                        givenGold += settings.per3rdKill;
                    }

                    // Killing a lower-level hero earns perLowerLevel and killing a higher-level
                    // one earns perUpperLevel. At equal levels neither applies.
                    if (victim.Lvl < Lvl)
                    {
                        givenExp += lvlSettings.perLowerLevel;
                        givenGold += settings.perLowerLevel;
                    }
                    
                    if (victim.Lvl > Lvl)
                    {
                        givenExp += lvlSettings.perUpperLevel;
                        givenGold += settings.perUpperLevel;
                    }

                    // When no deaths are counted yet on either side, the kill also earns the
                    // first-blood bonus.
                    if (PlayerManager.instance.EnemyDeaths + PlayerManager.instance.AllyDeaths == 0)
                    {
                        givenExp += lvlSettings.perFirstBlood;
                        givenGold += settings.perFirstBlood;
                    }

                    Exp += givenExp;
                    Wallet.Cash += givenGold;
                    Wallet.TotalCash += givenGold;
                    NotifyGoldGain(victim, givenGold);
                    return KillState.Killer;

                case EType.Minion:
                case EType.Worker:
                    Exp += victim.GetGivenExp(RewardKillState.Kill) + givenExpView;
                    float minionKillGold = victim.GetGivenGold(RewardKillState.Kill) + givenGoldView;
                    Wallet.Cash += minionKillGold;
                    Wallet.TotalCash += minionKillGold;
                    NotifyGoldGain(victim, minionKillGold);
                    return KillState.MinionKiller;

                case EType.Monster:

                    Exp += victim.GetGivenExp(RewardKillState.Kill) + givenExpView;
                    float monsterKillGold = victim.GetGivenGold(RewardKillState.Kill) + givenGoldView;
                    NotifyGoldGain(victim, monsterKillGold);
                    Wallet.Cash += monsterKillGold;
                    Wallet.TotalCash += monsterKillGold;
                    return KillState.MinionKiller;

                // Chest kills pay rewards but report KillState.None.
                case EType.Chest:
                    Exp += victim.GetGivenExp(RewardKillState.Kill) + givenExpView;
                    float chestKillGold = victim.GetGivenGold(RewardKillState.Kill) +  givenGoldView;
                    NotifyGoldGain(victim, chestKillGold);
                    Wallet.Cash += chestKillGold;
                    Wallet.TotalCash += chestKillGold;                    
                    return KillState.None;

                case EType.Tower:
                case EType.Base:
                    Exp += victim.GetGivenExp(RewardKillState.Kill) + givenExpView;
                    float towerKillGold = victim.GetGivenGold(RewardKillState.Kill) +  givenGoldView;
                    NotifyGoldGain(victim, towerKillGold);
                    Wallet.Cash += towerKillGold;
                    Wallet.TotalCash += towerKillGold;
                    return KillState.TowerKiller;
            }
        }
        else
        {
            // Assist radius is compared squared, so 64 means victims within 8 units.
            float maxRangeToAssist = 8 * 8;
            float pow = (victim.Position - Position).sqrMagnitude;

            // A hero assist requires this hero to be in the victim's hit list. Entries older than
            // 8000 SyncTools.Time units are only pruned on the victim's next hit.
            if (victim.EntityType == EType.Hero && attacker.EntityType == EType.Hero &&
                victim.Cast<Hero>().HasAttackerOnHitList(this))
            {
                Exp += victim.GetGivenExp(RewardKillState.Assist) + givenExpView;
                float givenGold = victim.GetGivenGold(RewardKillState.Assist) + givenGoldView;
                NotifyGoldGain(victim, givenGold);
                Wallet.Cash += givenGold;
                Wallet.TotalCash += givenGold;
                return KillState.Assist;
            }

            // Minion assists need this hero alive and within 8 units. Tower assists need neither.
            if (State != EntityState.Dead && (victim.EntityType == EType.Minion && pow < maxRangeToAssist))
            {
                Exp += victim.GetGivenExp(RewardKillState.Assist) + givenExpView;
                float assistToMinionGold = victim.GetGivenGold(RewardKillState.Assist) + givenGoldView;
                NotifyGoldGain(victim, assistToMinionGold);
                Wallet.Cash += assistToMinionGold;
                Wallet.TotalCash += assistToMinionGold;
                return KillState.MinionAssist;
            }

            if (victim.EntityType == EType.Tower)
            {
                Exp += victim.GetGivenExp(RewardKillState.Assist) + givenExpView;
                float assistToTowerGold = victim.GetGivenGold(RewardKillState.Assist) + givenGoldView;
                NotifyGoldGain(victim, assistToTowerGold);
                Wallet.Cash += assistToTowerGold;
                Wallet.TotalCash += assistToTowerGold;
                return KillState.TowerAssist;
            }

            // With no assist, only the team share is paid, and only when it is non-zero.
            if (givenGoldView != 0)
            {
                NotifyGoldGain(victim, givenGoldView);
                Wallet.Cash += givenGoldView;
                Wallet.TotalCash += givenGoldView;
            }
            if (givenExpView != 0)
            {
                Exp += givenExpView;
            }
        }

        return KillState.Victim;
    }

    private void NotifyGoldGain(IEntityControllable victim, float value)
    {
        if (onGetGoldFromEnemy != null)
        {
            onGetGoldFromEnemy(victim, value, this);
        }
    }
    

    /// <summary>
    /// Classifies a kill exactly as UpdateEntityDeath does, without paying rewards. It still
    /// records lastVictim and lastKillTime, so calling both methods for the same victim within five
    /// seconds makes the second call return KillState.None.
    /// </summary>
    public KillState CheckKillState(IEntityControllable victim, IAttackerControllable attacker)
    {
        if (victim == null || attacker == null || victim.EntityTeam == EntityTeam || victim.Id == Id ||
            (lastVictim != null && lastVictim.Id == victim.Id && Time.time - lastKillTime < 5))
        {
            return KillState.None;
        }

        lastKillTime = Time.time;
        lastVictim = victim;

        if (attacker.Equals(this))
        {
            switch (victim.EntityType)
            {
                case EType.Hero:
                    return KillState.Killer;

                case EType.Minion:
                case EType.Worker:
                    return KillState.MinionKiller;

                case EType.Monster:
                    return KillState.MinionKiller;

                case EType.Chest:
                    return KillState.None;

                case EType.Tower:
                case EType.Base:
                    return KillState.TowerKiller;
            }
        }
        else
        {
            float maxRangeToAssist = 8 * 8;
            float pow = (victim.Position - Position).sqrMagnitude;

            if (victim.EntityType == EType.Hero && attacker.EntityType == EType.Hero &&
                victim.Cast<Hero>().HasAttackerOnHitList(this))
            {
                return KillState.Assist;
            }

            if (State != EntityState.Dead && (victim.EntityType == EType.Minion && pow < maxRangeToAssist))
            {
                return KillState.MinionAssist;
            }

            if (victim.EntityType == EType.Tower)
            {
                return KillState.TowerAssist;
            }
        }

        return KillState.Victim;
    }

    /// <summary>
    /// Experience granted for killing this hero. For example, level 5 with 10 per level, a base of
    /// 50, a streak of 3 and a spree value of 20 gives 10 × 5 + 50 + 3 × 20 = 160. A streak of 1
    /// adds nothing. Team and other states give 0.
    /// </summary>
    public override int GetGivenExp(RewardKillState rewardState)
    {
        var settings = Level.Settings;

        switch (rewardState)
        {
            case RewardKillState.Kill:

                int exp = (settings.perPlayerLevelKillExp * Lvl) + settings.perPlayerBaseKillExp;
                if (KillsInRow > 1)
                {
                    exp += KillsInRow * settings.finishKillingSpree;
                }
                return exp;
            case RewardKillState.Assist:
                return (settings.perPlayerLevelAssistExp * Lvl) + settings.perPlayerBaseAssistExp;
        }

        return 0;
    }

    /// <summary>
    /// Gold follows the same formula as experience but uses the cash settings. The Team state
    /// returns the flat team share regardless of level.
    /// </summary>
    public override float GetGivenGold(RewardKillState rewardState)
    {
        var settings = InventorySettings.currentInstance;

        switch (rewardState)
        {
            case RewardKillState.Kill:
                float cash = (settings.perPlayerLevelKillCash * Lvl) + settings.perPlayerBaseKillCash;
                if (KillsInRow > 1)
                {
                    cash += KillsInRow * settings.finishKillingSpree;
                }
                return cash;

            case RewardKillState.Assist:
                return (settings.perPlayerLevelAssistCash * Lvl) + settings.perPlayerBaseAssistCash;

            case RewardKillState.Team:
                return settings.teamCashPerPlayerKilled;
        }

        return 0;
    }
    #endregion Kills

    #region Properties
    public HeroInitValues InitValues
    {
        get { return initVals; }
    }

    public float Mana
    {
        get { return mana.FullValue; }
    }

    public float MaxMana
    {
        get { return mana.MaxFullValue; }
    }

    public float LostMana
    {
        get { return mana.LostValue; }
        // Listeners receive the value before it is clamped, while the stored lost value never goes
        // below zero.
        set
        {
            OnPropertyChanged(EntityProperty.ManaLost, value);

            if (value < 0)
            {
                value = 0;
            }

            mana.LostValue = value;
        }
    }

    public float ManaRegen
    {
        get { return manaRegen.FullValue; }
    }

    public override float AttackRange
    {
        // A disarmed hero reports zero range, whatever its base value is.
        get { return IsDisarmed ? 0 : base.AttackRange; }
    }

    public float AbilityPower
    {
        get { return abilityPower.FullValue; }
    }

    public float AbilityPowerBase
    {
        get { return abilityPower.BaseValue; }
    }

    public List<EntityBoost> AbilityPowerBoosts
    {
        get
        {
            abilityPower.BoostCheck();
            return abilityPower.Boosts;
        }
    }

    public override bool IsSilenced
    {
        get { return silencePref.FullValue != 0; }
    }

    public bool IsNegativeSilenced
    {
        get
        {
            // Only the first silence boost decides whether the silence counts as negative.
            return IsSilenced && !silencePref.Boosts[0].isPositive;
        }
    }
    
    public int GetSkillCount()
    {
        return skills.Length;
    }

    /// <summary>
    /// Returns null for a negative id, an id past the end, or when skills have not been built yet.
    /// GetSkillCount has no such guard.
    /// </summary>
    public override Skill GetSkill(int id)
    {
        if (skills == null || id < 0 || skills.Length <= id)
        {
            return null;
        }

        return skills[id];
    }

    public Assets._Inventory.New.IInventory<Assets._Inventory.New.ISlot<Assets._Inventory.New.IBaseItem>> ConsumableInventory
    {
        get;
        private set;
    }
    
    public Assets._Inventory.New.IInventory<Assets._Inventory.New.ISlot<Assets._Inventory.New.IBaseItem>> Inventory
    {
        get;
        private set;
    }
    
    public Assets._Inventory.New.IWallet Wallet
    {
        get;
        private set;
    }

    public Score GetScore()
    {
        return score;
    }
    
    public Score Score
    {
        get { return score; }
        set
        {
            OnPropertyChanged(EntityProperty.Score, value, true);
            score = value;
        }
    }
    
    public int KillsInRow
    {
        get { return _killsInRow; }
        set
        {
            OnPropertyChanged(EntityProperty.KillsInRow, value);
            _killsInRow = value;
        }
    }

    public int KillsInShortTime
    {
        get { return killTimeCounter; }
    }

    public HeroStyle Style
    {
        get { return style; }
    }

    public override EntityState State
    {
        get
        {
            return state;
        }
        set
        {
            // A repeated state is ignored except for Run with a non-zero move-speed boost, so the
            // animation speed can refresh, and for Cast, so each new cast replays. Those repeats
            // fire the state-change event again but keep the last change time.
            if (state == value && (state != EntityState.Run || MoveSpeedBoostValue == 0) && state != EntityState.Cast) return;

            if (state != value)
            {
                lastStateChangeTime = Time.time;
            }

            FireOnEntityStateChange(state, value);
            UpdateAnimation(state, value);
            if (state != value)
            {
                // lastState changes only on a real transition, so during a repeated Cast it still
                // holds the state before the cast.
                lastState = state;
            }

            state = value;
        }
    }

    /// <summary>
    /// Works out the animation speed and a movement flag, then passes state, speed, skill id and
    /// stance to the controller. A morph effect, if present, gets the same transition.
    /// </summary>
    protected override void UpdateAnimation(EntityState before, EntityState after)
    {
        AnimStateBoosts stateBoosts = AnimStateBoosts.None;

        float animSpeed = 1;
        if (after == EntityState.Attack)
        {
            // Attack animation speed is the inverse of the attack interval with a floor of 1. A
            // 0.5 s interval plays at 2, and a 2 s interval plays at 1, not 0.5.
            animSpeed = 1 / AttackInterval;
            if (animSpeed < 1)
            {
                animSpeed = 1;
            }
        }
        else if (after == EntityState.Run)
        {
            // A snared hero in Run is shown standing.
            if (IsSnared)
            {
                after = EntityState.Stay;
            }
            else
            {
                // The speed ratio against the base move speed picks a flag. 300 / 250 = 1.2 is not
                // above 1.2, so it plays as normal. 150 / 250 = 0.6 plays as slow.
                animSpeed = MoveSpeed / MoveSpeedBaseValue;
                if (animSpeed > 1.2f)
                {
                    stateBoosts = AnimStateBoosts.FastMove;
                }

                if (animSpeed < 0.8f)
                {
                    stateBoosts = AnimStateBoosts.SlowMove;
                }
            }
        }

        if (animationController != null)
        {
            if (after == EntityState.Cast )
            {
                int skillId = -1;
                if (LastCastedSkill == null)
                {
                    
                }
                else
                {
                    skillId = LastCastedSkill.MyId;
                }

                // A run-castable skill cast from Run, or a cast with no recorded skill, keeps the
                // Run animation and passes the skill id along.
                if (before == EntityState.Run)
                {
                    if (LastCastedSkill == null || LastCastedSkill.CanBeCastedInRun)
                    {
                    animationController.SetState((byte) EntityState.Run, animSpeed, skillId, Stance, stateBoosts);
                        return;
                    }
                }
                animationController.SetState((byte) after, animSpeed, skillId, Stance, stateBoosts);
            }
            else
            {
                animationController.SetState((byte)after, animSpeed, -1, Stance, stateBoosts);
            }
        }
        
        if (CurrentMorphEffect)
        {
            CurrentMorphEffect.UpdateAnimation(before, after);
        }
    }

    /// <summary>
    /// onStanceChange fires while the old stance is still stored. The animation is then refreshed
    /// for the new stance, and onStanceChanged fires after, with the previous and new values.
    /// </summary>
    public int Stance
    {
        get { return stance; }
        set
        {
            if (value == stance)
            {
                return;
            }

            OnPropertyChanged(EntityProperty.Stance, value, true);
            
            if (onStanceChange != null)
            {
                onStanceChange(this, stance, value);
            }

            int before = stance;
            stance = value;
            UpdateAnimation(State, State);

            if (onStanceChanged != null)
            {
                onStanceChanged(this, before, value);
            }
        }
    }
    
    public float TeleportCastTime
    {
        get { return teleportCastTime; }
    }

    /// <summary>
    /// Seconds until the teleport completes. For example, a start at 10 with a 3 s cast time gives
    /// 1.5 at time 11.5. The value is infinity when no teleport is running.
    /// </summary>
    public float TeleportTimeLeft
    {
        get
        {
            if (teleportBeginTime == 0)
            {
                return Mathf.Infinity;
            }
            return teleportCastTime - Time.time + teleportBeginTime;
        }
    }

    public float LastCastTime
    {
        get { return lastCastTime; }
    }
    #endregion Properties

    #region Boosts
    /// <summary>
    /// Base stats go first. Mana regen and mana then take flat or percentage bonuses, which change
    /// both their base value and their per-level growth in level.AfterLvlBoost. Ability power takes
    /// flat bonuses only. Finally all item values are rebuilt from the new bases.
    /// </summary>
    protected override void OnPreferenceChange(Statistics boost)
    {
        base.OnPreferenceChange(boost);

        // manaRegen
        float manaRegenBase = manaRegen.BaseValue;
        float manaRegenDefaultLvlUpValue = level.AfterLvlBoost.GetStatistic(StatisticType.ManaRegen).Value;
        UpdateByStatValOrPercentVal(boost.GetStatistic(StatisticType.ManaRegen), ref manaRegenBase, ref manaRegenDefaultLvlUpValue);
        manaRegen.BaseValue = manaRegenBase;
        level.AfterLvlBoost.GetStatistic(StatisticType.ManaRegen).Value = manaRegenDefaultLvlUpValue;

        
        //mana
        float manaBase = mana.MaxBaseValue;
        float manaDefaultLvlUpValue = level.AfterLvlBoost.GetStatistic(StatisticType.Mana).Value;
        UpdateByStatValOrPercentVal(boost.GetStatistic(StatisticType.Mana), ref manaBase, ref manaDefaultLvlUpValue);
        mana.MaxBaseValue = manaBase;
        level.AfterLvlBoost.GetStatistic(StatisticType.Mana).Value = manaDefaultLvlUpValue;

        
        abilityPower.BaseValue += boost.GetStatistic(StatisticType.AbilityPower).Value;


        // This has to come last, because percentage item bonuses are computed from base values
        // that the steps above may have just changed.
        OnLevelUp_AddPercentageAdfixStats(this);
    }

    /// <summary>
    /// For percentage mana or mana regen, the bonus applies to the value the hero would have at its
    /// current level, and the per-level growth is raised too. For example, 200 max mana plus 20 per
    /// level at level 4 gives 260, so a 0.1 bonus adds 26 now and 2 per level. All other percentage
    /// types stop after the base handling.
    /// </summary>
    protected override void UpdateByStatValOrPercentVal(Statistic stat, ref float value, ref float lvlUpVal, float factor = 1)
    {
        base.UpdateByStatValOrPercentVal(stat, ref value, ref lvlUpVal, factor);

        if (stat.GivesPercent)
        {
            float totalValue = 0, coef = 0;
            switch (stat.Type)
            {
                case StatisticType.Mana:
                    totalValue = initVals.maxMana + initVals.afterLvlBoost.maxMana * (Lvl - 1);
                    coef = initVals.afterLvlBoost.maxMana;
                    break;
                    
                case StatisticType.ManaRegen:
                    totalValue = initVals.manaRegen + initVals.afterLvlBoost.manaRegen * (Lvl - 1);
                    coef = initVals.afterLvlBoost.manaRegen;
                    break;

                default:
                    return;
            }
            value += totalValue * stat.Value * factor;
            lvlUpVal += coef * stat.Value * factor;
        }
    }

    public override void OnBoostRecieve(EntityBoost boost)
    {
        base.OnBoostRecieve(boost);
        switch (boost.type)
        {
            case BoostType.ManaRegen:
                manaRegen.AddBoost(boost);
                break;
            case BoostType.Mana:
                mana.AddBoost(boost);
                break;
            case BoostType.AbilityPower:
                abilityPower.AddBoost(boost);
                break;
            case BoostType.Silenced:
                silencePref.AddBoost(boost);
                break;
            case BoostType.None:
                // Thief mode is recognised only by a boost of type None whose name contains "Enemy
                // intel". The boost is kept so its expiry can end the mode.
                if (boost.name.Contains("Enemy intel"))
                {
                    thiefBoost = boost;
                    ThiefMode = true;
                }
                break;
        }
    }

    public override void OnBoostRemove(EntityBoost boost)
    {
        base.OnBoostRemove(boost);
        switch (boost.type)
        {
            case BoostType.ManaRegen:
                manaRegen.RemoveBoost(boost);
                break;
            case BoostType.Mana:
                mana.RemoveBoost(boost);
                break;
            case BoostType.AbilityPower:
                abilityPower.RemoveBoost(boost);
                break;
            case BoostType.Silenced:
                silencePref.RemoveBoost(boost);
                break;
        }
    }

    /// <summary>
    /// Mana regen, mana and silence boosts are appended to the base list when present. Ability
    /// power boosts are not added here.
    /// </summary>
    public override IEnumerable<EntityBoost> AllCollectedBoosts
    {
        get
        {
            IEnumerable<EntityBoost> ret = base.AllCollectedBoosts;
            if (manaRegen.Boosts.Count > 0)
            {
                ret = ret.Concat(manaRegen.Boosts);
            }
            if (mana.Boosts.Count > 0)
            {
                ret = ret.Concat(mana.Boosts);
            }
            if (silencePref.Boosts.Count > 0)
            {
                ret = ret.Concat(silencePref.Boosts);
            }
            return ret;
        }
    }

    public override float ReceiveHit(float dmg, IAttackerControllable attacker, Skill skill)
    {
        float val = base.ReceiveHit(dmg, attacker, skill);

        // Only hits for more than one point are recorded, so tiny or fully absorbed hits do not
        // count toward assists.
        if (val > 1)
        {
            bool flag = false;
            for (int i = 0; i < hitList.Count; i++)
            {

                // Stale entries are removed while the list is being scanned, and the index steps
                // back to compensate. An existing attacker's damage accumulates and its time
                // refreshes, so hits of 30 and 20 leave one entry of 50.
                if (hitList[i].time + 8000 < SyncTools.Time)
                {
                    hitList.RemoveAt(i);
                    i--;
                }
                else
                {
                    if (hitList[i].hitter.Id == attacker.Id)
                    {
                        HitInfo info = hitList[i];
                        info.time = SyncTools.Time;
                        info.dmg += val;
                        hitList[i] = info;
                        flag = true;
                    }

                }
            }
            if (!flag)
            {
                HitInfo info = new HitInfo();
                info.hitter = attacker;
                info.time = SyncTools.Time;
                info.dmg = val;
                hitList.Add(info);
            }
        }

        return val;
    }

    public List<HitInfo> HitList
    {
        get
        {
            return hitList;
        }
    }

    public bool HasAttackerOnHitList(IAttackerControllable attacker)
    {
        foreach (HitInfo hitInfo in hitList)
        {
            if (hitInfo.hitter.Id == attacker.Id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Most recent hero hitter within the last 15000 SyncTools.Time units. Null when there is none.
    /// Assigning to this property has no effect.
    /// </summary>
    public IHeroControllable LastHeroHitter
    {
        get
        {
            HitInfo lastHit = null;
            foreach (HitInfo hit in hitList)
            {
                if (hit.hitter.EntityType == EType.Hero &&
                    hit.time > SyncTools.Time - 15000)
                {
                    if (lastHit == null ||
                        hit.time > lastHit.time)
                    {
                        lastHit = hit;
                    }
                }
            }
            return (lastHit != null ? lastHit.hitter : null) as IHeroControllable;
        }

        set
        {

        }
    }
    #endregion Boosts

    #region Road Properties
    public Skill SkillInQueue
    {
        get { return _skillInQueue; }
        set
        {
            // Null is sent as skill id -1 so remote peers can clear their queued skill.
            OnPropertyChanged(EntityProperty.SkillInQueue, value == null ? -1 : value.MyId, true);
            _skillInQueue = value;
        }
    }

    public IBaseItem ItemInQueue
    {
        get { return _itemInQueue; }
        set
        {
            // Null is sent as an empty string.
            OnPropertyChanged(EntityProperty.ItemInQueue, value == null ? string.Empty : value.Id.ToString(), true);
            _itemInQueue = value;
        }
    }

    public EnergyType SkillEnergyType
    {
        get { return initVals.energyType; }
    }

    public HeroFightStyle FightStyle
    {
        get { return initVals.fightStyle; }
    }

    public override WeaponType WeaponType
    {
        get
        {
            return initVals.fightStyle == HeroFightStyle.Meele ? WeaponType.Meele : WeaponType.Range;
        }
    }

    public int AviableSkillPoints
    {
        // Points still to spend. Level minus the levels of the first three slots, so level 5 with
        // skills at 2, 1 and 1 leaves 1. The fourth slot is not counted.
        get { return Lvl - skills[0].Level - skills[1].Level - skills[2].Level; }
    }

    public bool SkinLoaded
    {
        get; set;
    }

    public bool ThiefMode
    {
        get
        {
            return thiefMode;
        }
        // Turning thief mode off removes the stored boost. Turning it on as entity master cancels
        // any teleport, which requires the controller to be a HeroMasterController.
        set
        {
            if (value == thiefMode)
            {
                return;
            }

            thiefMode = value;
            if (!thiefMode && thiefBoost != null)
            {
                OnBoostRemove(thiefBoost);
            }

            if (thiefMode && controller.IsEntityMaster)
            {
                ((HeroMasterController) controller).CancelTeleport();
            }
        }
    }

    /// <summary>
    /// Only announces the picked-up drop's id through a property change. Nothing else happens here.
    /// </summary>
    public void PickUpDrop(Drop drop)
    {
        OnPropertyChanged(EntityProperty.DropPickedUp, drop.Id, true);
    }

    public string CharacterName
    {
        get { return initVals.entityName; }
    }

    protected IHeroControllable thisHero
    {
        get { return (IHeroControllable) controller.Entity; }
    }
    #endregion Road Properties

    #region Visuals
    public HeroVisual HeroVisual
    {
        get { return heroVisual; }
    }
    #endregion Visuals

    #region Profile
    public HeroItemPreferences HeroItemPreferences
    {
        get { return heroItemPreferences; }
    }

    public HeroParams HeroProfileParams
    {
        get { return heroProfileParams; }
    }

    public bool NotUsingUltimateSkill
    {
        get { return initVals.notUsingUltimateSkill; }
    }
    #endregion Profile

    #region Inventories
    /// <summary>
    /// Replaces both inventories and the wallet with their network-sending versions.
    /// </summary>
    public void InjectInventorySenders(InventorySender consumableInventorySender, InventorySender inventorySender, WalletSender walletSender)
    {
        ConsumableInventory = consumableInventorySender;
        Inventory = inventorySender;
        Wallet = walletSender;
    }
    #endregion Inventories

    #region BattleLogger
    public override void AddBoostLogger(BattleLogger battleLogger)
    {
        base.AddBoostLogger(battleLogger);
        // Gives each hero-specific preference a logger, so changes to its boosts reach the battle
        // log like the base stats.
        manaRegen.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.ManaRegen, manaRegen);
        mana.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Mana, mana);
        abilityPower.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.AbilityPower, abilityPower);
        silencePref.logger = new SimplePreferenceLogger(this, battleLogger, BoostType.Silenced, silencePref);
    }
    #endregion BattleLogger

    #region Slash Screen

    public event Action<Hero, int> onSlashSkillCountChanged;

    /// <summary>
    /// Changes the count locally and raises the event only when the value differs, without
    /// broadcasting.
    /// </summary>
    public int SlashScreenCountNoSync
    {
        get { return slashScreenCount; }
        set
        {
            if (slashScreenCount != value)
            {
                slashScreenCount = value;
                if (onSlashSkillCountChanged != null)
                {
                    onSlashSkillCountChanged(this, slashScreenCount);
                }
            }
        }
    }
    public int SlashScreenCount
    {
        get { return slashScreenCount; }
        // A differing value is broadcast first, then set locally through the no-sync setter.
        set
        {
            if (slashScreenCount != value)
            {
                OnPropertyChanged(EntityProperty.SlashScreenCount, value, true, true);
            }
            SlashScreenCountNoSync = value;
        }
    }

    #endregion Slash Screen
}
