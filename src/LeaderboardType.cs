/// <summary>
/// Three leaderboard kinds; ExperienceEarned is 0 and therefore the default.
/// </summary>
public enum LeaderboardType
{
    ExperienceEarned,
    TotalKills,
    MatchesWon
}
