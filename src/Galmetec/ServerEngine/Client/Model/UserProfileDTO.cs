namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// The public part of another player's profile, as friend lists and scoreboards show it.
    /// </summary>
    public class UserProfileDTO
    {
        public int UserId { get; set; }

        public string Username { get; set; }

        public string Avatar { get; set; }

        public int AccountLevel { get; set; }

        public int Rank { get; set; }

        public int MatchCount { get; set; }

        public int TotalWins { get; set; }

        /// <summary>
        /// What the scoreboard ranks by: wins or kills on the character boards.
        /// </summary>
        public int Score { get; set; }
    }
}
