/// <summary>
/// A jungle camp the bounty hunt can name as target, once enough of its units are alive.
/// </summary>
[System.Serializable]
public class BountyHuntCamp
{
    public SpawnerContainer spawnerContainer;
    public int minAliveUnits;
}
