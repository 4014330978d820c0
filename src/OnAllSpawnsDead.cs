/*
 * Callbacks that receive the last killer plus either a single Spawner or a SpawnerContainer.
 */
using Assets._Controllable.BasicEntity;

public delegate void OnAllSpawnsDead(IAttackerControllable lastKiller, Spawner spawner);
public delegate void OnAllSpawnsGroupDead(IAttackerControllable lastKiller, SpawnerContainer spawnerContainer);
