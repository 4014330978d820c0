using MFramework;
using UnityEngine;

/// <summary>
/// One sound the game can play: its clip, whether it loops, and the volume group it is routed
/// through. Emitters play it; the managers stamp the category before playing.
/// </summary>
public class AudioEvent : ScriptableObject
{
    public AudioClip m_AudioClip;
    public bool m_Loop;
    public AudioCategory m_AudioCategory;

    /// <summary>
    /// Seconds one play lasts from its start point; a looping event never ends on its own and an
    /// event without a clip ends at once.
    /// </summary>
    public float GetLength()
    {
        if (m_Loop)
            return float.PositiveInfinity;
        return m_AudioClip != null ? m_AudioClip.length : 0f;
    }
}
