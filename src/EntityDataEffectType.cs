/// <summary>
/// Two entity data effect kinds; HealingSpotEffect is the zero default.
/// </summary>
public enum EntityDataEffectType
{
    HealingSpotEffect,
    HealingSpotArmorEffect
}
