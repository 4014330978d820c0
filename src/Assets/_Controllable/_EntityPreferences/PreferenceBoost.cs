/*
 * Holds a flat, serializable set of float stat bonuses and turns them into a Statistics
 * collection, one Statistic per field, through ToStatistics. Reset zeroes every bonus in place,
 * Clone copies them into a separate instance, and the minus operator builds a new instance holding
 * the field-by-field difference of two boosts. ToStatistics, Reset, Clone and the operator all
 * cover the same 17 fields, so a new bonus field has to be added to each of them to be carried
 * through.
 */
using Assets._Common;

namespace Assets._Controllable._EntityPreferences
{
    [System.Serializable]
    public class PreferenceBoost
    {
        /// <summary>
        /// Each field is a raw amount that ToStatistics passes on unchanged as the value of the
        /// matching StatisticType.
        /// </summary>
        public float magicResistance;
        public float lifeRegen;
        public float manaRegen;
        public float maxLife;
        public float attack;
        public float abilityPower;
        public float maxMana;
        public float moveSpeed;
        public float attackSpeed;
        public float visibilityRange;
        public float attackRange;
        public float vampirism;
        public float cooldownReduction;
        public float distortion;
        public float armor;
        public float chanceToBeSeen;
        public float expertise;

        /// <summary>
        /// A new Statistics is filled on every call, so changes to the returned object do not touch
        /// this boost. A Statistic is added for every field even when its value is 0. Several
        /// fields map to a type with a different name: lifeRegen becomes HealthRegen, maxLife
        /// becomes Health, attack becomes Damage, maxMana becomes Mana, moveSpeed becomes
        /// MovementSpeed, and magicResistance becomes MagicResist.
        /// </summary>
        public Statistics ToStatistics()
        {
            Statistics statistics = new Statistics();

            statistics.AddStat(new Statistic(StatisticType.Armor, this.armor));
            statistics.AddStat(new Statistic(StatisticType.MagicResist, this.magicResistance));
            statistics.AddStat(new Statistic(StatisticType.HealthRegen, this.lifeRegen));
            statistics.AddStat(new Statistic(StatisticType.ManaRegen, this.manaRegen));
            statistics.AddStat(new Statistic(StatisticType.Health, this.maxLife));
            statistics.AddStat(new Statistic(StatisticType.Damage, this.attack));
            statistics.AddStat(new Statistic(StatisticType.AbilityPower, this.abilityPower));
            statistics.AddStat(new Statistic(StatisticType.Mana, this.maxMana));
            statistics.AddStat(new Statistic(StatisticType.MovementSpeed, this.moveSpeed));
            statistics.AddStat(new Statistic(StatisticType.AttackSpeed, this.attackSpeed));
            statistics.AddStat(new Statistic(StatisticType.VisibilityRange, this.visibilityRange));
            statistics.AddStat(new Statistic(StatisticType.AttackRange, this.attackRange));
            statistics.AddStat(new Statistic(StatisticType.Vampirism, this.vampirism));
            statistics.AddStat(new Statistic(StatisticType.ChanceToBeSeen, this.chanceToBeSeen));
            statistics.AddStat(new Statistic(StatisticType.CooldownReduction, this.cooldownReduction));
            statistics.AddStat(new Statistic(StatisticType.Distortion, this.distortion));
            statistics.AddStat(new Statistic(StatisticType.Expertise, this.expertise));
            return statistics;
        }

        /// <summary>
        /// Sets all 17 fields to 0 on this same instance, so anyone else holding a reference to it
        /// sees the zeroed values too.
        /// </summary>
        public void Reset()
        {
            magicResistance = 0;
            lifeRegen = 0;
            manaRegen = 0;
            maxLife = 0;
            attack = 0;
            abilityPower = 0;
            maxMana = 0;
            moveSpeed = 0;
            attackSpeed = 0;
            visibilityRange = 0;
            attackRange = 0;
            vampirism = 0;
            cooldownReduction = 0;
            distortion = 0;
            armor = 0;
            chanceToBeSeen = 0;
            expertise = 0;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every field is a float, so the clone shares no
        /// state with the original.
        /// </summary>
        public PreferenceBoost Clone()
        {
            return (PreferenceBoost)this.MemberwiseClone();
        }

        /// <summary>
        /// Builds a new boost and leaves both operands unchanged. For example, armor 10 minus armor
        /// 4 gives 6, and 3 minus 5 gives -2, because results are not clamped at zero. A null
        /// operand throws a NullReferenceException when its fields are read.
        /// </summary>
        public static PreferenceBoost operator -(PreferenceBoost one, PreferenceBoost subtrahend)
        {
            return new PreferenceBoost()
            {
                magicResistance = one.magicResistance - subtrahend.magicResistance,
                lifeRegen = one.lifeRegen - subtrahend.lifeRegen,
                manaRegen = one.manaRegen - subtrahend.manaRegen,
                maxLife = one.maxLife - subtrahend.maxLife,
                attack = one.attack - subtrahend.attack,
                abilityPower = one.abilityPower - subtrahend.abilityPower,
                maxMana = one.maxMana - subtrahend.maxMana,
                moveSpeed = one.moveSpeed - subtrahend.moveSpeed,
                attackSpeed = one.attackSpeed - subtrahend.attackSpeed,
                visibilityRange = one.visibilityRange - subtrahend.visibilityRange,
                attackRange = one.attackRange - subtrahend.attackRange,
                vampirism = one.vampirism - subtrahend.vampirism,
                cooldownReduction = one.cooldownReduction - subtrahend.cooldownReduction,
                distortion = one.distortion - subtrahend.distortion,
                armor = one.armor - subtrahend.armor,
                chanceToBeSeen = one.chanceToBeSeen - subtrahend.chanceToBeSeen,
                expertise = one.expertise - subtrahend.expertise
            };
        }
    }
}
