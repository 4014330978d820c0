namespace QuickgameData
{
    /// <summary>
    /// A room the matchmaking server found: its name on the Photon server at Server (empty: the
    /// current one), the map, the room tag as a byte, and the user ids seated in each team by slot,
    /// where -1 is a seat for a bot.
    /// </summary>
    public class RoomData
    {
        public string Name;
        public string Map;
        public string Server;
        public byte Tag;
        public int[] FirstTeam = new int[0];
        public int[] SecondTeam = new int[0];
    }
}
