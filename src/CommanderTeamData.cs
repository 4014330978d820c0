/*
 * Declares CommanderTeamData, an empty class with no members or behavior.
 */
using Assets._Inventory;
using Assets._Network.Photon;
using Assets._Shop;
using UnityEngine;

public class CommanderTeamData
{
}
