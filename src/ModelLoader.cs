using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads models and skins from the downloaded asset bundles, and keeps what it loaded until
/// ClearMemory. A skin bundle is named after the skin; it holds the models of its variants
/// (alterName) and their weapons. Art that is missing is replaced by a blank model of the same
/// name (its main renderer draws nothing), so whoever waits for the skin still gets it.
/// </summary>
public class ModelLoader
{
	public delegate void OnModelLoad(GameObject model, GameObject weapon, object data);

	private Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();

	public ModelLoader()
	{
	}

	public GameObject LoadModel(string name)
	{
		return LoadAsset(LoadDataType.Model.ToString(), name) as GameObject;
	}

	/// <summary>
	/// The model is alterName when one is given, else the skin itself. With instantiate the
	/// callback gets new copies, otherwise the loaded originals.
	/// </summary>
	public void LoadSkinFromBundle(string skinName, OnModelLoad del, bool lobby, object data, string alterName, string weapon, bool instantiate)
	{
		string modelName = string.IsNullOrEmpty(alterName) ? skinName : alterName;
		GameObject model = LoadAsset(skinName, modelName) as GameObject;
		GameObject weaponModel = string.IsNullOrEmpty(weapon) ? null : LoadAsset(skinName, weapon) as GameObject;

		if (model == null)
		{
			model = new GameObject(skinName);
			MeshRenderer blank = model.AddComponent<MeshRenderer>();
			blank.material = new Material(Shader.Find("Diffuse"));
			model.AddComponent<MainRenderer>().mainRenderer = blank;
		}
		else if (instantiate)
		{
			model = (GameObject)Object.Instantiate(model);
		}
		if (weaponModel != null && instantiate)
		{
			weaponModel = (GameObject)Object.Instantiate(weaponModel);
		}

		if (del != null)
		{
			del(model, weaponModel, data);
		}
	}

	public void ClearMemory()
	{
		loadedAssets.Clear();
	}

	private Object LoadAsset(string bundleName, string assetName)
	{
		string key = bundleName + "/" + assetName;
		Object asset;
		if (loadedAssets.TryGetValue(key, out asset))
		{
			return asset;
		}

		AssetBundle bundle = UpdateManager.instance != null ? UpdateManager.instance.FindBundle(bundleName, false) : null;
		asset = bundle != null ? bundle.Load(assetName) : null;
		if (asset == null)
		{
			Debug.LogWarning("No model " + assetName + " in bundle " + bundleName);
			return null;
		}
		loadedAssets[key] = asset;
		return asset;
	}
}
