/*
 * Draws a red editor sphere at the center of the attached renderer's world bounds, and removes
 * itself in Awake.
 */
using UnityEngine;

public class SphereGizmosBoundsCenter : MonoBehaviour
{
	public float viewSize = 0.1f;

	void Awake()
	{
		Destroy(this);
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(renderer.bounds.center, viewSize);
	}
}
