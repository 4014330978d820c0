using System.Collections.Generic;
using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// The achievements there are and a user's progress on them; progress is set through
    /// UserService.SetAchievementProgress.
    /// </summary>
    public class AchievementService : BaseService
    {
        public List<AchievementDef> GetAllAchievements()
        {
            return ReceiveList<AchievementDef>("achievement/Achievement/GetAllAchievements", new { });
        }

        public List<UserAchievement> GetUserAchievements(int userId)
        {
            return ReceiveList<UserAchievement>("achievement/Achievement/GetUserAchievements", new { userId });
        }
    }
}
