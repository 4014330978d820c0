/*
 * Serializable data naming a season, its number and its special avatars.
 */
using System.Collections.Generic;

[System.Serializable]
public class AvatarSeason
{
    public string SeasonName;
    public int SeasonNumber;
    public List<AvatarModel> SpecialAvatars;
}
