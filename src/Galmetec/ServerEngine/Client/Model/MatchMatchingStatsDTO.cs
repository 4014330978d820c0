namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// The reply of HeadlessService.GetMatchMatchingRatings; nothing calls it, so no member is read.
    /// </summary>
    public class MatchMatchingStatsDTO
    {
    }
}
