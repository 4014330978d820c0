using _GUI._Daikon.Core;

/// <summary>
/// Tooltip of the proficiencies menu, shown and hidden through its dfControl.
/// </summary>
public class ProficiencyTooltip : UIElement
{
}
