/*
 * Copies the first child of a weapon bone onto a tagged target, one copy per request. OnEnable
 * finds the bone at Root/l_weapon, takes its first child, and finds the object tagged
 * trollThrowWeaponTarget. Setting throwActive makes the next Update clone that child under the
 * target, with its local position, rotation and scale reset.
 */
using UnityEngine;
using System.Collections; // Required for Arrays and other Collections

public class FindElementAndConnectToTarget : MonoBehaviour
{
    public Transform Weapon;
    public Transform Element;
    public Transform Target;
    public Transform clone;

    public bool throwActive = false;

    void OnEnable()
    {
        Weapon = transform.Find("Root/l_weapon").transform;
        Element = Weapon.GetChild(0);
        Target = GameObject.FindWithTag("trollThrowWeaponTarget").transform;
    }

    void Update()
    {
        if (throwActive)
        {
            // The flag is cleared before cloning, so a single request produces a single clone.
            throwActive = false;
            clone = Instantiate(Element, Target.position, Target.rotation) as Transform;
            clone.parent = Target;

            clone.transform.localPosition = Vector3.zero;
            clone.transform.localEulerAngles = Vector3.zero;
            clone.transform.localScale = Vector3.one;


        }
    }
}
