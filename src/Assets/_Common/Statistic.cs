using System;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Manager;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace Assets._Common
{
    /// <summary>
    /// Stat of a character.
    /// </summary>
    [Serializable]
    public class Statistic
    {
        /// <summary>
        /// Used only by operator ==; the Equals and GetHashCode pair compares Value exactly.
        /// </summary>
        private static readonly double StatisticTolerance = 0.01f;

        /// <summary>
        /// Initializes a new instance of the <see cref="Statistic"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <param name="unique">if set to <c>true</c> [unique].</param>
        /// <param name="givesPercentage">if set to <c>true</c> [gives percentage].</param>
        /// <param name="isFlatValue">if set to <c>true</c> value is not percentage but metric value.</param>
        public Statistic(StatisticType type, float value, bool unique = false, bool givesPercentage = false, bool isFlatValue = false)
        {
            Type = type;
            Value = value;
            Unique = unique;
            GivesPercent = givesPercentage;
            IsFlatValue = isFlatValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Statistic"/> class.
        /// </summary>
        [Obsolete("Use second constructor this one is for serializator.")]
        public Statistic()
        {
            
        }

        [JsonIgnore]
        private bool _triedToLoclize = false;

        [JsonIgnore]
        private string _localizedName = string.Empty;

        public StatisticType Type
        {
            get;
            set;
        }

        public float Value
        {
            get;
            set;
        }

        public bool Unique
        {
            get;
            set;
        }

        public bool GivesPercent
        {
            get;
            set;
        }

        public bool IsFlatValue
        {
            get;
            set;
        }


        public string LocalizationKey
        {
            get
            {
                return Type.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the name of the localized.
        /// </summary>
        /// <value>
        /// The name of the localized.
        /// </value>
        [JsonIgnore]
        public string LocalizedName
        {
            get
            {
                // The lookup runs once; after that, even an empty result is kept and not looked up
                // again.
                if (!_triedToLoclize && _localizedName.IsEmptyOrNull())
                {
                    _localizedName = dfLanguageManager.GetValue(LocalizationKey);
                    _triedToLoclize = true;
                }

                return _localizedName;
            }
            set
            {
                _localizedName = value;
                // Setting a value, even an empty one, blocks any later lookup.
                _triedToLoclize = true;
            }
        }

        /// <summary>
        /// Copies the specified statistic1 data to statistic2.
        /// </summary>
        /// <param name="stat1">The statistic1.</param>
        /// <param name="stat2">The statistic2.</param>
        public static void Copy(Statistic stat1, Statistic stat2)
        {
            if (stat1 == null || stat2 == null)
                return;

            stat2.Type = stat1.Type;
            stat2.Unique = stat1.Unique;
            stat2.Value = stat1.Value;
            stat2.GivesPercent = stat1.GivesPercent;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected bool Equals(Statistic other)
        {
            // Exact float comparison that ignores GivesPercent, so it can disagree with operator
            // ==, which uses a tolerance and checks GivesPercent.
            return Type == other.Type && Value.Equals(other.Value) && Unique.Equals(other.Unique);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            // Casting to object avoids recursing into the overloaded == operator.
            return Equals((Statistic) obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same three fields that Equals compares, so equal objects hash alike.
                var hashCode = (int) Type;
                hashCode = (hashCode*397) ^ Value.GetHashCode();
                hashCode = (hashCode*397) ^ Unique.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            string retVal = TypeToString() + ": " + Value;
            return retVal;
        }

        public string TypeToString(EnergyType energyType = EnergyType.Mana)
        {
            string retVal = string.Empty;

            // Mana and ManaRegen are named after the hero's energy type; None skips to the generic
            // key lookup.
            if (Type == StatisticType.Mana && energyType != EnergyType.None)
            {
                switch (energyType)
                {
                    case EnergyType.Mana:
                        retVal = LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.MANA_POINTS);
                        break;
                    case EnergyType.Focus:
                        retVal = LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.FOCUS_POINTS);
                        break;
                    case EnergyType.Stamina:
                        retVal = LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.STAMINA_POINTS);
                        break;
                }
            }
            else if (Type == StatisticType.ManaRegen && energyType != EnergyType.None)
            {
                switch (energyType)
                {
                    case EnergyType.Mana:
                        retVal = LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.MANAREGEN_POINTS);
                        break;
                    case EnergyType.Focus:
                        retVal = LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.FOCUSREGEN_POINTS);
                        break;
                    case EnergyType.Stamina:
                        retVal = LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.STAMINAREGEN_POINTS);
                        break;
                }
            }

            // Any type, and any energy-type case that yields nothing, falls back to the key equal
            // to the enum name.
            if (retVal.IsEmptyOrNull())
            {
                retVal = LanguageManager.GetLocalizedString(LocalizationKey);
            }


            // Hard-coded English names used only when localization returned nothing;
            // VisibilityRange and ChanceToBeSeen repeat the same lookup and can stay empty.
            if (retVal.IsEmptyOrNull())
            {
                switch (Type)
                {
                    case StatisticType.AbilityPower:
                        retVal = "Power";
                        break;

                    case StatisticType.MagicResist:
                        retVal = "Resistance";
                        break;

                    case StatisticType.HealthRegen:
                        retVal = "Health Regen";
                        break;

                    case StatisticType.ManaRegen:
                        retVal = "Mana Regen";
                        break;

                    case StatisticType.MovementSpeed:
                        retVal = "Movement Speed";
                        break;

                    case StatisticType.AttackSpeed:
                        retVal = "Attack Speed";
                        break;

                    case StatisticType.AttackRange:
                        retVal = "Attack Range";
                        break;

                    case StatisticType.CooldownReduction:
                        retVal = "Cooldown Reduction";
                        break;
                    case StatisticType.VisibilityRange:
                        retVal = LanguageManager.GetLocalizedString(LocalizationKey);
                        break;

                    case StatisticType.ChanceToBeSeen:
                        retVal = LanguageManager.GetLocalizedString(LocalizationKey);
                        break;

                    default:
                        retVal = Type.ToString();
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets a value indicating whether this statistic is negative value (redusce type of)
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is negative valued; otherwise, <c>false</c>.
        /// </value>
        public bool IsNegativeValued
        {
            get { return Value < 0; }
        }

        /// <summary>
        /// Determines whether the specified type is base percentage.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if the specified type is base percentage; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsBasePercentage(StatisticType type)
        {
            // These types are stored as fractions and shown as percent even as base values, e.g.
            // 0.25 armor gives "25%".
            switch (type)
            {
                case StatisticType.Armor:
                case StatisticType.MagicResist:
                case StatisticType.Vampirism:
                case StatisticType.Expertise:
                case StatisticType.CooldownReduction:
                case StatisticType.Distortion:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether the specified type is percentage increase.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if the specified type is percentage increase; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsIncreasePercent(StatisticType type)
        {
            // Also includes Mana, so a mana bonus is shown as a percent increase rather than a
            // flat amount.
            switch (type)
            {
                case StatisticType.Armor:
                case StatisticType.MagicResist:
                case StatisticType.Mana:
                case StatisticType.Vampirism:
                case StatisticType.Expertise:
                case StatisticType.CooldownReduction:
                case StatisticType.Distortion:    
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Values to string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="addValue">The add value.</param>
        /// <param name="type">The type.</param>
        /// <param name="displayType">Type of the display.</param>
        /// <param name="isPercentageValue">if set to <c>true</c> value is percentage not flat value.</param>
        /// <returns></returns>
        public static string ValueToString(float value, float addValue, StatisticType type, StatisticDisplayType displayType, bool isPercentageValue = false)
        {
            // Speeds are scaled by 100 before formatting, e.g. 1.2 attack speed shows as "120"
            // when flat, or 0.1 on the percent path shows as "1000%".
            int multiply = 1;
            if (type == StatisticType.MovementSpeed || type == StatisticType.AttackSpeed)
                multiply = 100;
            switch (displayType)
            {
                case StatisticDisplayType.Base:
                    if (IsBasePercentage(type))
                        return ValuteToStringAsPercent(multiply * SumStatsForDisplay(type, value, addValue), type);
                    break;
                case StatisticDisplayType.Increase:
                    // The percent branch adds plainly; only the flat fallback below passes
                    // isPercentageValue on to multiply.
                    if (isPercentageValue || IsIncreasePercent(type))
                        return ValuteToStringAsPercent(multiply * SumStatsForDisplay(type, value, addValue), type);
                    break;
            }
            // With isPercentageValue the flat path multiplies, e.g. base 200 with add 0.1 gives
            // 200 × 1.1 = 220.
            return ValueToStringAsFlat(multiply * SumStatsForDisplay(type, value, addValue, isPercentageValue));
        }

        /// <summary>
        /// Sum up statistics for display.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="baseVale">Base value.</param>
        /// <param name="addValue">Value to be added.</param>
        /// <param name="isAddingPercentageValue">if set to <c>true</c> value to be added is percentage.</param>
        /// <returns>Final value.</returns>
        public static float SumStatsForDisplay(StatisticType type, float baseVale, float addValue = 0, bool isAddingPercentageValue = false)
        {
            var retVal = baseVale;
            if (isAddingPercentageValue)
                return retVal * (addValue + 1);
            else
                return retVal + addValue;
        }

        /// <summary>
        /// Returns stat as a string for displaying to player. Takes stat type into consideration.
        /// </summary>
        /// <param name="displayType">Stat display type.</param>
        /// <param name="addValue">Value to add to current.</param>
        /// <returns>Stat to string.</returns>
        [Obsolete("Use ValueToString().")]
        public string ToString(StatisticDisplayType displayType, float addValue = 0)
        {
            switch (displayType)
            {
                case StatisticDisplayType.Base:
                    if (IsBasePercentage(Type))
                        return ValuteToStringAsPercent(SumStatsForDisplay(addValue), Type);
                    break;
                case StatisticDisplayType.Increase:
                    if (IsIncreasePercent(Type))
                        return ValuteToStringAsPercent(SumStatsForDisplay(addValue), Type);
                    break;
            }
            return ValueToStringAsFlat(SumStatsForDisplay(addValue));
        }

        /// <summary>
        /// Sum up statistics for display.
        /// </summary>
        /// <param name="val">Value to add.</param>
        /// <returns>Final value.</returns>
        private float SumStatsForDisplay(float val)
        {
            float retVal = Value;
            switch (Type)
            {
                case StatisticType.Mana:
                case StatisticType.ManaRegen:
                    // Here val is a fractional bonus: Value 100 with val 0.2 gives 120.
                    return retVal * (val + 1);
                default:
                    return retVal + val;
            }
        }

        /// <summary>
        /// Converts value to string as flat.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string ValueToStringAsFlat(float value)
        {
            // Rounded to 3 decimals, using the current culture's number format.
            return Math.Round(value, 3).ToString();
        }

        /// <summary>
        /// Valutes to string as percent.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="statType">Type of the stat.</param>
        /// <returns></returns>
        private static string ValuteToStringAsPercent(float value, StatisticType statType)
        {
            switch (statType)
            {
                case StatisticType.Armor:
                case StatisticType.MagicResist:
                    // Armor and resist are shown to 1 decimal (0.1234 → "12.3%"), other types to 2
                    // decimals ("12.34%").
                    return (Math.Round(value*100, 1) + "%");

                default:
                    return (Math.Round(value*100, 2) + "%");
            }
        }

        /// <summary>
        /// Implements the +
        /// </summary>
        /// <param name="stat1">The stat1.</param>
        /// <param name="stat2">The stat2.</param>
        /// <returns>Statistic that is a sum of stat1+stat2.</returns>
        public static Statistic operator +(Statistic stat1, Statistic stat2)
        {
            // Stats of different types cannot be combined and give null, so callers must check the
            // result.
            if (stat1 == null || stat2 == null || stat1.Type != stat2.Type)
                return null;
            bool percentVal = stat1.GivesPercent;
            if (stat1.GivesPercent != stat2.GivesPercent)
            {
                // A zero-valued stat1 is treated as empty, so the result takes stat2's percent
                // flag; otherwise stat1's flag wins.
                if (Mathf.Abs(stat1.Value) < 0.0001f)
                {
                    percentVal = stat2.GivesPercent;
                }
            }
            // The result is a new object with IsFlatValue false, so that flag is lost.
            return new Statistic(stat1.Type, (stat1.Value + stat2.Value), (stat1.Unique || stat2.Unique), percentVal);
        }

        /// <summary>
        /// Implements the -
        /// </summary>
        /// <param name="stat1">The stat1.</param>
        /// <param name="stat2">The stat2.</param>
        /// <returns>Statistic that is a stat1-stat2.</returns>
        public static Statistic operator -(Statistic stat1, Statistic stat2)
        {
            // Same rules as +; the result takes stat1's flag unless stat1 is zero.
            if (stat1 == null || stat2 == null || stat1.Type != stat2.Type)
                return null;
            bool percentVal = stat1.GivesPercent;
            if (stat1.GivesPercent != stat2.GivesPercent)
            {
                if (Mathf.Abs(stat1.Value) < 0.0001f)
                {
                    percentVal = stat2.GivesPercent;
                }
            }
            return new Statistic(stat1.Type, (stat1.Value - stat2.Value), (stat1.Unique || stat2.Unique), percentVal);
        }

        /// <summary>
        /// Implements the ==
        /// </summary>
        /// <param name="stat1">The stat1.</param>
        /// <param name="stat2">The stat2.</param>
        /// <returns>
        /// Bool that if given stats are identical else or not.
        /// </returns>
        public static bool operator ==(Statistic stat1, Statistic stat2)
        {
            if (ReferenceEquals(stat1, stat2))
            {
                return true;
            }
            if (((object) stat1 == null) || ((object) stat2 == null))
            {
                return false;
            }
            // Values within 0.01 count as equal, e.g. 1.004 == 1.0, so == can be true where Equals
            // is false.
            return stat1.Unique == stat2.Unique && stat1.GivesPercent == stat2.GivesPercent && Math.Abs(stat1.Value - stat2.Value) < StatisticTolerance && stat1.Type == stat2.Type;
        }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="stat1">The stat1.</param>
        /// <param name="stat2">The stat2.</param>
        /// <returns>
        /// Bool that represents if given stats are diffrent.
        /// </returns>
        public static bool operator !=(Statistic stat1, Statistic stat2)
        {
            return !(stat1 == stat2);
        }

    }
}
