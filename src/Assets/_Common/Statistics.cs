using System;
using System.Collections.Generic;
using System.Linq;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Pathfinding.Serialization.JsonFx;

namespace Assets._Common
{
    /// <summary>
    /// Data for base statistics.
    /// </summary>
    [Serializable]
    public class Statistics
    {
        /// <summary>
        /// Order matches what Initialize builds; AddStat re-sorts by enum value, which may differ
        /// from this list.
        /// </summary>
        public static StatisticType[] AllStatisticTypes =
        {
            StatisticType.Damage,
            StatisticType.Health,
            StatisticType.AttackSpeed,
            StatisticType.MovementSpeed,
            StatisticType.Armor,
            StatisticType.MagicResist,
            StatisticType.Mana,
            StatisticType.HealthRegen,
            StatisticType.ManaRegen,
            StatisticType.Vampirism,
            StatisticType.AttackRange,
            StatisticType.AbilityPower,
            StatisticType.Expertise,
            StatisticType.CooldownReduction,
            StatisticType.ChanceToBeSeen,
            StatisticType.Distortion,
            StatisticType.VisibilityRange
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="Statistics"/> class.
        /// </summary>
        public Statistics()
        {
            Stats = new List<Statistic>();
        }

        /// <summary>
        /// Gets the stats.
        /// </summary>
        /// <value>
        /// The stats.
        /// </value>
        public List<Statistic> Stats { get; private set; }

        /// <summary>
        /// Initializes the list so all types are contained and are 0. Clears list!!!
        /// </summary>
        public Statistics Initialize()
        {
            // Drops existing entries, then adds one zero stat per type in AllStatisticTypes.
            Stats.Clear();
            foreach (var statType in AllStatisticTypes)
            {
                Stats.Add(new Statistic(statType, 0, false));
            }
            return this;
        }

        /// <summary>
        /// Orders by stat type.
        /// </summary>
        private void OrderByType()
        {
            // Rebuilds the list, so any reference to the old Stats list goes stale.
            Stats = Stats.OrderBy(stat => stat.Type).ToList();
        }

        /// <summary>
        /// Adds the stat, or updates the existing stat of the same type.
        /// </summary>
        /// <param name="statistic">The statistic.</param>
        public void AddStat(Statistic statistic, bool addValueToCurrent = false)
        {
            if (statistic == null || Stats == null)
                return;
            // At most one stat per type is kept; the first match is updated in place.
            Statistic found = Stats.FirstOrDefault(stat => stat != null && stat.Type == statistic.Type);
            if (found != null)
            {
                if (addValueToCurrent)
                {
                    var index = Stats.IndexOf(found);
                    // + gives null when types differ; here they match, so the slot is replaced
                    // with a new object.
                    found += statistic;
                    Stats[index] = found;
                }
                else
                {
                    // Overwrites the fields of the existing object, so anyone holding that
                    // instance sees the new values.
                    Statistic.Copy(statistic, found);
                }
                return;
            }
            Stats.Add(statistic);
            // The list is re-sorted only when a new type is added, and it is a new list each time.
            Stats = Stats.OrderBy(stat => stat.Type).ToList();
        }

        /// <summary>
        /// Removes the stat with given type.
        /// </summary>
        public void RemoveStat(StatisticType type)
        {
            // Removes only the first stat of that type.
            var stat = Stats.FirstOrDefault(stat1 => stat1.Type == type);
            if (stat != null)
            {
                Stats.Remove(stat);
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get { return Stats.Count; }
        }
        
        /// <summary>
        /// Sum up the specified statistics collections.
        /// </summary>
        /// <param name="largerStatistics">Bigger collection.</param>
        /// <param name="smallerStatistics">Smaller collection.</param>
        /// <param name="dontSumUnique">if set to <c>true</c> [dont sum unique].</param>
        /// <returns>Sum of both collections.</returns>
        public static Statistics SumStats(Statistics largerStatistics, Statistics smallerStatistics, bool dontSumUnique = false)
        {
            // The sum in this case is the first larger plus what of intersection is in smaller.
            var result = new Statistics();
            List<Statistic> smaller = smallerStatistics.Stats;
            // Output index i lines up with the larger list only while every Add appends at the
            // end, which requires the larger list to be sorted by type with no repeats.
            for (var i = 0; i < largerStatistics.Count; i++)
            {
                result.AddStat(new Statistic(largerStatistics.Stats[i].Type, largerStatistics.Stats[i].Value,
                        largerStatistics.Stats[i].Unique, largerStatistics.Stats[i].GivesPercent), false);
                foreach (Statistic statistic in smaller)
                {
                    if (statistic.Type == largerStatistics.Stats[i].Type)
                    {
                        // With the flag set, a pair where either side is Unique keeps the larger
                        // list's value without adding.
                        if (!dontSumUnique || (!statistic.Unique && !largerStatistics.Stats[i].Unique))
                        {
                            // Types found only in smaller are dropped, and a repeated type in
                            // smaller replaces the result instead of adding to it.
                            result.Stats[i] = statistic + largerStatistics.Stats[i];
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Substracts the stats.
        /// </summary>
        /// <param name="largerStatistics">The larger statistics.</param>
        /// <param name="smallerStatistics">The smaller statistics.</param>
        /// <param name="dontSubUnique">if set to <c>true</c> [dont sub unique].</param>
        /// <returns></returns>
        public static Statistics SubstractStats(Statistics largerStatistics, Statistics smallerStatistics, bool dontSubUnique = false)
        {
            // The difference in this case is the larger statistics minus the part of smaller statistics that is also in larger (skipping that which is only in smaller)
            var result = new Statistics();
            List<Statistic> smaller = smallerStatistics.Stats;
            for (var i = 0; i < largerStatistics.Count; i++)
            {
                result.AddStat(new Statistic(largerStatistics.Stats[i].Type, largerStatistics.Stats[i].Value,
                        largerStatistics.Stats[i].Unique, largerStatistics.Stats[i].GivesPercent), false);
                foreach (Statistic statistic in smaller)
                {
                    if (statistic.Type == largerStatistics.Stats[i].Type)
                    {
                        if (!dontSubUnique || (!statistic.Unique && !largerStatistics.Stats[i].Unique))
                        {
                            // Same index alignment as SumStats; the result is larger minus
                            // smaller.
                            result.Stats[i] = largerStatistics.Stats[i] - statistic;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Compares two statistics to see if they contain same types and same order (types).
        /// </summary>
        /// <param name="stats1">The stats1.</param>
        /// <param name="stats2">The stats2.</param>
        /// <returns>Bool that's true if given statistics containsame types in the same order.</returns>
        public static bool SameOrder(Statistics stats1, Statistics stats2)
        {
            if (stats1.Count != stats2.Count)
                return false;
            for (int i = 0; i < stats1.Count; i++)
            {
                // Compares by position, so lists holding the same types in a different order count
                // as different.
                if (stats1.GetStatistic(i).Type != stats2.GetStatistic(i).Type)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the statistic on given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>Statistic on given index or null if such index doesn't exists.</returns>
        public Statistic GetStatistic(int index)
        {
            if (index < 0 || index >= Stats.Count)
                return null;
            return Stats[index];
        }

        /// <summary>
        /// Gets the statistic of given type.
        /// </summary>
        /// <returns>Statistic of given type or a zero statistic if such type isn't contained.</returns>
        public Statistic GetStatistic(StatisticType statType)
        {
            // A missing type yields a new zero stat that is not added to the list, so changing it
            // has no effect on this collection.
            return Stats.FirstOrDefault(stat => stat.Type == statType) ?? new Statistic(statType, 0, false);
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns>Deep copy of itself.</returns>
        public Statistics Copy()
        {
            var result = new Statistics();
            foreach (var stat in Stats)
            {
                // New objects keep Type, Value, Unique and GivesPercent; IsFlatValue is not
                // copied.
                result.AddStat(new Statistic(stat.Type, stat.Value, stat.Unique, stat.GivesPercent), false);
            }
            return result;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var retVal = string.Empty;
            foreach (Statistic stat in Stats)
            {
                // Zero-valued stats are left out of the text.
                if (stat.Value != 0)
                    retVal = retVal + stat.ToString() + ". ";
            }
            return retVal;
        }

        /// <summary>
        /// Types missing from the list map to 0 through GetStatistic.
        /// </summary>
        public PreferenceBoost ToPreferenceBoost()
        {
            return new PreferenceBoost
            {
                abilityPower = GetStatistic(StatisticType.AbilityPower).Value,
                armor = GetStatistic(StatisticType.Armor).Value,
                attack = GetStatistic(StatisticType.Damage).Value,
                attackRange = GetStatistic(StatisticType.AttackRange).Value,
                attackSpeed = GetStatistic(StatisticType.AttackSpeed).Value,
                chanceToBeSeen = GetStatistic(StatisticType.ChanceToBeSeen).Value,
                cooldownReduction = GetStatistic(StatisticType.CooldownReduction).Value,
                distortion = GetStatistic(StatisticType.Distortion).Value,
                expertise = GetStatistic(StatisticType.Expertise).Value,
                lifeRegen = GetStatistic(StatisticType.HealthRegen).Value,
                magicResistance = GetStatistic(StatisticType.MagicResist).Value,
                manaRegen = GetStatistic(StatisticType.ManaRegen).Value,
                maxLife = GetStatistic(StatisticType.Health).Value,
                maxMana = GetStatistic(StatisticType.Mana).Value,
                moveSpeed = GetStatistic(StatisticType.MovementSpeed).Value,
                vampirism = GetStatistic(StatisticType.Vampirism).Value,
                visibilityRange = GetStatistic(StatisticType.VisibilityRange).Value,
            };
        }
    }
}
