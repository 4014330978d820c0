/*
 * Kinds of boost an entity can carry, from stat changes such as armor and speed to states such as
 * stun, blind and snare. Values are explicit from 0 to 27, so numbers stay fixed.
 */
namespace Assets._Controllable._EntityPreferences
{
    public enum  BoostType
    {
        None = 0,
        Armor = 1,
        Attack = 2,
        Life = 3,
        Mana = 4,
        MSpeed = 5,
        ASpeed = 6,
        LifeRegen = 7,
        MagicResist = 8,
        ManaRegen = 9,
        Stunned = 10,
        Silenced = 11,
        ChanceToBeSeen = 12,
        HPChange = 13,
        AbilityPower = 14,
        Vampirism = 15,
        Blind = 16,
        Confusion = 17,
        Disarm = 18,
        Snare = 19,
        CooldownReduction = 20,
        Distortion = 21,
        Expertise = 22,
        Bleeding = 23,
        Incineration = 24,
        Hypothermia = 25,
        AttackRange = 26,
        WorldBane = 27,
    }
}
