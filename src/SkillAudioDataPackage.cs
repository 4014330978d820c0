/*
 * Unity component holding the audio events for a skill.
 */
using UnityEngine;

public class SkillAudioDataPackage : MonoBehaviour
{
    public SkillAudioEvent[] skillEvents;
}
