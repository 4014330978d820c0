/*
 * Inspector-serializable data holder for one guild's identity and ranking.
 */
using UnityEngine;

[System.Serializable]
public class Guild
{
    public string name;
    public string tag;
    public Texture2D icon;
    public int rankPoints;
    public int rankPlace;
}
