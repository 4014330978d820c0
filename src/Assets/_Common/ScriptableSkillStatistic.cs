/*
 * Formats one skill statistic, such as a cooldown, damage or radius, as a line of rich-text markup
 * for skill descriptions. The value comes from a plain number, from an expression evaluated by
 * SkillManager.Interpreter, or from a SkillData field when Values is empty. ToString(displayType,
 * ...) builds the icon with GetIcon, the label from LocalizedName and the value color from
 * GetColor. It then writes a value that GetCustomizedValue may adjust and that is scaled for
 * percentages. The Lobby display lists the distinct result of every level, while other displays
 * evaluate a single level. LocalizedName always reads LanguageManager.instance, so that manager
 * must exist before a description is built.
 */
using Assets._Manager;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Assets._Common
{
    /// <summary>
    /// Unity's serializer stores the [SerializeField] fields, while the [JsonIgnore] members,
    /// including the cached LocalizedName, are left out of the JsonFx form and are rebuilt at
    /// runtime.
    /// </summary>
    [Serializable]
    public class ScriptableSkillStatistic
    {
        /// <summary>
        /// Leaves every field at its declared default; useInDescription is the only flag that
        /// starts true.
        /// </summary>
        public ScriptableSkillStatistic()
        {
        }

        /// <summary>
        /// Sets only the value text and the scriptable flag; Type keeps the enum's default value
        /// and must be assigned separately before the statistic can pick a label, icon or SkillData
        /// field.
        /// </summary>
        public ScriptableSkillStatistic(string valuesStr, bool isScriptable)
        {
            this.Values = valuesStr;
            this.IsScriptable = isScriptable;
        }

        [JsonIgnore]
        private bool initedDictionary;

        /// <summary>
        /// Fallback English labels keyed by the enum member name, the same string as
        /// LocalizationKey. LocalizedName reads them only when LanguageManager returns nothing or
        /// echoes the key back. The dictionary is static, so all instances share it, and a type
        /// missing here falls back to its raw enum name. Some labels differ from their member
        /// names: WallLength shows as "Wall Width" and HPCostPerSecond as "Health Cost". The
        /// collection initializer calls Add, so a repeated key would throw while the type is being
        /// initialised.
        /// </summary>
        [JsonIgnore]
        public static Dictionary<string, string> defaultTranslation = new Dictionary<string, string>() {
            { SkillDescriptionStatisticType.ConeAngle.ToString(), "Cone Angle"},
            { SkillDescriptionStatisticType.AbsorbInstances.ToString(),"Absorb Instances"  },
            { SkillDescriptionStatisticType.MovementSpeedBonus.ToString(),"Movement Speed Bonus"  },
            { SkillDescriptionStatisticType.DamagePerSecond.ToString(),"Damage per second"  },
            { SkillDescriptionStatisticType.CresentDamage.ToString(),"Cresent Damage"  },
            { SkillDescriptionStatisticType.TrailDamage.ToString(),"Trail Damage"  },
            { SkillDescriptionStatisticType.TrailUptime.ToString(),"Trail Uptime"  },
            { SkillDescriptionStatisticType.ExplosionDamage.ToString(),"Explosion Damage"  },
            { SkillDescriptionStatisticType.WallUptime.ToString(),"Wall Uptime"  },
            { SkillDescriptionStatisticType.RootDuration.ToString(),"Root Duration"  },
            { SkillDescriptionStatisticType.CastTime.ToString(),"Cast Time"  },
            { SkillDescriptionStatisticType.BarrageWidth.ToString(),"Barrage Width"  },
            { SkillDescriptionStatisticType.SunderArmor.ToString(),"Sunder Armor"  },
            { SkillDescriptionStatisticType.BreachUptime.ToString(),"Breach Uptime"  },
            { SkillDescriptionStatisticType.SlowUptime.ToString(),"Slow Uptime"  },
            { SkillDescriptionStatisticType.SlowPerBreach.ToString(),"Slow per breach"  },
            { SkillDescriptionStatisticType.HealPerEnemy.ToString(),"Heal per enemy caught"  },
            { SkillDescriptionStatisticType.DamagePerBreach.ToString(),"Damage per Breach"  },
            { SkillDescriptionStatisticType.DamageNova.ToString(),"Damage (Nova)"  },
            { SkillDescriptionStatisticType.RadiusNova.ToString(),"Radius (Nova)"  },
            { SkillDescriptionStatisticType.SlowNova.ToString(),"Slow (Nova)"  },
            { SkillDescriptionStatisticType.DamagePillar.ToString(),"Damage (Pillar)"  },
            { SkillDescriptionStatisticType.RadiusPillar.ToString(),"Radius (Pillar)"  },
            { SkillDescriptionStatisticType.StunPillar.ToString(),"Stun (Pillar)"  },
            { SkillDescriptionStatisticType.UptimeChanneling.ToString(),"Uptime (Channeling)"  },
            { SkillDescriptionStatisticType.DamageMeteor.ToString(),"Damage (Meteor)"  },
            { SkillDescriptionStatisticType.DamageExplosion.ToString(),"Damage (Explosion)"  },
            { SkillDescriptionStatisticType.UptimeGargoyle.ToString(),"Uptime (Gargoyle)"  },
            { SkillDescriptionStatisticType.DamageWall.ToString(),"Damage (Wall)"  },
            { SkillDescriptionStatisticType.DamageSpire.ToString(),"Damage (Spire)"  },
            { SkillDescriptionStatisticType.RadiusSpire.ToString(),"Radius (Spire)"  },
            { SkillDescriptionStatisticType.DamagePerHalfSecond.ToString(),"Damage per half second"  },
            { SkillDescriptionStatisticType.SlashDamage.ToString(),"Slash Damage"  },
            { SkillDescriptionStatisticType.FinalSlashDamage.ToString(),"Final Slash Damage"  },
            { SkillDescriptionStatisticType.SlashRange.ToString(),"Slash Range"  },
            { SkillDescriptionStatisticType.FinalSlashRange.ToString(),"Final Slash Range"  },
            { SkillDescriptionStatisticType.LifeTime.ToString(),"Life Time"  },
            { SkillDescriptionStatisticType.AttackBonus.ToString(),"Attack Bonus"  },
            { SkillDescriptionStatisticType.HealPerSecond.ToString(),"Heal per second"  },
            { SkillDescriptionStatisticType.AdditionalDamagePerLevel.ToString(),"Additional Damage per level"  },
            { SkillDescriptionStatisticType.PowerBoost.ToString(),"Power Boost"  },
            { SkillDescriptionStatisticType.DamageBoost.ToString(),"Damage Boost"  },
            { SkillDescriptionStatisticType.ManaRegenPerSecond.ToString(),"Mana Regeneration per second"  },
            { SkillDescriptionStatisticType.DamageDualWield.ToString(),"Damage (Dual Wield)"  },
            { SkillDescriptionStatisticType.HPCostPerSecond.ToString(),"Health Cost"  },
            { SkillDescriptionStatisticType.ManaCostPerSecond.ToString(),"Mana cost per second"  },
            { SkillDescriptionStatisticType.WallLength.ToString(),"Wall Width"  },
            { SkillDescriptionStatisticType.DamageDecraseOnNextHit.ToString(),"Damage decrease with each explosion"  },
            { SkillDescriptionStatisticType.Troll1stEqRange.ToString(),"Radius"  },
            { SkillDescriptionStatisticType.SlowAttack.ToString(),"Slow Attack"  },
            {SkillDescriptionStatisticType.Pullback.ToString(),"Pull"  },
            { SkillDescriptionStatisticType.Vampirism.ToString(),"Vampirism"  },
            { SkillDescriptionStatisticType.PowerBoostPerHeroLevel.ToString(),"Power Boost Per Hero Level"  },
            { SkillDescriptionStatisticType.DamageRaven.ToString(),"Damage Raven" },
            { SkillDescriptionStatisticType.DamageYenCage.ToString(),"Damage Cage" },
            
            { SkillDescriptionStatisticType.AttackSpeed.ToString(), "Attack Speed"},
            { SkillDescriptionStatisticType.DamageBuffPerEnemy.ToString(), "Damage Buff Per Enemy"},
        };

        /// <summary>
        /// Drives every per-type choice: the localization key, the fallback label, the icon, the
        /// value color and which SkillData field is read when Values is empty.
        /// </summary>
        [SerializeField]
        private SkillDescriptionStatisticType type;

        /// <summary>
        /// Holds a plain number, an expression passed to SkillManager.Interpreter.Calculate, or an
        /// empty or null string, meaning the value comes from SkillData through GetSkillDataValue.
        /// The customized non-scriptable Lobby branch parses it with the invariant culture, so a
        /// decimal point, not a comma, is required there.
        /// </summary>
        [SerializeField]        
        private string values;

        /// <summary>
        /// Only the Lobby display consults this flag; every other display sends a non-empty Values
        /// to the interpreter whether or not the flag is set.
        /// </summary>
        [SerializeField]
        private bool isScriptable;

        /// <summary>
        /// Tooltips show only statistics with this flag set, and the flag is one of the conditions
        /// for applying GetCustomizedValue.
        /// </summary>
        [SerializeField]
        private bool isCustomized;

        /// <summary>
        /// Indexes both the skill's customization list and the caller's customizationValues in
        /// GetCustomizedValue. The Range attribute limits only the inspector; the
        /// CustomizationIndex setter stores any value, and an index past the end of either list
        /// throws.
        /// </summary>
        [SerializeField]
        [Range(0, 2)]
        private int customizationIndex;

        /// <summary>
        /// When false, ToString returns an empty string for every display type.
        /// </summary>
        [SerializeField]
        private bool useInDescription = true;

        /// <summary>
        /// Raw unit text; read it through Unit to get the localized form.
        /// </summary>
        [SerializeField]
        private string unit;

        /// <summary>
        /// When set, computed values are multiplied by 100 and a "%" is appended, so 0.25 is shown
        /// as 25%. In the non-customized, non-scriptable Lobby branch the raw Values text is
        /// appended unscaled but still receives the "%".
        /// </summary>
        [SerializeField]
        private bool isPercentage;

        /// <summary>
        /// Exposed only through ShowNegatedValue; the sign flip in GetCustomizedValue reads the
        /// flag on the SkillCustomizationData, not this one.
        /// </summary>
        [SerializeField]
        private bool showNegatedValue;

        public SkillDescriptionStatisticType Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        public string Values
        {
            get
            {
                return values;
            }

            set
            {
                values = value;
            }
        }

        public bool IsScriptable
        {
            get
            {
                return isScriptable;
            }

            set
            {
                isScriptable = value;
            }
        }

        public bool IsCustomized
        {
            get
            {
                return isCustomized;
            }

            set
            {
                isCustomized = value;
            }
        }

        public int CustomizationIndex
        {
            get
            {
                return customizationIndex;
            }

            set
            {
                customizationIndex = value;
            }
        }

        public bool UseInDescription
        {
            get
            {
                return useInDescription;
            }

            set
            {
                useInDescription = value;
            }
        }
        
        /// <summary>
        /// Every read goes through localizeUnit, so the text follows the current language without
        /// caching, while the setter stores the raw form.
        /// </summary>
        public string Unit
        {
            get
            {
                return localizeUnit(unit);
            }
            set
            {
                unit = value;
            }
        }

        public bool IsPercentage
        {
            get
            {
                return isPercentage;
            }

            set
            {
                isPercentage = value;
            }
        }

        public bool ShowNegatedValue
        {
            get
            {
                return showNegatedValue;
            }

            set
            {
                showNegatedValue = value;
            }
        }


        /// <summary>
        /// The enum member name doubles as the LanguageManager key and as the defaultTranslation
        /// key.
        /// </summary>
        public string LocalizationKey
        {
            get
            {
                return Type.ToString();
            }
        }

        /// <summary>
        /// Resolves the label lazily and caches it together with the language it was resolved for.
        /// It tries the LanguageManager translation first. If that is empty or equals the key
        /// itself, it uses defaultTranslation, and failing that the raw enum name. The getter
        /// therefore never yields an empty label unless the setter stored one.
        /// </summary>
        [JsonIgnore]
        public string LocalizedName
        {
            // The second clause covers the first read when localizedLanguage's default value
            // already equals the current language, because the first clause is then false.
            get
            {
                // Re-localize when the language changes, but only bother to try once otherwise
                if (localizedLanguage != LanguageManager.instance.LanguageCode || (!_triedToLocalize && _localizedName.IsEmptyOrNull()))
                {
                    _localizedName = LanguageManager.GetLocalizedString(LocalizationKey);

                    // A translation equal to the key is treated as missing, the same as an empty
                    // one.
                    if (_localizedName.IsEmptyOrNull() || _localizedName == LocalizationKey)
                    {
                        // TryGetValue sets _localizedName to null when the key is absent, and the
                        // following step replaces that null with the enum name.
                        if (!defaultTranslation.TryGetValue(Type.ToString(), out _localizedName))
                        {
                            _localizedName = Type.ToString();
                        }
                    }

                    // Recording the language and the attempt stops further lookups until
                    // LanguageManager reports a different language code.
                    localizedLanguage = LanguageManager.instance.LanguageCode;
                    _triedToLocalize = true;
                }
                return _localizedName;
            }
            // A name set here lasts only while the recorded language matches the current one. A
            // language change, or a first read before any lookup when the default language value
            // differs from the current one, makes the getter look the name up again and overwrite
            // it.
            set
            {
                _localizedName = value;
                _triedToLocalize = true;
            }
        }

        [JsonIgnore]        
        private string _localizedName = string.Empty; // Used to indicate we have not tried to localize this name
        [JsonIgnore]        
        private bool _triedToLocalize = false;
        /// <summary>
        /// Holds the enum's default value until the first lookup records the current language.
        /// </summary>
        [JsonIgnore]        
        private dfLanguageCode localizedLanguage;        

        /// <summary>
        /// Produces "Type:Values", for example "Cooldown:5"; a null Values throws here because
        /// ToString is called on it.
        /// </summary>
        public override string ToString()
        {
            return Type.ToString() + ":" + Values.ToString();
        }

        /// <summary>
        /// Builds one description line as rich-text markup. It returns an empty string when the
        /// statistic is hidden or, for tooltips, not customized. skillData.customization must be
        /// non-null because it is copied with ToList before any branch. The text begins by closing
        /// a span, so the caller's markup is expected to have one open, and it ends inside the
        /// value span, which is left open.
        /// </summary>
        public string ToString(OutGameDisplayType displayType, SkillData skillData, List<int> customizationValues = null, Color32? defaultColor = null, AbilityCalculator.InterpretationData interpretationData = null)
        {
            // Don't return anything if we aren't to use this description in description.
            if (!UseInDescription)
            {
                return string.Empty;
            }

            // Don't return anything if we are trying to show a tooltip and this isn't customized.
            if (displayType == OutGameDisplayType.Tooltip && !IsCustomized)
            {
                return string.Empty;
            }

            // ToList always yields a list, so the null test on customizations below always passes;
            // the customized branches are really gated by isCustomized and customizationValues.
            List<SkillCustomizationData> customizations = skillData.customization.ToList();
            // Color for the label text; the value color comes from GetColor, which keeps this
            // color only for types it does not recolor.
            Color32 color = defaultColor.HasValue ? defaultColor.Value : (Color32)Color.white;
            var builder = new StringBuilder();

            // Layout: a line break, the icon in a white span, the label in the chosen color, then
            // an open span colored for the value.
            builder.Append("<br/></span><span style=\"color:#FFFFFF\">");
            builder.Append(GetIcon());
            builder.Append("</span><span style=\"color:#");
            // Each channel is written as two uppercase hex digits, so (255, 128, 0) becomes
            // FF8000, and alpha is dropped.
            builder.Append(color.r.ToString("X2"));
            builder.Append(color.g.ToString("X2"));
            builder.Append(color.b.ToString("X2"));
            builder.Append("\"> ");
            builder.Append(LocalizedName);
            builder.Append(": </span><span style=\"color:#");
            builder.Append(GetColor(color));
            builder.Append("\">");

            // The Lobby branch has three cases: a SkillData value, a fixed Values number, or an
            // expression evaluated per level. Each case ends with the unit, a "%" when
            // isPercentage is set, and a newline.
            if (displayType == OutGameDisplayType.Lobby)
            {
                // Not scriptable and no value is given, we use data from SkillData.
                if (GlobalExtensions.IsEmptyOrNull(Values) && !IsScriptable)
                {
                    // The SkillData value is not scaled for isPercentage; Scale already comes back
                    // multiplied by 100.
                    builder.Append(GetSkillDataValue(skillData, type).ToString());
                }

                // Not scriptable but we do have value.
                else if (!IsScriptable)
                {
                    // First, check if this stuff is customized. If so, then use customization values to calculate the final value and return.
                    if (isCustomized && customizations != null && customizationValues != null)
                    {
                         // Values must be a plain number here or float.Parse throws. Example:
                         // "0.25" with an additive percentage step of 0.05 and a stored choice of
                         // 3 gives 0.3, which is scaled to 30 and shown as 30% when the unit is
                         // empty.
                         float rawValue = float.Parse(Values, System.Globalization.CultureInfo.InvariantCulture);
                         float finalValue = GetCustomizedValue(rawValue, customizations, customizationValues);
                         if (isPercentage)
                         {
                             // Scaling comes after customization, so customization steps work on
                             // the stored fraction rather than on the displayed percentage.
                             finalValue *= 100;
                         }
                         builder.Append(Math.Round(finalValue, 2).ToString());
                    }
                    // Else, simply append.
                    else
                    {
                        // Appended exactly as written, with no parsing, rounding or percentage
                        // scaling.
                        builder.Append(Values);
                    }
                }

                // Scriptable, calculate the value in-position.
                else
                {
                    // Make sure in-game lobby shows correct information.
                    var descriptionStatsData = new AbilityCalculator.DescriptionStatsData();
                    // The passed interpretationData is replaced with a fresh one, so a caller's
                    // level has no effect in the Lobby; the loop sets the level itself.
                    interpretationData = new AbilityCalculator.InterpretationData(descriptionStatsData);

                    // Show the value for every level.
                    List<float> showedValues = new List<float>();
                    // Evaluates the statistic once for each level from 1 to skillData.MaxLevel; a
                    // MaxLevel below 1 leaves the list empty, and reading its first entry then
                    // throws.
                    for (int i = 1; i <= skillData.MaxLevel; i++)
                    {
                        interpretationData.descriptionStatsData.Level = i;

                        float value = 0;

                        // Meaning there's no custom value defined for this item.  We need to get it from SkillData.
                        if (GlobalExtensions.IsEmptyOrNull(Values))
                        {
                            value = GetSkillDataValue(skillData, type);
                        }
                        else
                        {
                            // The interpreter result is rounded to two decimals before any
                            // customization is applied, and it is rounded again when appended.
                            value = (float)Math.Round(SkillManager.Interpreter.Calculate(Values, interpretationData), 2);
                        }

                        if (isCustomized && customizations != null && customizationValues != null)
                        {
                            float customizedValue = GetCustomizedValue(value, customizations, customizationValues);
                            // Only this customized branch also scales MovementSpeedBonus and
                            // AttackSpeed by 100; the non-customized branch scales only when
                            // isPercentage is set.
                            if (isPercentage || type == SkillDescriptionStatisticType.MovementSpeedBonus || type == SkillDescriptionStatisticType.AttackSpeed)
                            {
                                // Movement speed bonus and attack speed are shown as percentages
                                // even though they are not marked as percentages in the statistic definition.
                                customizedValue *= 100;
                            }
                            showedValues.Add(customizedValue);
                        }
                        else
                        {
                            // Similar as what we do in customized value.
                            if (isPercentage)
                            {
                                value *= 100;
                            }                                
                            showedValues.Add(value);
                        }

                        // Troll1stEqRange only defines values for the first levels and uses
                        // SkillData's range for level 3, so we stop the loop after level 3.
                        if (type == SkillDescriptionStatisticType.Troll1stEqRange && i == 3)
                        {
                            break;
                        }
                    }

                    // If there are several values.  We will show all of them.
                    if (showedValues.Distinct().Count() > 1)
                    {
                        // Each value except the last is followed by the unit, "%" if set, and " /
                        // ". The last value gets its unit after the branch. Each value is rounded
                        // to two decimals and formatted with the current culture. Example: levels
                        // giving 10, 12 and 14 with unit "s" produce "10s / 12s / 14s".
                        for (int i = 0; i < showedValues.Count; i++)
                        {
                            if (i != 0)
                            {
                                builder.Append(this.Unit);
                                if (isPercentage)
                                {
                                    builder.Append("%");
                                }
                                builder.Append(" / ");
                            }

                            builder.Append(Math.Round(showedValues[i], 2).ToString());
                        }
                    }
                    // Else, show as a single one.
                    else
                    {
                        // When every level yields the same number, such as 8, 8, 8, only "8" is
                        // written, followed by the unit.
                        builder.Append(Math.Round(showedValues[0], 2).ToString());
                    }
                }
                
                // and we put the units at the end.
                builder.Append(this.Unit);

                if (isPercentage)
                {
                    builder.Append("%");
                }
                // Only Lobby output ends with a newline.
                builder.Append("\n");
            }
            else
            {
                // The value we use is inside Values, so we need to evaluate it first.
                interpretationData = new AbilityCalculator.InterpretationData(new AbilityCalculator.DescriptionStatsData()
                {
                    Level = interpretationData != null ? Math.Max(interpretationData.skill.Level, 1) : 1
                });

                // Every non-Lobby display evaluates one level. That level is the passed
                // interpretationData's skill level raised to at least 1, or 1 when none is passed,
                // so a skill at level 0 is shown at level 1. A non-empty Values goes to the
                // interpreter even when IsScriptable is false.
                float value = 0;
                // Meaning there's no custom value defined for this item.  We need to get it from SkillData.
                if (GlobalExtensions.IsEmptyOrNull(Values))
                {
                    value = GetSkillDataValue(skillData, type);
                }
                else
                {
                    value = (float)Math.Round(SkillManager.Interpreter.Calculate(Values, interpretationData), 2);
                }

                // Customized values here are scaled only when isPercentage is set; the speed-type
                // exception of the Lobby branch does not apply.
                if (isCustomized && customizations != null && customizationValues != null)
                {
                    float customizedValue = GetCustomizedValue(value, customizations, customizationValues);
                    if (isPercentage)
                    {
                        customizedValue *= 100;
                    }
                    builder.Append(Math.Round(customizedValue, 2).ToString());
                }
                else
                {
                    if (isPercentage)
                    {
                        value *= 100;
                    }
                    builder.Append(Math.Round(value, 2).ToString());
                }

                // This branch appends no unit and no newline, only the "%".
                if (isPercentage)
                {
                    builder.Append("%");
                }
            }            
            
            return builder.ToString();
        }

        /// <summary>
        /// "s" and "m" get Russian forms when the language is RU and are otherwise returned as they
        /// are. A unit starting with "KEY_" is looked up as a localization key, and anything else,
        /// including an empty string, is returned unchanged. A null unit passes both comparisons
        /// and throws at StartsWith.
        /// </summary>
        private string localizeUnit(string unit)
        {
            if (unit == "s")
            {
                // The language is checked on every read of Unit, so a language switch changes the
                // unit text at once.
                if (LanguageManager.instance.LanguageCode == dfLanguageCode.RU)
                {
                    return "сек";
                }
                return "s";
            }
            else if (unit == "m")
            {
                if (LanguageManager.instance.LanguageCode == dfLanguageCode.RU)
                {
                    return "м";
                }
                return "m";
            }
            else if (unit.StartsWith("KEY_"))
            {
                return LanguageManager.GetLocalizedString(unit);
            }
            return unit;
        }

        /// <summary>
        /// Returns six hex digits without the "#", which the caller writes. Mana-related types turn
        /// blue, control effects such as cooldown and slows gray, damage types red, Scale purple
        /// and heals green. Any other type, such as Range, keeps the color passed in.
        /// </summary>
        private string GetColor(Color32 defaultColor)
        {
            var builder = new StringBuilder();

            switch (this.Type)
            {
                case SkillDescriptionStatisticType.Mana:
                case SkillDescriptionStatisticType.Focus:
                case SkillDescriptionStatisticType.ManaRegenPerSecond:
                case SkillDescriptionStatisticType.ManaCostPerSecond:
                    defaultColor = OutGameColor.blueColor;
                    break;
                case SkillDescriptionStatisticType.Cooldown:
                case SkillDescriptionStatisticType.Knockback:
                case SkillDescriptionStatisticType.RootDuration:
                case SkillDescriptionStatisticType.CastTime:
                case SkillDescriptionStatisticType.Slow:
                case SkillDescriptionStatisticType.SlowPerBreach:
                case SkillDescriptionStatisticType.SlowNova:
                case SkillDescriptionStatisticType.DamageDecraseOnNextHit:
                case SkillDescriptionStatisticType.Pullback:
                    defaultColor = OutGameColor.grayColor;
                    break;
                case SkillDescriptionStatisticType.Damage:
                case SkillDescriptionStatisticType.DamagePerSecond:
                case SkillDescriptionStatisticType.DamagePerHalfSecond:
                case SkillDescriptionStatisticType.CresentDamage:
                case SkillDescriptionStatisticType.TrailDamage:
                case SkillDescriptionStatisticType.ExplosionDamage:
                case SkillDescriptionStatisticType.DamagePerBreach:
                case SkillDescriptionStatisticType.DamageNova:
                case SkillDescriptionStatisticType.DamagePillar:
                case SkillDescriptionStatisticType.DamageMeteor:
                case SkillDescriptionStatisticType.DamageExplosion:
                case SkillDescriptionStatisticType.DamageWall:
                case SkillDescriptionStatisticType.DamageSpire:
                case SkillDescriptionStatisticType.SlashDamage:
                case SkillDescriptionStatisticType.FinalSlashDamage:
                case SkillDescriptionStatisticType.AttackBonus:                
                case SkillDescriptionStatisticType.AdditionalDamagePerLevel:
                case SkillDescriptionStatisticType.DamageBoost:
                case SkillDescriptionStatisticType.DamageDualWield:
                case SkillDescriptionStatisticType.HPCostPerSecond:
                    defaultColor = OutGameColor.redColor;
                    break;
                case SkillDescriptionStatisticType.Scale:
                    defaultColor = OutGameColor.purpleColor;
                    break;
                case SkillDescriptionStatisticType.Heal:
                case SkillDescriptionStatisticType.HealPerEnemy:
                case SkillDescriptionStatisticType.HealPerSecond:
                    defaultColor = OutGameColor.greenColor;
                    break;
            }

            builder.Append(defaultColor.r.ToString("X2"));
            builder.Append(defaultColor.g.ToString("X2"));
            builder.Append(defaultColor.b.ToString("X2"));

            return builder.ToString();
        }

        /// <summary>
        /// Returns an img tag naming an icon sprite, or an empty string for None and any unlisted
        /// type, which leaves the icon span empty. Several types share a sprite, such as the
        /// duration types that all use "uptime".
        /// </summary>
        private string GetIcon()
        {
            string ret = string.Empty;
            switch (this.Type)
            {
                case SkillDescriptionStatisticType.Mana:
                    ret = "<img src=\"Mana\"/>";
                    break;
                case SkillDescriptionStatisticType.ManaRegenPerSecond:
                    ret = "<img src=\"ManaRegen\"/>";
                    break;
                case SkillDescriptionStatisticType.WallLength:
                    ret = "<img src=\"wall-width\"/>";
                    break;
                case SkillDescriptionStatisticType.Focus:
                    ret = "<img src=\"focus\"/>";
                    break;
                case SkillDescriptionStatisticType.Stun:
                case SkillDescriptionStatisticType.StunPillar:
                    ret = "<img src=\"stun\"/>";
                    break;
                case SkillDescriptionStatisticType.Cooldown:
                    ret = "<img src=\"cooldown\"/>";
                    break;
                case SkillDescriptionStatisticType.Uptime:
                case SkillDescriptionStatisticType.UptimeChanneling:
                case SkillDescriptionStatisticType.UptimeGargoyle:
                    ret = "<img src=\"uptime\"/>";
                    break;
                case SkillDescriptionStatisticType.Silence:
                    ret = "<img src=\"silence\"/>";
                    break;
                case SkillDescriptionStatisticType.TrailUptime:
                case SkillDescriptionStatisticType.WallUptime:
                case SkillDescriptionStatisticType.RootDuration:
                case SkillDescriptionStatisticType.BreachUptime:
                case SkillDescriptionStatisticType.SlowUptime:
                case SkillDescriptionStatisticType.LifeTime:
                    ret = "<img src=\"uptime\"/>";
                    break;
                case SkillDescriptionStatisticType.CastTime:
                    ret = "<img src=\"cast-time\"/>";
                    break;

                case SkillDescriptionStatisticType.Damage:
                case SkillDescriptionStatisticType.DamagePerSecond:
                case SkillDescriptionStatisticType.DamagePerHalfSecond:
                case SkillDescriptionStatisticType.CresentDamage:
                case SkillDescriptionStatisticType.TrailDamage:
                case SkillDescriptionStatisticType.ExplosionDamage:
                case SkillDescriptionStatisticType.DamagePerBreach:
                case SkillDescriptionStatisticType.DamageNova:
                case SkillDescriptionStatisticType.DamagePillar:
                case SkillDescriptionStatisticType.DamageMeteor:
                case SkillDescriptionStatisticType.DamageExplosion:
                case SkillDescriptionStatisticType.DamageWall:
                case SkillDescriptionStatisticType.DamageSpire:
                case SkillDescriptionStatisticType.SlashDamage:
                case SkillDescriptionStatisticType.FinalSlashDamage:
                case SkillDescriptionStatisticType.AttackBonus:                
                case SkillDescriptionStatisticType.AdditionalDamagePerLevel:
                case SkillDescriptionStatisticType.DamageBoost:
                case SkillDescriptionStatisticType.DamageDualWield:
                case SkillDescriptionStatisticType.DamageRaven:
                case SkillDescriptionStatisticType.DamageYenCage:
                    ret = "<img src=\"damage-skill\"/>";
                    break;
                case SkillDescriptionStatisticType.Range:
                case SkillDescriptionStatisticType.BarrageWidth:
                case SkillDescriptionStatisticType.SlashRange:
                case SkillDescriptionStatisticType.FinalSlashRange:
                    ret = "<img src=\"range\"/>";
                    break;
                case SkillDescriptionStatisticType.Radius:
                case SkillDescriptionStatisticType.RadiusNova:
                case SkillDescriptionStatisticType.RadiusPillar:
                case SkillDescriptionStatisticType.RadiusSpire:
                case SkillDescriptionStatisticType.Troll1stEqRange:
                    ret = "<img src=\"radius\"/>";
                    break;
                case SkillDescriptionStatisticType.ConeAngle:
                    ret = "<img src=\"angle\"/>";
                    break;
                case SkillDescriptionStatisticType.Knockback:
                case SkillDescriptionStatisticType.Pullback:
                    ret = "<img src=\"knockback\"/>";
                    break;
                case SkillDescriptionStatisticType.Slow:
                case SkillDescriptionStatisticType.SlowPerBreach:
                case SkillDescriptionStatisticType.SlowNova:
                    ret = "<img src=\"movement-speed-debuff\"/>";
                    break;
                case SkillDescriptionStatisticType.MovementSpeedBonus:
                    ret = "<img src=\"movement-speed-buff\"/>";
                    break;
                case SkillDescriptionStatisticType.Scale:
                    ret = "<img src=\"power-scale\"/>";
                    break;
                case SkillDescriptionStatisticType.ManaCostPerSecond:
                case SkillDescriptionStatisticType.PowerBoostPerHeroLevel:
                    ret = "<img src=\"AbilityPower\"/>";
                    break;
                case SkillDescriptionStatisticType.AbsorbInstances:
                    ret = "<img src=\"absorb-instances\"/>";
                    break;
                case SkillDescriptionStatisticType.Heal:
                case SkillDescriptionStatisticType.HealPerEnemy:
                    ret = "<img src=\"heal\"/>";
                    break;
                case SkillDescriptionStatisticType.HealPerSecond:
                    ret = "<img src=\"HealthRegen\"/>";
                    break;
                case SkillDescriptionStatisticType.SunderArmor:
                    ret = "<img src=\"armor-buff\"/>";
                    break;
                case SkillDescriptionStatisticType.ArmorDebuff:
                    ret = "<img src=\"armor-debuff\"/>";
                    break;
                case SkillDescriptionStatisticType.PowerBoost:
                    ret = "<img src=\"power-scale\"/>";
                    break;
                case SkillDescriptionStatisticType.HPCostPerSecond:
                    ret = "<img src=\"self-damage\"/>";
                    break;
                case SkillDescriptionStatisticType.DamageDecraseOnNextHit:
                    ret = "<img src=\"AbilityPower\"/>";
                    break;
                case SkillDescriptionStatisticType.Vampirism:
                    ret = "<img src=\"Vampirism\"/>";
                    break;
                case SkillDescriptionStatisticType.DamageBuffPerEnemy:
                    ret = "<img src=\"Damage\"/>";
                    break;
                case SkillDescriptionStatisticType.DamageEnemyDebuff:
                    ret = "<img src=\"Expertise\"/>";
                    break;
                case SkillDescriptionStatisticType.RegenBoost:
                    ret = "<img src=\"HealthRegen\"/>";
                    break;
                case SkillDescriptionStatisticType.VampBoost:
                    ret = "<img src=\"Vampirism\"/>";
                    break;
                case SkillDescriptionStatisticType.ShieldHealth:
                    ret = "<img src=\"MagicResist\"/>";
                    break;
                case SkillDescriptionStatisticType.ArmorBuff:
                    ret = "<img src=\"Armor\"/>";
                    break;
                case SkillDescriptionStatisticType.ResistanceBuff:
                    ret = "<img src=\"MagicResist\"/>";
                    break;


                case SkillDescriptionStatisticType.None:
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Supplies the value for statistics whose Values is empty by reading the matching
        /// SkillData field. Radius and RadiusNova both read explosionRange. Scale is multiplied by
        /// 100, so an abilityScale of 0.6 becomes 60 without needing isPercentage. Any other type
        /// yields 0, which is then shown as a plain 0.
        /// </summary>
        private float GetSkillDataValue(SkillData skillData, SkillDescriptionStatisticType type)
        {
            switch (type)
            {                
                case SkillDescriptionStatisticType.RadiusNova:
                    return skillData.explosionRange;
                case SkillDescriptionStatisticType.Scale:
                    return skillData.abilityScale * 100;
                case SkillDescriptionStatisticType.Focus:
                case SkillDescriptionStatisticType.Mana:
                    return skillData.manaCost;
                case SkillDescriptionStatisticType.Cooldown:
                    return skillData.coolDown;
                case SkillDescriptionStatisticType.Range:
                    return skillData.range;
                case SkillDescriptionStatisticType.Uptime:
                case SkillDescriptionStatisticType.WallUptime:
                    return skillData.workTime;
                case SkillDescriptionStatisticType.Radius:
                    return skillData.explosionRange;
                case SkillDescriptionStatisticType.CastTime:
                    return skillData.castTime;
                case SkillDescriptionStatisticType.RadiusSpire:
                    return skillData.secondaryRange;
                
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Applies the player's stored choice for the selected customization to a base value. It
        /// returns the adjusted number, which the callers then scale and round.
        /// </summary>
        private float GetCustomizedValue(float baseValue, List<SkillCustomizationData> customization, List<int> customizationValues)
        {
            // Both lists must have an entry at customizationIndex, or an
            // ArgumentOutOfRangeException is thrown.
            SkillCustomizationData currentCustomization = customization[customizationIndex];

            // The stored choice is offset by 2, so a choice of 2 leaves the base value unchanged,
            // 3 applies one step and 1 removes one step.
            int customValue = customizationValues[customizationIndex] - 2;
            
            float modifiedValue = 0;
            // A customization flagged to show negated values reverses the direction of every step.
            float negator = currentCustomization.showNegatedValue ? -1 : 1;

            // Three formulas apply. When the customization and the base are both percentages, the
            // step is added directly: base 0.5, step 0.2 and choice 3 give 0.7. When only the
            // customization is a percentage, it scales the base: base 50, step 0.2 and choice 4
            // give 50 × 1.4 = 70. Otherwise the step is a flat amount: base 50, step 20 and choice
            // 1 give 30.
            if (currentCustomization.isPercentage)
            {
                if (currentCustomization.baseValueIsPercentage)
                {
                    /*
                    Base Value = 50%
                    Customization = 20 %
                    Player Choice = 0, 1 OR 2
                    (20% of Base Value * Player Choice + Base Value) 
                    */
                    modifiedValue = baseValue + (customValue * currentCustomization.value * negator);
                }
                else
                {
                    /*
                    Base Value = 50
                    Customization = 20 %
                    Player Choice = 0, 1 OR 2
                    (20% of Base Value * Player Choice + Base Value) 
                    */
                    modifiedValue = baseValue * (1 + (customValue * currentCustomization.value * negator));
                }
            }
            else
            {
                /*
                Base Value = 50
                Customization = 20
                Player Choice = 0, 1 OR 2
                (20 * Player Choice + Base Value) 
                */
                modifiedValue = baseValue + (customValue * currentCustomization.value * negator);
            }

            // The result is neither rounded nor scaled; callers apply the ×100 for percentages and
            // round when they append it.
            return modifiedValue;
        }
    }
}
