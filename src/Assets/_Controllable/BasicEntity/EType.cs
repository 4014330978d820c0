/*
 * Classifies entities by kind in a byte, with explicit values 0 to 18, so each number stays fixed
 * even if members are reordered.
 */
using System;

namespace Assets._Controllable.BasicEntity
{
    public enum EType : byte
    {
        None = 0,
        Tower = 1,
        HealingTower = 2,
        Hero = 3,
        Minion = 4,
        Base = 5,
        Monster = 6,
        Spawn = 7,
        Siege = 8,
        Worker = 9,
        Chest = 10,
        Vendor = 11,
        ConquestPoint = 12,
        Drop = 13,
        Commander = 14,
        BridgeSupport = 15,
        Activator = 16,
        ChestVendor = 17,
        Any = 18
    }
}
