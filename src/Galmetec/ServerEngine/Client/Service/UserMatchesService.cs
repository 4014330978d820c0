using System.Collections.Generic;
using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// A user's match history and the bonus reagents a finished match can add.
    /// </summary>
    public class UserMatchesService : BaseService
    {
        public Match GetLastUserMatch(int userId)
        {
            return Receive<Match>("userMatches/UserMatches/GetLastUserMatch", new { userId });
        }

        /// <summary>
        /// The user's matches, newest first, one page at a time from page 0.
        /// </summary>
        public List<Match> ReturnLastUserMatches(int userId, int page)
        {
            return ReceiveList<Match>("userMatches/UserMatches/ReturnLastUserMatches", new { userId, page });
        }

        /// <summary>
        /// False when the bonus of that type was already taken for the match.
        /// </summary>
        public bool AddBonusReagents(long matchId, int userId, int bonusType)
        {
            return ReceiveBool("userMatches/UserMatches/AddBonusReagents", new { matchId, userId, bonusType });
        }
    }
}
