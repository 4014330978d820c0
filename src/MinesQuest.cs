using System.Collections;
using UnityEngine;

/// <summary>
/// The mines map: one platform at a time shakes, falls and rises again, so the ground under the
/// fight keeps changing. Only the game master moves the platforms; their state is synced.
/// </summary>
public class MinesQuest : Quest
{
    /// <summary>
    /// Seconds between two falls, the shaking before a fall, and the time a platform stays down.
    /// </summary>
    public float fallInterval = 30f;
    public float aboutToFallTime = 3f;
    public float downTime = 15f;

    private MinesPlatform[] allPlatforms;

    public override QuestType QuestType
    {
        get { return QuestType.MinesQuest; }
    }

    public MinesPlatform[] AllPlatforms
    {
        get
        {
            if (allPlatforms == null)
                allPlatforms = FindObjectsOfType<MinesPlatform>();
            return allPlatforms;
        }
    }

    protected override void OnStartQuest()
    {
        if (NetworkManager.IsGameMaster)
            StartCoroutine(DropPlatforms());
    }

    private IEnumerator DropPlatforms()
    {
        while (true)
        {
            yield return new WaitForSeconds(fallInterval);

            if (AllPlatforms.Length == 0)
                yield break;

            MinesPlatform platform = AllPlatforms[Random.Range(0, AllPlatforms.Length)];
            if (platform.State != MinesPlatform.PlatformState.Active)
                continue;

            platform.State = MinesPlatform.PlatformState.AboutToFall;
            yield return new WaitForSeconds(aboutToFallTime);
            platform.State = MinesPlatform.PlatformState.Falling;
            yield return new WaitForSeconds(downTime);
            // The platform sets itself Active once it has risen.
            platform.State = MinesPlatform.PlatformState.Rising;
        }
    }
}
