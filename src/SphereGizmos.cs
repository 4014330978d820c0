/*
 * Draws a colored editor sphere at the object. When forceTransYOverHeightMap is non-zero, it also
 * snaps the object to that height above the ground, water or heightmap surface below.
 */
using UnityEngine;

public class SphereGizmos : MonoBehaviour
{
	public Color color = Color.red;
	public float viewSize = 0.1f;
	public float forceTransYOverHeightMap;

	void Awake()
	{
		// Removing itself in Awake keeps the gizmo and snapping code out of play mode.
		Destroy(this);
	}

	void OnDrawGizmos()
	{
		Transform trans = transform;
		Gizmos.color = color;
		Gizmos.DrawSphere(trans.position, viewSize);

		if (forceTransYOverHeightMap != 0)
		{
			LayerMask mask = 1 << LayerMask.NameToLayer("Ground") |
							 1 << LayerMask.NameToLayer("Water") |
							 1 << LayerMask.NameToLayer("Heightmap");
			RaycastHit hit;
			// The ray starts 1000 units above the object, so surfaces slightly above it are still
			// hit.
			if (Physics.Raycast(new Ray(trans.position + new Vector3(0, 1000, 0), Vector3.down), out hit, Mathf.Infinity, mask))
			{
				trans.position = new Vector3(trans.position.x, hit.point.y + forceTransYOverHeightMap, trans.position.z);
			}
		}
	}
}
