/*
 * Name-keyed texture cache in a singleton. GetTexture returns a cached texture or loads one from
 * the icons data through DataLoader, and falls back to the unknown texture with a warning. Names
 * loaded this way are recorded, so UnloadTexturesFromIconsBundle can unload and drop only those
 * entries.
 */
using UnityEngine;


using System.Collections.Generic;

public class TextureManager : Singleton<TextureManager>
{
    #region Fields

    Dictionary<string, Texture2D> textures;

    /// <summary>
    /// Names of cache entries that came from DataLoader, as opposed to ones added through
    /// AddTexture.
    /// </summary>
    HashSet<string> texturesLoadedFromBundleIcons;

    public static string UknownTexture = "UnknownTexture";

    public static string TeleportTexture = "Teleport";

    #endregion Fields

#region Methods

    protected override void Awake()
    {
        textures = new Dictionary<string, Texture2D>();
        texturesLoadedFromBundleIcons = new HashSet<string>();
        base.Awake();
    }

    public void UnloadTexturesFromIconsBundle()
    {
        foreach(string texName in texturesLoadedFromBundleIcons)
        {
            // Each name in the set is expected in the dictionary; the remove methods delete from
            // both so that this lookup finds it.
            Texture2D tex = textures[texName];
            Resources.UnloadAsset(tex);
            textures.Remove(texName);
        }
        
        texturesLoadedFromBundleIcons.Clear();
    }

    public void ClearDictionaries()
    {
        foreach (var texture in textures)
        {
            Resources.UnloadAsset(texture.Value);
        }

        // The set of bundle names is cleared with the dictionary so the two stay in step.
        textures.Clear();
        texturesLoadedFromBundleIcons.Clear();
    }

    public Texture2D GetTexture(string name)
    {
        Texture2D ret = null;

        ret = TryLoadTexture(name);

        // For example, a missing "portrait_foo" logs a warning and returns the UnknownTexture
        // entry, or null if that also fails to load.
        if (ret == null)
        {
            ret = TryLoadTexture(TextureManager.UknownTexture);
            Debug.LogWarning("No texture found for: " + name);
        }

        return ret;
    }
    
    private Texture2D TryLoadTexture(string name)
    {
        Texture2D ret = null;

        try
        {
            if (!textures.TryGetValue(name, out ret))
            {
                // When the load throws, the empty catch leaves the name uncached, so a later call
                // tries again. A null result is cached, and later calls return it without
                // reloading.
                var txt = DataLoader.instance.LoadTexture(name, LoadDataType.Icons);
                textures[name] = txt;
                ret = txt;
               
                texturesLoadedFromBundleIcons.Add(name);
            }
        }
        catch
        {

        }

        return ret;
    }

    public Texture2D GetIconForEntity(string name)
    {
        // Names are lowercased, so "Hero" and "hero" share one cache entry.
        return GetTexture(name.ToLower());
    }

    public Texture2D GetPortraitForEntity(string name)
    {
        return GetTexture("portrait_" + name.ToLower());
    }

    public void AddTexture(Texture2D tex)
    {
        if (tex != null)
        {
            // A texture with the same name replaces the cached entry without unloading it.
            textures[tex.name] = tex;
        }
    }

    public void AddTextures(Texture2D[] texs)
    {
        foreach (Texture2D tex in texs)
        {
            AddTexture(tex);
        }
    }

    public void AddTextures(List<Texture2D> texs)
    {
        foreach(Texture2D tex in texs)
        {
            AddTexture(tex);
        }
    }

    public void RemoveEndUnloadTexture(Texture tex)
    {
        if (tex != null)
        {
            textures.Remove(tex.name);
            texturesLoadedFromBundleIcons.Remove(tex.name);
            Resources.UnloadAsset(tex);
        }
    }

    public void RemoveTextures(EntityLobbyDataPackage pack)
    {
        RemoveEndUnloadTexture(pack.icon);
        RemoveEndUnloadTexture(pack.portait);

        if (pack.neededTextures != null)
        {
            foreach (Texture2D tex in pack.neededTextures)
            {
                RemoveEndUnloadTexture(tex);
            }
        }
    }

    public void RemoveTexture(Texture tex)
    {
        texturesLoadedFromBundleIcons.Remove(tex.name);
        RemoveEndUnloadTexture(tex);
    }
#endregion Methods
}
