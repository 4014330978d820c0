using _GUI._Daikon.Core;

namespace Assets._OutGame
{
    /// <summary>
    /// Crafting panel of the equipment menu, opened from its craft ribbon.
    /// </summary>
    public class CraftingMenu : UIElement
    {
    }
}
