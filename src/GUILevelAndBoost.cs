using Assets._Controllable._EntityPreferences;
using UnityEngine;

/// <summary>
/// A hero's level over its bars, and a fill showing the part left of the boost it is under.
/// </summary>
public class GUILevelAndBoost : MonoBehaviour
{
	public SpriteText levelLabel;
	public Transform effectFill;

	public void SetLevel(int level)
	{
		if (levelLabel != null)
		{
			levelLabel.Text = level.ToString();
		}
	}

	public void SetEffectProgress(BoostType type, float progress)
	{
		progress = Mathf.Clamp01(progress);
		if (effectFill != null)
		{
			effectFill.gameObject.SetActive(progress > 0f);
			Vector3 scale = effectFill.localScale;
			scale.x = progress;
			effectFill.localScale = scale;
		}
	}
}
