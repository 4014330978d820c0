using UnityEngine;
using Client.Data;

public class JobGetAllAchievements : Job
{
    public override void Start()
    {
    }
    protected override void ThreadFunction()
    {
    }
}
