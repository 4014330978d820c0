using Assets._Client;

/// <summary>
/// Which prefab (under Resources/Monsters) a monster of a name and team is made from.
/// </summary>
[System.Serializable]
public class MonsterNameAndPrefab
{
    public string name;
    public Team team;
    public string prefabName;
}
