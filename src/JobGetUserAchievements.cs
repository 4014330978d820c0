using UnityEngine;

public class JobGetUserAchievements:Job
{
    public int userID;
    public override void Start()
    {
        // As JobSetAchievementProgress, the request is made in Start; ThreadFunction does no work.
        Singleton<AchievementManager>.instance.UserAchievements = PersistentSingleton<ServiceManager>.instance.AchievementService.GetUserAchievements(userID);
    }
    protected override void ThreadFunction()
    {
    }
}
