using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// Match records kept by the game master, and the reward a finished match gave a user.
    /// </summary>
    public class MatchService : BaseService
    {
        /// <summary>
        /// The match as stored, with its MatchId; null on an empty reply.
        /// </summary>
        public Match StartMatch(Match match)
        {
            return Receive<Match>("match/Match/StartMatch", new { match });
        }

        public Match UpdateMatch(Match match)
        {
            return Receive<Match>("match/Match/UpdateMatch", new { match });
        }

        public Reward GetReward(long matchId, int userId)
        {
            return Receive<Reward>("match/Match/GetReward", new { matchId, userId });
        }
    }
}
