/*
 * Weapon category with Unknown as 0, the default, then Meele and Range.
 */
namespace Assets._Controllable.BasicEntity
{
    public enum WeaponType
    {
        Unknown = 0,
        Meele = 1,
        Range = 2
    }
}
