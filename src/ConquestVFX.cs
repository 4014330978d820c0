using UnityEngine;

/// <summary>
/// Effects of a conquest point, per side: west for the local hero's team, east for the others,
/// once while it is being captured and the one shown while it stays captured.
/// </summary>
public class ConquestVFX : MonoBehaviour
{
    public Transform westPrefabOnCapture;
    public Transform eastPrefabOnCapture;
    public Transform westPrefabCaptured;
    public Transform eastPrefabCaptured;
}
