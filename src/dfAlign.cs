/// <summary>
/// Indicates a preferred alignment for the control
/// </summary>
public enum dfAlign
{
	/// <summary>
	/// The preferred alignment is along the horizontal axis
	/// </summary>
	Horizontal,

	/// <summary>
	/// The preferred alignment is along the vertical axis
	/// </summary>
	Vertical
}
