/*
 * A component that only holds an inspector-assigned array of weapon GameObjects.
 */
using UnityEngine;

public class WeaponAssets : MonoBehaviour
{
	public GameObject[] weapons;
}
