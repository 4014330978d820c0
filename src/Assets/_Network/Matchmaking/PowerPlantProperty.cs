namespace Assets._Network.Matchmaking
{
    /// <summary>
    /// Byte keys of a player's Photon properties. They share ActorProperties' values, counting down
    /// from 255, so the name stays at 255 where the Photon client reads a joining player's name.
    /// </summary>
    public enum PowerPlantProperty : byte
    {
        Name = 255,
        Team = 254,
        Spectator = 252,
        HeroName = 250,
        IsReady = 249,
        PingValue = 248,
        FpsValue = 247,
        SlotNumber = 245,
        LoadingProgress = 244,
        HeroID = 243,
        UserDBId = 241,
        HeroParams = 240,
        ClientVersion = 237,
        Level = 236,
        Avatar = 235,
        IsTeam = 234
    }
}
