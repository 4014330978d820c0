/*
 * A user's match totals, held by UserProfile as OverallMatchStatistics, with one MapStats entry
 * for each map.
 */
using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A user's totals over all matches.
    /// </summary>
    public class MatchStatistics
    {
        public MatchStatistics()
        {
            // Starts empty rather than null.
            GamesPlayedOnMap = new List<MapStats>();
        }

        public int TotalWins { get; set; }

        public int TotalKills { get; set; }

        public int TotalDeaths { get; set; }

        public List<MapStats> GamesPlayedOnMap { get; set; }
    }
}
