namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A shop product: its price in reagents and its ids in the stores.
    /// </summary>
    public class ItemPriceDTO
    {
        public string GameId { get; set; }

        public int ReagentsPrice { get; set; }

        public string AppStoreProductId { get; set; }

        public string GooglePlayStoreProductId { get; set; }
    }
}
