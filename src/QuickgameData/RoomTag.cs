namespace QuickgameData
{
    /// <summary>
    /// The kind of game a room is made for. It goes to the matchmaking server as a byte and is kept
    /// in the room's "Tag" property, which Room reads back as a byte. Names that the menus, the
    /// invitations and the bots use for the same kind share its value.
    /// </summary>
    public enum RoomTag : byte
    {
        None = 0,
        Public = 1,
        PVP = Public,
        normal = Public,
        RankedPVP = 2,
        Ranked = RankedPVP,
        ranked = RankedPVP,
        COOP_EASY = 3,
        MatchMakingCoopEasy = COOP_EASY,
        Bot_EasyAI = COOP_EASY,
        automatch_easy = COOP_EASY,
        PvEEasy = COOP_EASY,
        COOP_MEDIUM = 4,
        MatchMakingCoopNormal = COOP_MEDIUM,
        Bot_NormalAI = COOP_MEDIUM,
        automatch_medium = COOP_MEDIUM,
        PvEMedium = COOP_MEDIUM,
        COOP_HARD = 5,
        MatchMakingCoopHard = COOP_HARD,
        Bot_HardAI = COOP_HARD,
        automatch_hard = COOP_HARD,
        PvEHard = COOP_HARD,
        RankedCoop = 6,
        Training = 7,
        QUICKPLAY = 8,
        Quick = 9,
        VersusAi = 10,
        Coop = 11,
        coop_1v1 = 12,
        coop_3v3 = 13,
        coop_offline = 14,
        CookOff = 15,
        RankedTDM = 16,
        NonRankedTDM = 17,
        RankedCTF = 18,
        MOBA = 19,
        Faceted = 20,
        CUSTOMROOM = QUICKPLAY,
        CreatedWithMapSelector = 22,
        tournament = 23
    }
}
