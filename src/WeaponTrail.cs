using System.Collections;
using UnityEngine;

/// <summary>
/// Trail of a weapon swing, drawn by the trail renderers under the weapon: they draw while Emit
/// is on, and a reset drops what they have drawn so far.
/// </summary>
public class WeaponTrail : MonoBehaviour
{
    public bool Emit
    {
        set
        {
            foreach (TrailRenderer trailRenderer in GetComponentsInChildren<TrailRenderer>())
                trailRenderer.enabled = value;
        }
    }

    public void ResetTrail()
    {
        StartCoroutine(ClearTrail());
    }

    /// <summary>
    /// As on a death, the trail time is negative for one frame, which drops the drawn trail.
    /// </summary>
    private IEnumerator ClearTrail()
    {
        TrailRenderer[] trailRenderers = GetComponentsInChildren<TrailRenderer>();
        foreach (TrailRenderer trailRenderer in trailRenderers)
            if (trailRenderer.time > 0f)
                trailRenderer.time = -trailRenderer.time;
        yield return null;
        foreach (TrailRenderer trailRenderer in trailRenderers)
            if (trailRenderer.time < 0f)
                trailRenderer.time = -trailRenderer.time;
    }
}
