/*
 * Gizmo aid drawn while the object is selected. It draws a line from every PointLightEffect to
 * this renderer's bounds centre, green when the light is closer than its toleranceRange and red
 * otherwise. It also lists each distance in distances and marks the mesh vertices with white
 * spheres.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class PointLightEffectRendererCatchCheck : MonoBehaviour
{
	[Serializable]
	public class DistToLight
	{
		public PointLightEffect light;
		public Single dist;
	}
	public List<DistToLight> distances;
	public Vector3[] vertices;

	void OnDrawGizmosSelected()
	{
		PointLightEffect[] lights = FindObjectsOfType<PointLightEffect>();

		if(distances == null)
			distances = new List<DistToLight>();

		distances.Clear();
		foreach(PointLightEffect light in lights)
		{
			// SqrDistance measures to the nearest point of the bounds box, not its centre, and is
			// zero when the light is inside the box.
			Single distToCenter = Mathf.Sqrt(renderer.bounds.SqrDistance(light.transform.position));

			Gizmos.color = (distToCenter < light.toleranceRange) ? Color.green : Color.red;
			Gizmos.DrawLine(light.transform.position, renderer.bounds.center);

			DistToLight newObject = new DistToLight();
			newObject.dist = distToCenter;
			newObject.light = light;
			distances.Add(newObject);
		}

		if(vertices == null)
		{
			// Converted to world space once with the transform as it is now, then reused on later
			// draws until the array is cleared.
			vertices = GetComponent<MeshFilter>().sharedMesh.vertices;
			for(Int32 i = 0; i < vertices.Length; i++)
			{
				vertices[i] = transform.TransformPoint(vertices[i]);
			}
		}
		
		Gizmos.color = Color.white;
		foreach(Vector3 vertice in vertices)
		{
			Gizmos.DrawSphere(vertice, 0.2f);
		}
	}
}
