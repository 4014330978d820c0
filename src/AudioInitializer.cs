/*
 * Finds every AudioEmitter under this object, including inactive ones, assigns the AudioManager's
 * sound category to its event, then activates the emitter's object.
 */
using UnityEngine;

public class AudioInitializer : Singleton<AudioInitializer>
{
    public void Initialize()
    {
        AudioEmitter[] emitters = gameObject.GetComponentsInChildren<AudioEmitter>(true);
        foreach (AudioEmitter emitter in emitters)
        {
            emitter.m_AudioEvent.m_AudioCategory = Singleton<AudioManager>.instance.categorySounds;            
            emitter.gameObject.SetActive(true);
        }
    }
}
