/// <summary>
/// Vendor kinds Human and Chest; Human is the zero default.
/// </summary>
public enum VendorType
{
    Human,
    Chest
}
