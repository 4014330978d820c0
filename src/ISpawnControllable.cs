/*
 * Spawn contract with a settable LifeTime and read-only remaining time, the spawn type and
 * specialisation, and a self-destruct flag. It also has a settable owner, command strings and
 * look-at position.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public interface ISpawnControllable : IEntityControllable
{
    float LifeTime { get; set; }
    float LifeTimeLeft { get; }
    SpawnType TypeOfSpawn { get; }
    SpawnSpecialisation SpecialistationOfSpawn { get; }
    bool IsSelfDestruct { get; }
    IEntityControllable SpawnOwner { get; set; }
    string[] Commands { get; set; }
    Vector3 LookAtPosition { get; set; }
}
