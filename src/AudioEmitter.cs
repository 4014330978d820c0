using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays AudioEvents through the AudioSource of its object. What plays is tracked here from the
/// events' lengths, so the playing state does not depend on the sound device.
/// </summary>
public class AudioEmitter : MonoBehaviour
{
    /// <summary>
    /// Overlap lets a new event play beside the ones still playing; Interrupt stops them first.
    /// </summary>
    public enum PlayMode
    {
        Overlap,
        Interrupt
    }

    public PlayMode m_PlayMode = PlayMode.Overlap;

    /// <summary>
    /// Played each time the emitter is enabled, when set.
    /// </summary>
    public AudioEvent m_AudioEvent;

    /// <summary>
    /// Seconds into the clip where the next play starts.
    /// </summary>
    public float startPlayPoint;

    private float m_VolumeScalar = 1f;
    private readonly List<AudioEvent> m_PlayingEvents = new List<AudioEvent>();
    private readonly List<float> m_EndTimes = new List<float>();

    void Awake()
    {
        if (GetComponent<AudioSource>() == null)
            gameObject.AddComponent<AudioSource>();
    }

    void OnEnable()
    {
        if (m_AudioEvent != null)
            Play(m_AudioEvent);
    }

    void OnDisable()
    {
        Stop();
    }

    void Update()
    {
        // Finished events are dropped, and a category change reaches the sound still playing.
        for (int i = m_PlayingEvents.Count - 1; i >= 0; i--)
        {
            if (m_EndTimes[i] <= Time.time)
            {
                m_PlayingEvents.RemoveAt(i);
                m_EndTimes.RemoveAt(i);
            }
        }
        ApplyVolume();
    }

    public void Play(AudioEvent audioEvent)
    {
        if (audioEvent == null)
            return;
        if (m_PlayMode == PlayMode.Interrupt)
            Stop();

        AudioSource source = audio;
        if (m_PlayMode == PlayMode.Interrupt || !source.isPlaying)
        {
            source.clip = audioEvent.m_AudioClip;
            source.loop = audioEvent.m_Loop;
            source.Play();
            source.time = startPlayPoint;
        }
        else if (audioEvent.m_AudioClip != null)
        {
            source.PlayOneShot(audioEvent.m_AudioClip);
        }

        m_PlayingEvents.Add(audioEvent);
        m_EndTimes.Add(Time.time + Mathf.Max(0f, audioEvent.GetLength() - startPlayPoint));
        ApplyVolume();
    }

    public void Stop()
    {
        m_PlayingEvents.Clear();
        m_EndTimes.Clear();
        AudioSource source = GetComponent<AudioSource>();
        if (source != null)
            source.Stop();
    }

    /// <summary>
    /// With no event, whether anything plays; otherwise whether that event does.
    /// </summary>
    public bool GetIsPlaying(AudioEvent audioEvent = null)
    {
        for (int i = 0; i < m_PlayingEvents.Count; i++)
        {
            if (m_EndTimes[i] > Time.time && (audioEvent == null || m_PlayingEvents[i] == audioEvent))
                return true;
        }
        return false;
    }

    public void SetVolumeScalar(float volumeScalar)
    {
        m_VolumeScalar = Mathf.Clamp01(volumeScalar);
        ApplyVolume();
    }

    /// <summary>
    /// The source plays at the emitter's scalar times the category scalar of the newest event.
    /// </summary>
    private void ApplyVolume()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source == null)
            return;
        AudioEvent newest = m_PlayingEvents.Count > 0 ? m_PlayingEvents[m_PlayingEvents.Count - 1] : null;
        float categoryScalar = newest != null && newest.m_AudioCategory != null ? newest.m_AudioCategory.GetVolumeScalar() : 1f;
        source.volume = m_VolumeScalar * categoryScalar;
    }
}
