using _GUI._Daikon.Core;

/// <summary>
/// The control dragged inventory items are moved under while they are dragged, so they are drawn
/// above every inventory page.
/// </summary>
public class InventoryCommonDrag : UIElement
{
}
