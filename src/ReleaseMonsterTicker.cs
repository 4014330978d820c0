/*
 * Tick fires the spawner event on demand. At game start, lastSpawnTime is turned from an offset
 * into an absolute server time.
 */
using Assets.game;
using UnityEngine;

/// <summary>
/// This component controls release monster ticks.
/// </summary>
public class ReleaseMonsterTicker : SpawnerTicker
{
    public float lastSpawnTime;

    void Start()
    {
        Singleton<GameManager>.instance.onGameStartEvent += GameManager_OnGameStart;
    }

    protected void OnDestroy()
    {
        Singleton<GameManager>.instance.onGameStartEvent -= GameManager_OnGameStart;
    }
	
	void GameManager_OnGameStart()
    {
        // Example: a value of 60 at server time 1000 becomes 1060.
        lastSpawnTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds + lastSpawnTime;
    }

    public void Tick()
    {
        FireOnTick();
    }
}
