/*
 * Three rarity values, int-backed: Random 0, Set 1, Unique 2.
 */
using System;

namespace Assets._OutGame
{
    public enum EquipmentItemRarity
    {
        Random,
        Set,
        Unique
    }
}
