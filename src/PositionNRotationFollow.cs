/*
 * Each frame copies target's world position and rotation onto this object, using the Transform
 * cached in Awake.
 */
using UnityEngine;

public class PositionNRotationFollow : MonoBehaviour
{
	public Transform target;

	private Transform trans;

	private void Awake()
	{
		trans = transform;
	}

	private void Update()
	{
		trans.position = target.position;
		trans.rotation = target.rotation;
	}
}
