using Assets._Inventory;
using Assets._Network.Photon;
using Assets._Shop;
using _GUI._Aton._Commander;
using UnityEngine;
using _GUI._Daikon.Commander;
using _GUI._Nitocris;
using _GUI._Sobek;
using _GUI._Sobek.Item;

/// <summary>
/// This class declares no members.
/// </summary>
public class CommanderTeamData
{
}
