/*
 * Marks a horse prefab and holds the point the rider attaches to.
 */
using UnityEngine;

public class EredinHorse : MonoBehaviour
{
    public Transform offset;
}
