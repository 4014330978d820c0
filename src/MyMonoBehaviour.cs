using UnityEngine;

/// <summary>
/// Common base of the game's own components.
/// </summary>
public abstract class MyMonoBehaviour : MonoBehaviour
{
}
