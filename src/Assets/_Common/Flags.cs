/*
 * Enumerations for describing statistics. SkillDescriptionStatisticType names each figure a skill
 * description can show, StatisticType names entity stats from damage to visibility range,
 * StatisticDisplayType chooses between showing a base value or an increase, and OutGameDisplayType
 * names the targets None, Lobby and Tooltip.
 */
using System;

namespace Assets._Common
{
    /// <summary>
    /// Members have implicit values counted from None as 0, so inserting a member anywhere but the
    /// end renumbers every later member and changes the meaning of any value already stored or sent
    /// as a number.
    /// </summary>
    public enum SkillDescriptionStatisticType
    {
        None,
        Cooldown,
        Uptime,
        Damage,
        Range,
        ConeAngle,
        Radius,
        Stun,
        Knockback,
        Silence,
        Heal,
        AbsorbInstances,
        Mana,
        Scale,
        MovementSpeedBonus,
        DamagePerSecond,
        DamagePerHalfSecond,
        CresentDamage,
        TrailDamage,
        TrailUptime,
        ExplosionDamage,
        WallUptime,
        RootDuration,
        CastTime,
        BarrageWidth,
        Focus,
        Slow,
        SunderArmor,
        BreachUptime,
        SlowUptime,
        SlowPerBreach,
        DamagePerBreach,
        HealPerEnemy,
        DamageNova,
        RadiusNova,
        SlowNova,
        DamagePillar,
        RadiusPillar,
        StunPillar,
        UptimeChanneling,
        DamageMeteor,
        DamageExplosion,
        UptimeGargoyle,
        DamageWall,
        DamageSpire,
        RadiusSpire,
        SlashDamage,
        FinalSlashDamage,
        SlashRange,
        FinalSlashRange,
        LifeTime,
        AttackBonus,
        ArmorDebuff,
        GargoyleCount,
        GargoyleSkyDamage,
        SpawnName,
        InFireRegeneration,
        SelfStun,
        ConvertionPoints,
        ConvertionMaxLifeFactor,
        AdditionalDamagePerLevel,
        PowerBoost,
        PotionFlask,
        HealPerSecond,
        DamageBoost,
        ManaRegenPerSecond,
        DamageDualWield,
        HPCostPerSecond,
        ManaCostPerSecond,
        WallLength,
        DamageDecraseOnNextHit,
        Troll1stEqRange,
        SlowAttack,
        Pullback,
        Vampirism,
        DamageRaven,
        DamageYenCage,
        AttackSpeed,
        PowerBoostPerHeroLevel,
        DamageBuffPerEnemy,
        DamageEnemyDebuff,
        RegenBoost,
        VampBoost,
        ShieldHealth,
        ArmorBuff,
        ResistanceBuff
    }

    /// <summary>
    /// Base is 0, so an unset field of this type means Base.
    /// </summary>
    public enum StatisticDisplayType
    {
        Base,
        Increase
    }

    /// <summary>
    /// Damage is 0 and there is no None member, so a default-initialised StatisticType field reads
    /// as Damage.
    /// </summary>
    public enum StatisticType
    {
        Damage,
        Health,
        AttackSpeed,
        MovementSpeed,
        Armor,
        MagicResist,
        Mana,
        HealthRegen,
        ManaRegen,
        Vampirism,
        AttackRange,
        AbilityPower,
        Expertise,
        CooldownReduction,
        ChanceToBeSeen,
        Distortion,
        VisibilityRange,
    }

    public enum OutGameDisplayType
    { 
        None,
        Lobby,
        Tooltip
    }
}
