/*
 * Holds inspector settings only: a material, an optional mesh, a texture size, a color and a save
 * path.
 */
using UnityEngine;

public class MaterialBaker : MonoBehaviour
{
	public Material mat;
	[Tooltip("Optional")]
	public Mesh mesh;
	public Vector2 texSize = new Vector2(1024f, 1024f);
	public Color emptyMeshPlaceColor = new Color(0.5f, 0.5f, 1f);
	public string pathToSave = "";
}
