/*
 * Serializable integer experience rewards for kills, assists and the whole team, as base and
 * per-level amounts.
 */
using UnityEngine;

[System.Serializable]
public class ExpInitValues {
    public int expForBaseLvlKill;
    public int expPerLvlKill;

    public int expForBaseLvlAssist;
    public int expPerLvlAssist;

    public int expForBaseLvlAllTeam;
    public int expPerLvlAllTeam;
}
