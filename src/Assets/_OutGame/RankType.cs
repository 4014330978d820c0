/*
 * Ranks with None at 0, then Wooden through Gold as 1 to 4.
 */
namespace Assets._OutGame
{
    public enum  RankType
    {
        None,
        Wooden,
        Bronze,
        Silver,
        Gold
    }
}
