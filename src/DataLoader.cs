/*
 * Unity singleton that forwards model, texture and scene loading to three helper loaders. The
 * loaders are only created in Start, so the forwarding methods need Start to have run first.
 */
using UnityEngine;

/// <summary>
/// Class, that load data with all operations
/// </summary>
public class DataLoader : Singleton<DataLoader>
{
    public delegate void OnSceneLoaded();

    private ModelLoader modelLoader;
    private ImageLoader imageLoader;
    private SceneLoader sceneLoader;
    
    public DataLoader() { }

    void Start()
    {
        modelLoader = new ModelLoader();
        imageLoader = new ImageLoader();
        sceneLoader = new SceneLoader(this);
    }

    public GameObject LoadModel(string name)
    {
        return modelLoader.LoadModel(name);
    }

    /// <summary>
    /// The weapon argument goes ahead of instantiate in the forwarded call, unlike this method's
    /// own parameter order.
    /// </summary>
    public void LoadSkinFromBundle(string skinName, ModelLoader.OnModelLoad del, bool lobby = false, object data = null, string alterName = "", bool instantiate = true, string weapon = "")
    {
        modelLoader.LoadSkinFromBundle(skinName, del, lobby, data, alterName, weapon, instantiate);
    }

    public Texture2D LoadTexture(string name, LoadDataType type)
    {
        return imageLoader.LoadTexture(name, type);
    }

    public void LoadLevel(string name, OnSceneLoaded del = null)
    {
        sceneLoader.LoadScene(name, del);
    }

    public void LoadLevelAdditive(string name)
    {
        sceneLoader.LoadSceneAdditive(name);
    }

    /// <summary>
    /// Runs the scene loader's coroutine on this component and resumes only when it has finished,
    /// so the caller has to run this itself as a coroutine.
    /// </summary>
    public System.Collections.IEnumerator LoadLevelAdditiveAsync(string name)
    {
        yield return StartCoroutine(sceneLoader.LoadSceneAdditiveAsync(name));
    }

    /// <summary>
    /// First clears the model loader, then asks Unity to unload assets that are no longer
    /// referenced.
    /// </summary>
    public void ClearMemory(bool callResourcesUnload = true)
    {
        modelLoader.ClearMemory();
        Resources.UnloadUnusedAssets();
    }
}
