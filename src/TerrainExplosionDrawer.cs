/*
 * Builds a square mesh that follows the terrain around a point, then fades it out. SetPosition
 * samples HeightMap on a grid of points spaced by density over pos ± range and lifts each vertex
 * slightly above the ground. It triangulates the grid and collapses any triangle that has a vertex
 * far below a reference height. Update lowers the material alpha linearly over lifeTime and
 * destroys the object when that time is up. An infinite lifeTime keeps it forever.
 */
using UnityEngine;
 
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class TerrainExplosionDrawer : MonoBehaviour {
	public Material material;
	public float lifeTime = float.PositiveInfinity;
	public float density = 1f;
	
	
	float spawnTime;
	
    Mesh mesh;
    Renderer rend;
	Vector3 beg, end;
	
	void Start()
	{
		spawnTime = Time.time;
	}
	
	void Update()
	{
		if (lifeTime == float.PositiveInfinity) return;
		
		if (spawnTime + lifeTime < Time.time)
		{
     		Destroy(gameObject);
		}
     	else
     	{
         	Color c = material.color;
         	// Example: a lifeTime of 2 gives alpha 0.75 at 0.5 s after spawn.
         	c.a = 1f - (Time.time - spawnTime) / lifeTime;
           // rend is assigned only in SetPosition, so there is no fade until that method has run.
           if (rend != null) rend.material.SetColor("_Color", c);
     	}
	}
	
   public void SetPosition(Vector3 pos, float range) 
   {
		// Subtracting the object's position turns world sample points into mesh-local vertices.
		Vector3 trans = -transform.position;
		
       beg = new Vector3(pos.x - range, pos.y, pos.z - range);
       end = new Vector3(pos.x + range, pos.y, pos.z + range);
		
		float distance = 2f * range;

		Vector3 distV = (end - beg);
		// Stepping along the normalized diagonal gives an x step of density/√2. Example: range 5
		// and density 1 give a step of 0.7071 and res = ceil(10 / 0.7071) = 15 points per side.
		Vector3 dist = distV.normalized * density;
		int res = Mathf.CeilToInt((end.x - beg.x) / dist.x);
		
       mesh = new Mesh();
       mesh.name = "Explosion";
		Vector3[] vertices = new Vector3[res * res];
       Vector3[] normals = new Vector3[res * res];
		Vector2[] uv = new Vector2[res * res];
		
		float z = beg.z;
		
		// The step is widened by res/(res-1), for example from 0.7071 to 0.7576 when res is 15.
		dist *= res / (float)(res - 1);
		
		int vi = 0;
		for (int i = 0; i < res; i++)
		{
			float x = beg.x;
			for (int j = 0; j < res; j++)
			{
				// The 0.02 lift keeps the mesh just above the terrain surface.
				vertices[vi] = new Vector3(x, HeightMap.GetHeight(x, z) + 0.02f, z)  + trans;
				// UVs run from 0 across the 2·range width of the square.
				uv[vi] = new Vector2((x - beg.x) / distance, (z - beg.z) / distance);
				normals[vi] = Vector3.up;
				
				vi++;
				x += dist.x;
			}
			z += dist.z;
		}
		
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.normals = normals;
		
		var h1 = HeightMap.GetHeight((beg + end) * 0.5f);
		var h2 = HeightMap.GetHeight(beg);
		var h3 = HeightMap.GetHeight(beg);
		
		// Reference height: the average of the three sampled heights.
		var minval = 0.3333f * (h1 + h2 + h3);
		
       // Each of the (res-1)² cells holds two triangles of three indices each; res 15 gives 1176
       // indices.
       int[] triangles = new int[(res - 1) * (res - 1) * 6];
		int ti = 0;
		for (int i = 0; i < res - 1; i++)
		{
			for (int j = 0; j < res - 1; j++)
			{
				triangles[ti] = j + i * res;
				triangles[ti + 1] = (j + 1) + (i + 1) * res;
                triangles[ti + 2] = (j + 1) + i * res;

				// A triangle with any vertex more than 100 units below the reference is collapsed
				// to index 0, which hides it without resizing the array.
				if (vertices[triangles[ti]].y + 100 < minval ||
					vertices[triangles[ti + 1]].y + 100 < minval ||
					vertices[triangles[ti + 2]].y + 100 < minval)
				{
					triangles[ti] = triangles[ti + 1] = triangles[ti + 2] = 0;
				}
				
				ti += 3;
				
				triangles[ti] = j + i * res;
				triangles[ti + 1] = j + (i + 1) * res;
				triangles[ti + 2] = (j + 1) + (i + 1) * res;

				if (vertices[triangles[ti]].y + 100 < minval ||
					vertices[triangles[ti + 1]].y + 100 < minval ||
					vertices[triangles[ti + 2]].y + 100 < minval)
				{
					triangles[ti] = triangles[ti + 1] = triangles[ti + 2] = 0;
				}
				ti += 3;
			}
		}
       mesh.triangles = triangles;
		
		mesh.RecalculateBounds();
		rend = gameObject.renderer;
		rend.material = material;
       MeshFilter filter = gameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
       filter.mesh = mesh;
   }
}
