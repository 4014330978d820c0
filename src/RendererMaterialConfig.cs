/*
 * A serializable pair of materials, main and dissolve, editable in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class RendererMaterialConfig
{
	public Material mainMat;
	public Material dissolveMat;
}
