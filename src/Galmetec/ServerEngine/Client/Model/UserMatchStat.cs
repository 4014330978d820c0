/*
 * One player's figures in one match, kept in Match.UserStats. MatchId and UserId link the entry to
 * its match and user.
 */
using System;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// One player's part in a match.
    /// </summary>
    public class UserMatchStat
    {
        public long MatchId { get; set; }

        public int UserId { get; set; }

        public string Character { get; set; }

        public string Team { get; set; }

        public bool IsTeam { get; set; }

        public int Kills { get; set; }

        public int Deaths { get; set; }

        public int Assists { get; set; }

        public int MinionScore { get; set; }

        public int EarnedGold { get; set; }

        public int Level { get; set; }

        public bool IsWin { get; set; }

        public bool MatchCompleted { get; set; }

        /// <summary>
        /// As a DateTime inside a request, BaseService writes it as \/Date(ms)\/, in milliseconds
        /// since 1970 UTC.
        /// </summary>
        public DateTime FinishedAt { get; set; }
    }
}
