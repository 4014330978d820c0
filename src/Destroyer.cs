using UnityEngine;

/// <summary>
/// Removes its object, children included, after a delay.
/// </summary>
public class Destroyer : MonoBehaviour
{
    public void DestroyWithChildren(float time)
    {
        Destroy(gameObject, time);
    }
}
