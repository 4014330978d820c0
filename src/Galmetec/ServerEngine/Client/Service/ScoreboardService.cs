/*
 * Each method sends its arguments as one JSON object keyed by the parameter names and reads back a
 * list of UserProfileDTO. An empty reply gives null, not an empty list.
 */
using System.Collections.Generic;
using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// The top players of a rank, and of a character by wins or by kills.
    /// </summary>
    public class ScoreboardService : BaseService
    {
        public List<UserProfileDTO> GetScoreboardTopByRank(int rank, bool isSolo)
        {
            // Written as {"rank":...,"isSolo":...}. The flag is sent as given.
            return ReceiveList<UserProfileDTO>("scoreboard/Scoreboard/GetScoreboardTopByRank", new { rank, isSolo });
        }

        public List<UserProfileDTO> GetCharacterWinsScoreboardTop(string characterDefId)
        {
            // The character is sent under the key characterDefId.
            return ReceiveList<UserProfileDTO>("scoreboard/Scoreboard/GetCharacterWinsScoreboardTop", new { characterDefId });
        }

        public List<UserProfileDTO> GetCharacterKillsScoreboardTop(string characterDefId)
        {
            return ReceiveList<UserProfileDTO>("scoreboard/Scoreboard/GetCharacterKillsScoreboardTop", new { characterDefId });
        }
    }
}
