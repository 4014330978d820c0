/*
 * Plain data holder for one hero's summary: icon, level, names, kills, deaths, assists, slot, team
 * and three slot icons.
 */
using UnityEngine;
using Assets._Client;

public class HeroSummaryContainer
{
    public string Icon;
    public int Lvl;
    public string EntityName;
    public string PlayerName;
    public int Kills;
    public int Deaths;
    public int Assists;
    public int slot;
    public Team EntityTeam;
    public Texture2D defenseSlotIcon;
    public Texture2D damageSlotIcon;
    public Texture2D powerSlotIcon;
}
