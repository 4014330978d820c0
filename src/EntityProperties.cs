using Assets._Network.Codes;

/// <summary>
/// Keys of a spawned entity's network data, read where the entity is made again from it: they
/// are the codes its sender puts the name and the team under.
/// </summary>
public enum EntityProperties : byte
{
    SpawnName = (byte)EntityProperty.Name,
    SpawnTeam = (byte)EntityProperty.Team
}
