/*
 * A Unity component whose Awake method has an empty body.
 */
using UnityEngine;

public class ResolutionManager : MonoBehaviour
{
    private void Awake()
    {
    }
}
