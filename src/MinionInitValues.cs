/*
 * Adds a lane to the move-attacker initial values for minions.
 */
using Assets._Maps;
using Assets._Pathfinding;
using System;
using UnityEngine;

[System.Serializable]
public class MinionInitValues : MoveAttackerInitValues
{
    public Lane lane;
}
