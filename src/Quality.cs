/// <summary>
/// Graphics quality
/// </summary>
public enum Quality
{
    /// <summary>
    /// SuperLo is 0 and Best is 5, in rising order.
    /// </summary>
    SuperLo,
    Lo,
    Med,
    Hi,
    VeryHi,
    Best
}
