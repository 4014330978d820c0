/// <summary>
/// Builds avatar rank ids for a hero by joining a prefix, a "win" or "kill" suffix and a number,
/// e.g. prefix "p" with 2 gives "pwin2".
/// </summary>
[System.Serializable]
public class AvatarRankModel
{
    const string WinRankSuffix = "win";
    const string KillRankSuffix = "kill";

    public int SeasonNumber;
    public string HeroId;
    public string AvatarHeroRankPrefix;

    public string GetAvatarHeroWinRankId(int num)
    {
        return AvatarHeroRankPrefix + WinRankSuffix + num;
    }

    public string GetAvatarHeroKillRankId(int num)
    {
        return AvatarHeroRankPrefix + KillRankSuffix + num;
    }
}
