/*
 * Byte skin categories with fixed values 0 to 11; NotSet is 0, the default of an unset field.
 */
namespace Assets._Controllable.BasicEntity
{
    public enum SkinType : byte
    {
        NotSet  = 0,
        MinionRangeWest = 1,
        MinionRangeEast = 2,
        MinionMeeleEast = 3,
        MinionMeeleWest = 4,
        Tower = 5,
        Hero = 6,
        Mine = 7,
        Wall = 8,
        Worker = 9,
        Chest = 10,
        Vendor = 11,
    }
}
