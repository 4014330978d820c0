using UnityEngine;

public class SkillAudioEvent : MonoBehaviour {

    /// <summary>
    /// Pairs a skill event code with the audio event used for it.
    /// </summary>
    public SkillAudioEventCode eventCode;
    public AudioEvent audioEvent;	
}
