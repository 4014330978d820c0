namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A catalogue entry for an item that is not randomized.
    /// </summary>
    public class ItemDef
    {
        public string GameId { get; set; }

        public string GameCharId { get; set; }

        public string Type { get; set; }

        public string Rarity { get; set; }

        public int Tier { get; set; }

        public int SizeX { get; set; }

        public int SizeY { get; set; }

        public bool IsStackable { get; set; }

        public string AppStoreProductId { get; set; }

        public string GooglePlayStoreProductId { get; set; }
    }
}
