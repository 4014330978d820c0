/*
 * Attacker and mover contract with a fixed StartPosition and a settable CommanderTeamData.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

public interface ICommanderControllable : IAttackerControllable, IMoverControllable
{
    Vector3 StartPosition { get; }
    CommanderTeamData TeamData { get; set; }
}
