/*
 * Holds an inspector list of 2D textures and an output name. Generate returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class Texture3DGenerator : MonoBehaviour
{
	public List<Texture2D> textures;
	[Multiline]
	public string outTextureName = "MixedTexture";

	public Texture2D Generate()
	{
		return null;
	}
}
