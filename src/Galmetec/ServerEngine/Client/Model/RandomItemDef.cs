namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A catalogue entry for a randomized item.
    /// </summary>
    public class RandomItemDef
    {
        public string GameId { get; set; }

        public string BodyPart { get; set; }

        public int Tier { get; set; }

        public int SizeX { get; set; }

        public int SizeY { get; set; }
    }
}
