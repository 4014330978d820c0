using UnityEngine;

namespace MFramework
{
    /// <summary>
    /// A volume group (menu, music, sounds, voiceovers, announcer). Every emitter playing an event
    /// of the group multiplies its volume by the group's scalar, so a change reaches the sounds
    /// already playing.
    /// </summary>
    public class AudioCategory : ScriptableObject
    {
        private float m_VolumeScalar = 1f;

        public void SetVolumeScalar(float volumeScalar)
        {
            m_VolumeScalar = Mathf.Clamp01(volumeScalar);
        }

        public float GetVolumeScalar()
        {
            return m_VolumeScalar;
        }
    }
}
