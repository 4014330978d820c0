namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// Created with the other services; the game makes no call through it.
    /// </summary>
    public class UserMatchStatsService : BaseService
    {
    }
}
