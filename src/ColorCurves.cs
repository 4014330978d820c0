using System;
using UnityEngine;

/// <summary>
/// use it to controll color with curves
/// </summary>
[Serializable]
public class ColorCurves
{
    /// <summary>
    /// Each channel curve is sampled at the same progress, usually 0 to 1 over the lifetime.
    /// </summary>
    public AnimationCurve r;    //red
    public AnimationCurve g;    //green
    public AnimationCurve b;    //blue
    public AnimationCurve a;    //alpha

    //get color picking progress
    public Color GetColor(float progress)
    {
        Color color = new Color(
            r.Evaluate(progress),
            g.Evaluate(progress),
            b.Evaluate(progress),
            a.Evaluate(progress)
            );
        return color;
    }
}
