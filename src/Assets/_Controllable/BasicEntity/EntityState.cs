/*
 * Lists an entity's action states as byte values set explicitly from 0 to 10.
 */
namespace Assets._Controllable.BasicEntity
{
    public enum EntityState : byte
    {
        Stay = 0,
        Run = 1,
        Cast = 2,
        Attack = 3,
        Dead = 4,
        Teleport = 5,
        TauntWin = 6,
        TauntFail = 7,
        Destroyed = 8,
        Work = 9,
        Repair = 10
    }
}
