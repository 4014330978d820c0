/*
 * Component bundling a skill's assets: name, icon, sounds, bullet effects, morph and effect
 * transforms, and stacks.
 */
using UnityEngine;

public class SkillDataPackage : MonoBehaviour
{
    public string packageName;
    public Texture2D icon;
    public SkillAudioDataPackage sounds;
    public BulletEffect[] bullets;
    public Transform[] morphs;
    public Transform[] effects;
    public StackEffect[] stacks;
}
