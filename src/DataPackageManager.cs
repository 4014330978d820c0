/*
 * Caches entity, lobby-entity and skill data packages loaded from asset bundles, and hands callers
 * instantiated copies through callbacks. A Take call answers at once from the cache when it can.
 * Otherwise it queues the request under the bundle file name, and only the first request for that
 * file starts a bundle find-or-load. When the load callback fires, it drains every queued request
 * for the file, loads and caches each package, and registers its textures. It then passes each
 * requester a copy. The unload methods release bundles and clear caches, and lobby unloading can
 * keep the packages of players in the room.
 */
#define DEBUG_CONSOLE
using UnityEngine;
using System.Collections.Generic;
using Assets._Manager;

public class DataPackageManager : Singleton<DataPackageManager>
{
    Dictionary<string, EntityDataPackage> entityDict;
    Dictionary<string, EntityLobbyDataPackage> entityLobbyDict; 
    Dictionary<string, SkillDataPackage>       skillDict;

    /// <summary>
    /// Pending requests per bundle file name. A key exists only while a load for that file is
    /// outstanding, because GetCallbacks removes it. Containers are stored as object and cast back
    /// in GetCallbacks, so one file's list must hold a single container type.
    /// </summary>
    Dictionary<string, List<object>> enityQueue;

    public Dictionary<string, SkillDataPackage> SkillDict
    {
        get { return skillDict; }
    }

#region Awake, Start

    /// <summary>
    /// The collections are built in Awake, which Unity runs before any Start, so Take calls made
    /// from other scripts' Start find them ready.
    /// </summary>
    protected override void Awake()
    {
        entityDict = new Dictionary<string, EntityDataPackage>();
        entityLobbyDict = new Dictionary<string,EntityLobbyDataPackage>();
        skillDict = new Dictionary<string, SkillDataPackage>();
        enityQueue = new Dictionary<string, List<object>>();
        base.Awake();
    }

    void Start()
    {
        DebugConsole.RegisterCommand("assets", LoadedAssets);
    }


    /// <summary>
    /// Handler for the "assets" console command; the empty string is the text the console shows as
    /// its result.
    /// </summary>
    static object LoadedAssets(string[] args)
    {
        UpdateManager.instance.PrintLoadedBundles();
        return string.Empty;
    }

#endregion


#region ENTITY_PACKAGE

    class EntityDataDelegateContainer
    {
        public string Name { get; set; }
        public OnEnityPackageTake del { get; set; }
    }

    /// <summary>
    /// On a cache hit the callback runs synchronously with an Instantiate copy, so the caller never
    /// edits the cached asset itself.
    /// </summary>
    public void TakeEntityPackage(string name, OnEnityPackageTake onTake)
    {
        EntityDataPackage package;
        if(entityDict.TryGetValue(name, out package))
        {
            onTake(GameObject.Instantiate(package) as EntityDataPackage);
            return;
        }
        // The bundle file name is the LoadDataType value's text followed by "Package_.unity3d";
        // the same name is used later to unload the bundle.
        string fileName = LoadDataType.EntityData + "Package_.unity3d";
        // A load is requested only when AddCallback created a new queue; requests for the same
        // file made before the load finishes just join that list, so one load serves them all.
        if ( AddCallback( fileName, 
                    new EntityDataDelegateContainer(){Name = name, del = onTake}) )
        {
            UpdateManager.instance.FindBundleOrLoad(fileName, OnEntityPackageDownload);
        }
    }

    void OnEntityPackageDownload(AssetBundle assetBundle, string fileName)
    {
        // If the manager instance is gone, the method returns before draining, so that file's
        // queued callbacks stay in enityQueue.
        if(Singleton<DataPackageManager>.instance == null)
        {
            return;
        }

        // Draining also removes the queue entry, so a later Take for an uncached name starts a
        // fresh load.
        List<EntityDataDelegateContainer> dels = GetCallbacks<EntityDataDelegateContainer>(fileName);

        foreach (EntityDataDelegateContainer del in dels)
        {
            EntityDataPackage package;

            // A name cached by an earlier request in the same batch is not loaded from the bundle
            // again.
            if(!entityDict.TryGetValue(del.Name, out package))
            {
                package = assetBundle.Load(del.Name, typeof(EntityDataPackage)) as EntityDataPackage;
                
                if(package == null)
                {
                    Debug.LogError("EntityDataPackage: " + del.Name + " not found in " + fileName );
                    continue;
                }

                // The cache key is the asset's packageName, not the requested name, so later cache
                // hits by the requested name depend on the two matching.
                entityDict [ package.packageName ] = package;
                if (package.icon != null)
                {
                    TextureManager.instance.AddTexture(package.icon);
                }
            }

            // Requests with a null callback still load and cache the package.
            if (del.del != null)
                del.del(GameObject.Instantiate(package) as EntityDataPackage);
        }
    }

#endregion


#region ENTITY_LOBBY_PACKAGE

    class EntityLobbyDelegateContainer
    {
        public string Name { get; set; }
        public OnEnityLobbyPackageTake del { get; set; }
    }

    public void TakeLobbyEntityPackage(string name, OnEnityLobbyPackageTake onTake)
    {
        EntityLobbyDataPackage package;
        
        if(entityLobbyDict.TryGetValue(name, out package))
        {
            onTake(GameObject.Instantiate(package) as EntityLobbyDataPackage);
            return;
        }

        string fileName = LoadDataType.EntityLobbyData + "Package_.unity3d";

        if( AddCallback( fileName, 
                    new EntityLobbyDelegateContainer(){Name = name, del = onTake}) )
        {
            UpdateManager.instance.FindBundleOrLoad(fileName, OnLobbyEntityPackageDownload);
        }
    }

    /// <summary>
    /// Returns the cached object itself rather than a copy, and returns null when it is not loaded;
    /// it never starts a load.
    /// </summary>
    public EntityLobbyDataPackage GetEntityLobbyPackage( string packageName )
    {
        EntityLobbyDataPackage package;

        if( entityLobbyDict.TryGetValue( packageName, out package ))
        {
            return package;
        }

        return null;
    }

    void OnLobbyEntityPackageDownload(AssetBundle assetBundle, string fileName)
    {
        if(Singleton<DataPackageManager>.instance == null)
        {
            return;
        }

        List<EntityLobbyDelegateContainer> dels = GetCallbacks<EntityLobbyDelegateContainer>(fileName);

        foreach (EntityLobbyDelegateContainer del in dels)
        {
            EntityLobbyDataPackage package;

            if(!entityLobbyDict.TryGetValue(del.Name, out package))
            {
                package = assetBundle.Load(del.Name, typeof(EntityLobbyDataPackage)) as EntityLobbyDataPackage;
                
                if(package == null)
                {
                    Debug.LogError("EntityLobbyDataPackage: " + del.Name + " not found in " + fileName );
                    continue;
                }

                entityLobbyDict [ package.packageName ] = package;
                if (package.icon != null)
                {
                    TextureManager.instance.AddTexture(package.icon);
                }
                
                // Lobby packages also register their portrait and any extra needed textures with
                // the texture manager.
                if (package.portait != null)
                {
                    TextureManager.instance.AddTexture(package.portait);
                }

                if (package.neededTextures != null)
                {
                    TextureManager.instance.AddTextures(package.neededTextures);
                }
            }

            if (del.del != null)
                del.del(GameObject.Instantiate(package) as EntityLobbyDataPackage);
        }
    }

#endregion


#region SKILL_PACKAGE

    class SkillDelegateContainer
    {
        public string Name { get; set; }
        public OnSkillPackageTake del { get; set; }
    }

    public void TakeSkillPackage(string category, string skillName, OnSkillPackageTake onTake)
    {
        SkillDataPackage package;
        
        // Skills are cached by skill name alone, so the category does not take part in the lookup.
        if(skillDict.TryGetValue(skillName, out package))
        {
            onTake(GameObject.Instantiate(package) as SkillDataPackage);
            return;
        }

        string fileName = LoadDataType.SkillData + "Package_.unity3d";

        if( AddCallback( fileName, 
                new SkillDelegateContainer(){Name = skillName, del = onTake}) )
        {
            UpdateManager.instance.FindBundleOrLoad(fileName, OnSkillPackageDownload);
        }
    }

    void OnSkillPackageDownload(AssetBundle assetBundle, string fileName)
    {
        List<SkillDelegateContainer> dels = GetCallbacks<SkillDelegateContainer>(fileName);

        foreach (SkillDelegateContainer del in dels)
        {
            SkillDataPackage package;

            if(!skillDict.TryGetValue(del.Name, out package))
            {
                package = assetBundle.Load(del.Name, typeof(SkillDataPackage)) as SkillDataPackage;
            
                if(package == null)
                {
                    Debug.LogError("SkilDataPackage: " + del.Name + " not found in " + fileName );
                    continue;
                }

                skillDict [ package.packageName ] = package;
                if (package.icon != null)
                {
                    TextureManager.instance.AddTexture(package.icon); 
                }
            }

            if (del.del != null)
                del.del(GameObject.Instantiate(package) as SkillDataPackage);
        }
    }

#endregion

    /// <summary>
    /// Unloads all three bundles and empties their caches; requests still waiting in enityQueue are
    /// left as they are.
    /// </summary>
    public void UnloadGameplayData()
    {
        UpdateManager.instance.UnLoadBundle(LoadDataType.EntityData + "Package_.unity3d", true);
        entityDict.Clear();
        UpdateManager.instance.UnLoadBundle(LoadDataType.EntityLobbyData + "Package_.unity3d", true);
        entityLobbyDict.Clear();
        UpdateManager.instance.UnLoadBundle(LoadDataType.SkillData + "Package_.unity3d", true);
        skillDict.Clear();
    }

    static bool lastLevelInGame = false;

    /// <summary>
    /// When leavePlayersForLoading is true, only the lobby packages of heroes played by
    /// PlayersInRoomOnStart are kept, and the bundle stays loaded. For example, with A, B and C
    /// cached and players using A, A is kept while the textures of B and C are removed. Otherwise
    /// the whole cache is cleared and the bundle is unloaded.
    /// </summary>
    public void UnloadLobbyData ( bool leavePlayersForLoading )
    {
        Dictionary<string, EntityLobbyDataPackage> framesToContinueUse = new Dictionary<string, EntityLobbyDataPackage>();

        if ( leavePlayersForLoading )
        {
            // If anything throws, entityLobbyDict keeps its old contents, but textures removed
            // before the exception stay removed.
            try
            {
                foreach (Assets._Client.IPlayer player in PlayerManager.instance.PlayersInRoomOnStart )
                {
                    if ( player == null )
                    {
                        Debug.LogError("Null player!");
                        continue;
                    }
    
                    HeroInitValues heroY = PersistentSingleton<InitDataManager>.instance.GetHeroInitValuesByName(player.CharacterName);
                    if (heroY == null)
                    {
                        Debug.LogError("Can;t retrive looby package name " + player.ToString());
                        continue;
                    }
                    string packageName = heroY.lobbyDataPackage;
                    
                    if (entityLobbyDict.ContainsKey(packageName))
                        framesToContinueUse[packageName] = entityLobbyDict[packageName];
                }
                
                
                foreach (KeyValuePair<string, EntityLobbyDataPackage> package in entityLobbyDict)
                {
                    if (framesToContinueUse.ContainsKey(package.Key))
                        continue;
    
                    TextureManager.instance.RemoveTextures(package.Value);
                }
            
                // The dictionary is swapped for the kept subset rather than edited during the
                // loop, because removing entries while enumerating entityLobbyDict would throw.
                entityLobbyDict = framesToContinueUse;
            }
            catch ( System.Exception )
            {
                Debug.LogError("Can't unload lobby data");
            }
            return;
        }
        else
        {
            entityLobbyDict.Clear();
            UpdateManager.instance.UnLoadBundle(LoadDataType.EntityLobbyData + "Package_.unity3d", true);
        }
    }

    
#region DOWNLOAD PACKAGE

    /// <summary>
    /// Returns true only when no list existed for the name, which tells the caller it must start
    /// the load itself.
    /// </summary>
    bool AddCallback( string name, object delegat )
    {
        List<object> list;
        
        if ( enityQueue.TryGetValue(name, out list) )
        {
            list.Add(delegat);
            return false;
        }
        
        list = new List<object>();
        list.Add(delegat);
        enityQueue.Add(name, list);

        return true;
    }

    /// <summary>
    /// Casts each stored object to T; an entry of another type under the same name throws
    /// InvalidCastException. It returns an empty list when nothing is queued.
    /// </summary>
    List<T> GetCallbacks<T>( string name )
    {
        List<object> list;

        List<T> ret = new List<T>();
        
        if ( enityQueue.TryGetValue(name, out list) )
        {
            foreach ( object del in list )
            {
                ret.Add((T)del);
            }
        }
        
        enityQueue.Remove(name);
        
        return ret;
    }

#endregion
}
