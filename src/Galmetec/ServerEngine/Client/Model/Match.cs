/*
 * A match record that goes to MatchService and comes back from it. StartMatch returns the stored
 * copy, and UpdateMatch sends it again. UserStats holds one UserMatchStat per player.
 */
using System;
using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A match record; MatchId is given by the backend when the match starts.
    /// </summary>
    public class Match
    {
        public Match()
        {
            // Starts as an empty list, not null, so player stats can be added to a new match at
            // once.
            UserStats = new List<UserMatchStat>();
        }

        /// <summary>
        /// Read it from the Match that StartMatch returns.
        /// </summary>
        public long MatchId { get; set; }

        public DateTime StartedAt { get; set; }

        public DateTime FinishedAt { get; set; }

        public bool IsRanked { get; set; }

        public bool IsSolo { get; set; }

        public string Map { get; set; }

        public byte GameMode { get; set; }

        public string Region { get; set; }

        public int BotsDifficulty { get; set; }

        public string WinnerTeam { get; set; }

        public int WinnerTeamPointsLeft { get; set; }

        public List<UserMatchStat> UserStats { get; set; }
    }
}
