/*
 * Turns the object to face the way it has moved since the last recorded position.
 */
using UnityEngine;

public class LookAtMoveDirection : MonoBehaviour
{
	private Vector3 lastPos;
	private Transform trans;

	private void Awake()
	{
		trans = transform;
		lastPos = trans.position;
	}

	private void Update()
	{
		Vector3 direction = trans.position - lastPos;
		// lastPos updates only after about 0.03 units of movement, so slow motion builds up over
		// frames before the facing changes.
		if (direction.sqrMagnitude > 0.001f)
		{
			trans.forward = direction.normalized;
			lastPos = trans.position;
		}
	}
}
