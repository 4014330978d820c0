using Assets._Controllable.BasicEntity;
using Assets.game;
using UnityEngine;

/// <summary>
/// Respawn ticker for small camps created like this:
///1) first spawn is done after the warmup time (30 seconds by default) after game start,
///2) second and subsequent ticks are processed in the length of the interval.
/// </summary>
class SmallCampTicker : SpawnerTicker
{
    public float warmupTime = 30;
    public float intervalBetweenTicks = 120;

    void Start()
    {
        Singleton<GameManager>.instance.onGameStartEvent += GameManager_OnGameStart;
    }
    protected void OnDestroy()
    {
        Singleton<GameManager>.instance.onGameStartEvent -= GameManager_OnGameStart;
    }
    private void GameManager_OnGameStart()
    {
        StartCoroutine(Ticking());
    }

    System.Collections.IEnumerator Ticking()
    {
        // The warmup is counted from game start, so with the defaults the first tick lands at 30 s
        // and the next ones at 150 s, 270 s and so on.
        yield return new WaitForSeconds(warmupTime);

        FireOnTick();

        // The loop runs until the component is destroyed or disabled, which stops the coroutine.
        while (true)
        {
            yield return new WaitForSeconds(intervalBetweenTicks);

            FireOnTick();
        }
    }
}
