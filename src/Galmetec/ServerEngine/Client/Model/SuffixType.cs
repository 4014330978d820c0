/*
 * Suffix kinds with None at 0 and five named suffixes as 1 to 5.
 */
namespace Galmetec.ServerEngine.Client.Model
{
    public enum SuffixType
    {
        None,
        ofEarth,
        ofWater,
        ofAir,
        ofThunder,
        ofFire
    }
}
