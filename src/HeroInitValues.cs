/*
 * Holds a hero's definition data, adding skin, style, skills and proficiencies to the inherited
 * move-and-attack values. Two Statistics sets are built lazily on first access: base stats from
 * the inherited and shared fields, and per-level increments from afterLvlBoost. Both builds need
 * afterLvlBoost, and flags make each run once. It also caches the out-of-game equipment this hero
 * may use. Fields marked JsonIgnore are runtime state that JsonFx leaves out of serialization.
 */
using System.Collections.Generic;
using System.Linq;

using Assets._Common;
using Assets._Debug;
using Assets._OutGame;
using Assets._Skins;

using Pathfinding.Serialization.JsonFx;


[System.Serializable]
public class HeroInitValues : MoveAttackerInitValues
{
	public string skinName;
	public HeroStyle style;
	public HeroFightStyle fightStyle;

	public EnergyType energyType;

	public bool notUsingUltimateSkill;

	public string skill1;
	public string skill2;
	public string skill3;
	public string skill4;

	public string[] skillStances1;
	public string[] skillStances2;
	public string[] skillStances3;
	public string[] skillStances4;

	/// <summary>
	/// Caches and flags below are built at runtime, so they are kept out of JSON.
	/// </summary>
	[JsonIgnore]
	private List<EquipmentItem> _characterOutGameAvilableItems;

	[JsonIgnore]
	private Statistics _baseHerStatistics;
	[JsonIgnore]
	private Statistics _levelUpHeroStats;
	[JsonIgnore]
	private bool _isInitedStats;
	[JsonIgnore]
	private bool _isInitedLevelUpStats;

	public List<HeroInitProficiency> proficienciesTiers;

	public bool isUsedInGame = true;

	public HeroInitValues()
	{
		SkinParams = new Assets._Skins.HeroParams();

		_baseHerStatistics = new Statistics();
		_levelUpHeroStats = new Statistics();
	}

	[JsonIgnore]
	public List<EquipmentItem> HeroOutGameAvilableItems
	{
		get
		{
			// Built once on first read: items tied to this hero's entityName plus items with no
			// hero id, which any hero may use. Later changes to the inventory are not seen because
			// the filtered list is kept.
			return _characterOutGameAvilableItems ??
				  (_characterOutGameAvilableItems = InitDataManager.instance.OutGameInventoryItems.Where(item => item.HeroDefId == entityName || item.HeroDefId.IsEmptyOrNull()).ToList());
		}
	}

	[JsonIgnore]
	public HeroParams SkinParams { get; set; }

	[JsonIgnore]
	public Statistics BaseHeroStats
	{
		get
		{
			// While afterLvlBoost is null this returns the empty set made in the constructor and
			// retries on the next access.
			if (!_isInitedStats && afterLvlBoost != null)
			{
				InitHeroStats();
			}

			return _baseHerStatistics;
		}
	}

	[JsonIgnore]
	public Statistics LevelUpHeroStats
	{
		get
		{
			if (!_isInitedLevelUpStats && afterLvlBoost != null)
			{
				InitLevelUpHeroStats();
			}

			return _levelUpHeroStats;
		}
	}

	/// <summary>
	/// Requires afterLvlBoost even though the base values do not read it, so base and level-up
	/// stats become available under the same condition.
	/// </summary>
	public void InitHeroStats()
	{
		if (afterLvlBoost == null)
		{
			DebugManager.LogError("afterLvlBoost is not initialized!");
			return;
		}
		// The flag keeps a second call from adding every stat again.
		if (_isInitedStats)
			return;

		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.Armor, armor, false, false, false), false);
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.AttackRange, attackRange, false, false, false), false);
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.AttackSpeed, attackSpeed, false, false, false), false);
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.Damage, damage, false, false, false), false);
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.Health, maxLife, false, false, false), false);
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.HealthRegen, lifeRegen, false, false, false), false);
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.MagicResist, magicResistance, false, false, false), false);

		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.Mana, maxMana, false, false, false), false);
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.AbilityPower, abilityPower, false, false, false), false);
		// Cooldown reduction and vampirism have no base value in the definition and start at 0.
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.CooldownReduction, 0, false, false, false), false);
		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.ManaRegen, manaRegen, false, false, false), false);

		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.MovementSpeed, moveSpeed, false, false, false), false);

		_baseHerStatistics.AddStat(new Statistic(Assets._Common.StatisticType.Vampirism, 0, false, false, false), false);

		_isInitedStats = true;
	}

	public void InitLevelUpHeroStats()
	{
		if (afterLvlBoost == null)
		{
			DebugManager.LogError("afterLvlBoost is not initialized!");
			return;
		}

		if (_isInitedLevelUpStats)
			return;

		// Each stat mirrors a base stat; damage grows by afterLvlBoost.attack and vampirism by
		// afterLvlBoost.vampirism, while cooldown reduction gains nothing per level.
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.Armor, afterLvlBoost.armor, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.AttackRange, afterLvlBoost.attackRange, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.AttackSpeed, afterLvlBoost.attackSpeed, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.Damage, afterLvlBoost.attack, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.Health, afterLvlBoost.maxLife, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.HealthRegen, afterLvlBoost.lifeRegen, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.MagicResist, afterLvlBoost.magicResistance, false, false, false), false);

		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.Mana, afterLvlBoost.maxMana, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.AbilityPower, afterLvlBoost.abilityPower, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.ManaRegen, afterLvlBoost.manaRegen, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.CooldownReduction, 0, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.MovementSpeed, afterLvlBoost.moveSpeed, false, false, false), false);
		_levelUpHeroStats.AddStat(new Statistic(Assets._Common.StatisticType.Vampirism, afterLvlBoost.vampirism, false, false, false), false);

		_isInitedLevelUpStats = true;
	}
}
