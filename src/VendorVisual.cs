/// <summary>
/// Visual side of a vendor: what every entity shows (stealth tinting, dying and respawn effects,
/// its minimap pawn).
/// </summary>
public class VendorVisual : EntityVisual
{
}
