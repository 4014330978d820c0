namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A user's progress on one achievement; earned once Progres reaches MaxProgress.
    /// </summary>
    public class UserAchievement
    {
        public string AchievementDefID { get; set; }

        public int Progres { get; set; }

        public int MaxProgress { get; set; }
    }
}
