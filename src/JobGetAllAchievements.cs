using UnityEngine;

public class JobGetAllAchievements : Job
{
    public override void Start()
    {
    }
    protected override void ThreadFunction()
    {
    }
}
