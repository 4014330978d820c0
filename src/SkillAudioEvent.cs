/*
 * Serializable pair linking a SkillAudioEventCode value to an AudioEvent.
 */
using UnityEngine;

[System.Serializable]
public class SkillAudioEvent {

    public SkillAudioEventCode eventCode;
    public AudioEvent audioEvent;	
}
