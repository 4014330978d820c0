using System;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A hero's state at a level-up during a match.
    /// </summary>
    public class UserLevelStats
    {
        public int UserId { get; set; }

        public int Level { get; set; }

        public int Kills { get; set; }

        public int Deaths { get; set; }

        public int Assists { get; set; }

        public int CreepScore { get; set; }

        public int ActualGold { get; set; }

        public int GoldSpent { get; set; }

        public DateTime Time { get; set; }
    }
}
