namespace Assets._Network.Matchmaking
{
    using Assets._Network.Photon.LoadbalancingApi;

    /// <summary>
    /// Byte keys of a player's Photon properties. They are ActorProperties' keys, counting down from
    /// 255, so the name stays at 255 where the Photon client reads a joining player's name.
    /// </summary>
    public enum PowerPlantProperty : byte
    {
        Name = ActorProperties.PlayerName,
        Team = ActorProperties.PlayerTeam,
        Spectator = ActorProperties.IsSpectator,
        HeroName = ActorProperties.PlayerCharacter,
        IsReady = ActorProperties.PlayerIsReady,
        PingValue = ActorProperties.PlayerPing,
        FpsValue = ActorProperties.PlayerFPS,
        SlotNumber = ActorProperties.PlayerSlot,
        LoadingProgress = ActorProperties.LoadingProgress,
        HeroID = ActorProperties.HeroID,
        UserDBId = ActorProperties.UserDBID,
        HeroParams = ActorProperties.SkinSet,
        ClientVersion = ActorProperties.ClientVersion,
        Level = ActorProperties.Level,
        Avatar = ActorProperties.Avatar,
        IsTeam = ActorProperties.IsTeam
    }
}
