namespace QuickgameData
{
    /// <summary>
    /// A player as the matchmaking server knows it: the Photon actor id, the name and the user's
    /// database id, which the teams of a found room hold.
    /// </summary>
    public class PlayerData
    {
        public int Id;
        public string Name;
        public int UserID;
    }
}
