using UnityEngine;

/// <summary>
/// World-space bars over an entity (index 0 is life, 1 is energy). Each has a front fill and a
/// background fill that trails behind it after a loss; a fill is scaled along x to its progress,
/// a fraction of the whole bar.
/// </summary>
public class GUIProgressBar : MonoBehaviour
{
	public Transform[] bars = new Transform[0];
	public Transform[] bcgBars = new Transform[0];

	private float[] progress;
	private float[] bcgProgress;

	public float GetProgress(int index)
	{
		return Values(ref progress)[index];
	}

	public float GetBcgProgress(int index)
	{
		return Values(ref bcgProgress)[index];
	}

	public void SetProgress(int index, float value, float bcgValue)
	{
		Values(ref progress)[index] = value;
		Values(ref bcgProgress)[index] = bcgValue;
		Fill(bars, index, value);
		Fill(bcgBars, index, bcgValue);
	}

	public void SetColors(int index, Color color, Color bcgColor)
	{
		Paint(bars, index, color);
		Paint(bcgBars, index, bcgColor);
	}

	private float[] Values(ref float[] values)
	{
		if (values == null)
		{
			values = new float[Mathf.Max(2, Mathf.Max(bars.Length, bcgBars.Length))];
		}
		return values;
	}

	private static void Fill(Transform[] fills, int index, float value)
	{
		if (index < fills.Length && fills[index] != null)
		{
			Vector3 scale = fills[index].localScale;
			scale.x = Mathf.Clamp01(value);
			fills[index].localScale = scale;
		}
	}

	private static void Paint(Transform[] fills, int index, Color color)
	{
		if (index < fills.Length && fills[index] != null && fills[index].renderer != null)
		{
			fills[index].renderer.material.color = color;
		}
	}
}
