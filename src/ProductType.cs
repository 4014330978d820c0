/// <summary>
/// Product kinds; Unknown is 0 and therefore the default for unset values.
/// </summary>
public enum ProductType
{
    Unknown,
    Skin,
    Hero,
    Bundle,
    InventoryPage,
    Reagents,
    RandomItem
}
