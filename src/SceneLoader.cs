/*
 * Loads scenes packed in asset bundles that UpdateManager finds by name. It loads the bundle asset
 * of that name, then loads the level named by the path's file name without extension. OwnerScript
 * must be an active MonoBehaviour, because completion callbacks and asynchronous loads run as
 * coroutines on it. The delegates map links scene names to callbacks used after an asynchronous
 * load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Matrix;
using UnityEngine;

public class SceneLoader
{
	public MonoBehaviour OwnerScript { get; set; }

	private Dictionary<string, DataLoader.OnSceneLoaded> delegates = new Dictionary<string, DataLoader.OnSceneLoaded>();

	public SceneLoader(MonoBehaviour ownerScript)
	{
		OwnerScript = ownerScript;
	}

	public void LoadScene(string name, DataLoader.OnSceneLoaded onSceneLoaded)
	{
		try
		{
			// Adds the bundle extension when missing. For example, "Arena" becomes "Arena.unity3d"
			// for the bundle, and the level loaded is "Arena".
			if (!name.Contains(".unity3d"))
				name += ".unity3d";

			var assetBundle = UpdateManager.instance.FindBundle(name);
			var areas = assetBundle.Load(name);

			var s = TakeSceneNameFromPath(name);
			Application.LoadLevel(s);

			// The callback is deferred one frame through the owner's coroutine, so it runs after
			// the level switch rather than inside this call.
			if (onSceneLoaded != null)
				OwnerScript.StartCoroutine(WaitOneFrameAndCallDelegate(onSceneLoaded));
		}
		catch (Exception e)
		{
			// Any failure, such as a missing bundle, is logged, and the callback is not scheduled.
			Debug.LogError("Error at loading scene: " + name + "\n" + e);
		}
	}

	private IEnumerator WaitOneFrameAndCallDelegate(DataLoader.OnSceneLoaded onSceneLoaded)
	{
		yield return 0; // frame 1
		onSceneLoaded();
	}

	public void LoadSceneAdditive(string name)
	{
		// Unlike LoadScene, this adds no extension and catches nothing, so a missing bundle throws
		// to the caller.
		var assetBundle = UpdateManager.instance.FindBundle(name);
		var areas = assetBundle.Load(name);

		Application.LoadLevelAdditive(TakeSceneNameFromPath(name));
	}

	public IEnumerator LoadSceneAdditiveAsync(string name)
	{
		var bundle = UpdateManager.instance.FindBundle(name);
		// A missing bundle logs and ends the coroutine without loading anything.
		if (bundle == null)
		{
			Debug.LogError("Null bundle for " + name);
			yield break;
		}

		var areasRequest = bundle.LoadAsync(name);
		yield return areasRequest;

		var request = Application.LoadLevelAdditiveAsync(TakeSceneNameFromPath(name));
		yield return request;
	}

	private void OnDownloadScene(AssetBundle bundle, string sceneName)
	{
		OwnerScript.StartCoroutine(LoadSceneAsync(bundle, sceneName));
	}

	private IEnumerator LoadSceneAsync(AssetBundle bundle, string sceneName)
	{
		var areasRequest = bundle.LoadAsync(sceneName);
		yield return areasRequest;

		var request = Application.LoadLevelAsync(TakeSceneNameFromPath(sceneName));
		yield return request;

		DataLoader.OnSceneLoaded del;
		// The entry is removed before invoking, so each registered callback runs at most once per
		// load.
		if (delegates.TryGetValue(sceneName, out del))
		{
			delegates.Remove(sceneName);
			del.Invoke();
		}
	}

	private void OnDownloadSceneAdditive(AssetBundle bundle, string sceneName)
	{
		var scene = bundle.mainAsset;

		Application.LoadLevelAdditive(TakeSceneNameFromPath(sceneName));
	}

	/// <summary>
	/// Strips folders and the last extension. For example, "Scenes/Arena.unity3d" becomes "Arena".
	/// </summary>
	public static string TakeSceneNameFromPath(string path)
	{
		return Path.GetFileNameWithoutExtension(path);
	}
}
