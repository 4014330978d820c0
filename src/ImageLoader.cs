/*
 * Loads a named texture from the asset bundle that UpdateManager finds for the given load data
 * type.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImageLoader {

	private Dictionary<string, Object> editorTextures;

	public ImageLoader() {
	}

	public Texture2D LoadTexture(string name, LoadDataType type) {
		AssetBundle bundle = UpdateManager.instance.FindBundle(type.ToString(), true);
		return (Texture2D)bundle.Load(name);
	}
}
