namespace Assets._Network.Codes
{
    using Assets._Network.Matchmaking;

    /// <summary>
    /// Byte keys of the room lobby's commands to the master client and of the player properties it
    /// sets in reply; those share the player property keys, and no two keys of a command meet.
    /// </summary>
    public enum Ids : byte
    {
        Team = (byte)PowerPlantProperty.Team,
        HeroName = (byte)PowerPlantProperty.HeroName,
        IsReady = (byte)PowerPlantProperty.IsReady,
        SlotNumber = (byte)PowerPlantProperty.SlotNumber,
        HeroID = (byte)PowerPlantProperty.HeroID,
        CharacterName = 1,
        PlayersHeros = 2
    }
}
