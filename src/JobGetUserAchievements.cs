using UnityEngine;

public class JobGetUserAchievements:Job
{
    public override void Start()
    {
    }
    protected override void ThreadFunction()
    {
    }
}
