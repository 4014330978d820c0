/*
 * Serializable float gold rewards for kills, assists and the whole team, as base and per-level
 * amounts.
 */
using UnityEngine;

[System.Serializable]
public class GoldInitValues
{
    public float goldForBaseLvlKill;
    public float goldPerLvlKill;

    public float goldForBaseLvlAssist;
    public float goldPerLvlAssist;

    public float goldForBaseLvlAllTeam;
    public float goldPerLvlAllTeam;
}
