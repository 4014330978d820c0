namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A chest won after a match: once rolled it gives either an item or one more inventory page.
    /// </summary>
    public class MysteriousChest
    {
        public bool IsRolled { get; set; }

        public Item ItemRolled { get; set; }

        public bool InventoryExpanderRolled { get; set; }
    }
}
