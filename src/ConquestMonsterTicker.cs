/*
 * Sets a spawner's prefab to the east or west monster when the conquest point's last capturing
 * team changes to a real team, then fires a spawn tick. The capture listener is attached only when
 * the game manager raises its game-start event.
 */
using Assets._Client;
using Assets.game;
using UnityEngine;
using Assets._Controllable.BasicEntity;

/// <summary>
/// Conquest monster ticker spawns monsters of the team that captured the point. Ticks when the point changes its capturing team.
/// </summary>
public class ConquestMonsterTicker : SpawnerTicker
{
    public ConquestPoint conquestPoint;
    public Spawner spawner;
    public Entity eastMonsterPrefab;
    public Entity westMonsterPrefab;

    void Awake()
    {
        Singleton<GameManager>.instance.onGameStartEvent += GameManager_OnGameStart;
    }

    protected void OnDestroy()
    {
        Singleton<GameManager>.instance.onGameStartEvent -= GameManager_OnGameStart;
    }
    void Start()
    {
        (eastMonsterPrefab as Monster).CacheSkinPrefab();
        (westMonsterPrefab as Monster).CacheSkinPrefab();
    }

    private void GameManager_OnGameStart()
    {
        conquestPoint.onLastCaptureTeamChange += OnConquestPointCaptureChange;
    }

    private void OnConquestPointCaptureChange(Team before, Team after)
    {
        // A repeated team or a change to Team.None spawns nothing.
        if (before != after && after != Assets._Client.Team.None)
        {
            // Any team other than East gets the west prefab.
            if (after == Assets._Client.Team.East)
                spawner.prefab = eastMonsterPrefab;
            else
                spawner.prefab = westMonsterPrefab;

            // The prefab is swapped before the tick, so the spawner listening to the tick uses the
            // new team's monster.
            Tick();
        }
    }

    public void Tick()
    {
        FireOnTick();
    }
}
