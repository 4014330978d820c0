using UnityEngine;

public class JobGetAllAchievements : Job
{
    public override void Start()
    {
        // As JobSetAchievementProgress, the request is made in Start; ThreadFunction does no work.
        Singleton<AchievementManager>.instance.AchievementDefs = PersistentSingleton<ServiceManager>.instance.AchievementService.GetAllAchievements();
    }
    protected override void ThreadFunction()
    {
    }
}
