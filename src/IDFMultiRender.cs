using UnityEngine;

/// <summary>
/// Defines an interface that dfControl subclasses can implement
/// to enable rendering multiple renderable data structures.
/// </summary>
public interface IDFMultiRender
{
	/// <summary>
	/// One call may yield several dfRenderData entries in the returned list.
	/// </summary>
	dfList<dfRenderData> RenderMultiple();

}
