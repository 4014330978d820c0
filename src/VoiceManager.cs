/*
 * An empty class deriving from Singleton over itself, adding no members.
 */
using UnityEngine;

public class VoiceManager : Singleton<VoiceManager>
{
}
