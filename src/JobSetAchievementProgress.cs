/*
 * Sends newProgressValue for achID and userID to the user service directly in Start;
 * ThreadFunction does nothing.
 */
using UnityEngine;



public class JobSetAchievementProgress : Job
{
    public int userID;
    public string achID;
    public int newProgressValue;
    public override void Start()
    {
        PersistentSingleton<ServiceManager>.instance.UserService.SetAchievementProgress(userID,achID,newProgressValue);
    }
    protected override void ThreadFunction()
    {
    }
}
