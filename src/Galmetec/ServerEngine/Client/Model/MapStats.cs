namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// How many matches a user played on one map.
    /// </summary>
    public class MapStats
    {
        public string MapName { get; set; }

        public int MatchesCount { get; set; }
    }
}
