using System;

/// <summary>
/// Bitflag enum that can be used to specify which parent edges that a control's edges should stay anchored to
/// </summary>
[Flags]
public enum dfAnchorStyle
{
	/// <summary>
	/// Stay anchored to the parent's top edge
	/// </summary>
	Top = 1,

	/// <summary>
	/// Stay anchored to the parent's bottom edge
	/// </summary>
	Bottom = 2,

	/// <summary>
	/// Stay anchored to the parent's left edge
	/// </summary>
	Left = 4,

	/// <summary>
	/// Stay anchored to the parent's right edge
	/// </summary>
	Right = 8,

	/// <summary>
	/// Stay anchored to all of the parent's edges
	/// </summary>
	All = Top | Bottom | Left | Right,

	/// <summary>
	/// Stay anchored in the center along the horizontal axis
	/// </summary>
	CenterHorizontal = 64,

	/// <summary>
	/// Stay anchored in the center along the vertical axis
	/// </summary>
	CenterVertical = 128,

	/// <summary>
	/// Proportional is 256, clear of the edge and centre bits.
	/// </summary>
	Proportional = 256,

	/// <summary>
	/// None is 0, so HasFlag(None) is always true; test for None with equality.
	/// </summary>
	None = 0

} // dfAnchorStyle
