/*
 * Holds three toggles, all on by default, for life regen, mana regen and auto attack.
 */
namespace Assets._Debug
{
    public class DebugOptions
    {
        public bool LifeRegen = true;
        public bool ManaRegen = true;
        public bool AutoAttack = true;
    }
}
