namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A user's skill ratings and confidences, by queue, as the matchmaking host reads them.
    /// </summary>
    public class MatchMatchingStatsDTO
    {
        public int UserId { get; set; }

        public int SkillRating_NonRankedSolo { get; set; }

        public int SkillRating_NonRankedTeam { get; set; }

        public int SkillRating_RankedSolo { get; set; }

        public int SkillRating_RankedTeam { get; set; }

        public int SkillConfidence_NonRankedSolo { get; set; }

        public int SkillConfidence_NonRankedTeam { get; set; }

        public int SkillConfidence_RankedSolo { get; set; }

        public int SkillConfidence_RankedTeam { get; set; }
    }
}
