using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// What a finished match gave the user: experience, reagents (spoils of war), maybe an item
    /// (plunder, on page -1 when it went to the overflow) and a chest, and the rank it left.
    /// </summary>
    public class Reward
    {
        public Reward()
        {
            SpoilsOfWar = new List<Reagent>();
        }

        public long MatchId { get; set; }

        public int Experience { get; set; }

        public List<Reagent> SpoilsOfWar { get; set; }

        public Item Plunder { get; set; }

        public MysteriousChest MysteriousChestRolled { get; set; }

        public bool IsTeam { get; set; }

        public int Rank { get; set; }

        public int WinInRow { get; set; }
    }
}
