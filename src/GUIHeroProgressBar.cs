using UnityEngine;

/// <summary>
/// A hero's life and energy bars, with split marks over the life bar: the mark texture is tiled
/// once per split level.
/// </summary>
public class GUIHeroProgressBar : GUIProgressBar
{
	public Renderer splits;

	public void SetSplitLevel(int level)
	{
		if (splits == null)
		{
			return;
		}
		splits.enabled = level > 0;
		if (level > 0)
		{
			splits.material.mainTextureScale = new Vector2(level, 1f);
		}
	}
}
