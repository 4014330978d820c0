/*
 * Holds one hero statistic, its base value and its per-level increase, filled field by field or
 * through the three-argument constructor.
 */
using Assets._Common;

public class HeroStat
{
    public StatisticType StatType;

    public float StatValue;

    public float StatLevelUpValue;

    public HeroStat() { }

    public HeroStat(StatisticType statType, float statValue, float statLevelUpValue) 
    {
        StatType = statType;
        StatValue = statValue;
        StatLevelUpValue = statLevelUpValue;
    }
}
