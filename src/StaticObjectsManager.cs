/*
 * Streams a map's content in as additive scenes after a level loads, then prepares the map and
 * removes itself. OnLevelWasLoaded arms the loader after a short delay and registers an unloadmap
 * console command. Update starts one loading coroutine at a time, and the ableToLoad flag blocks
 * the next start until the current load finishes. Once the counter reaches the number of
 * prefabsInScenes entries and any required light data is present, the height map is built,
 * heightmap colliders are stripped and renderers are registered for lighting. Light data is then
 * applied, onLoadFinish fires and the GameObject is destroyed.
 */
#define DEBUG_CONSOLE

using System;
using System.Collections;
using System.Linq;
using Assets._Debug;
using UnityEngine;

public class StaticObjectsManager : MonoBehaviour, ITestable
{
    public delegate void OnLoadFinish();
    public event OnLoadFinish onLoadFinish;
    public static string CurrentMainSceneName = string.Empty;
    public const string lighDataName = "LightData";

    public bool spawnLog = true;
    public float afterLoadSceneWaitTime = 0.1f;
    /// <summary>
    /// In the shown code, the split fields are used only for the editor grid drawn in
    /// OnDrawGizmosSelected.
    /// </summary>
    public Vector2 splitAreaSize = Vector2.one;
    public Vector2 splitCount = Vector2.one;

    public GameObject[] staticObjects;
    /// <summary>
    /// These names serve for logging, for the count of scenes to load and for finding objects to
    /// destroy; the scenes themselves are loaded by index.
    /// </summary>
    public string[] prefabsInScenes;

    public float minHeight;
    public float maxHeight;
    public Texture2D sceneHeightMap;

    public Transform dynamicColored;

    private int spawnCounter;
    /// <summary>
    /// Infinity stops Update from loading anything until OnLevelWasLoaded sets a real start time.
    /// </summary>
    private float startLoadTime = float.PositiveInfinity;
    private bool ableToLoad;
    private string mainSceneName;
    public bool usesLighData;
    private LightData lightData;
    /// <summary>
    /// A static copy that lets the static console command reach the names of the last loaded level.
    /// </summary>
    private static string[] prefabsInScenesForDelete;

    private void Awake()
    {
       
    }

    private void OnLevelWasLoaded(int lvl)
    {
        startLoadTime = Time.time + afterLoadSceneWaitTime;
        ableToLoad = true;
        DebugConsole.RegisterCommand("unloadmap", UnloadStatic);
        prefabsInScenesForDelete = prefabsInScenes;
    }

    /// <summary>
    /// Destroys the first object found for each name and returns the console reply text.
    /// </summary>
    static object UnloadStatic(string[] args)
    {
        foreach (var i in prefabsInScenesForDelete)
        {
            GameObject go = GameObject.Find(i);
            if (go != null)
            {
                Destroy(go);
            }
        }
        return "scenes removed";
    }

    private void Update()
    {
        // Starting the coroutine clears ableToLoad before its first yield, so later frames do not
        // start a second load until the current one finishes.
        if (startLoadTime < Time.time && ableToLoad && spawnCounter < prefabsInScenes.Length)
        {
            StartCoroutine(SceneUpdate());
        }
        else
        {
            // With no scenes to stream, light data is requested every frame until it loads or a
            // failure turns usesLighData off.
            if (prefabsInScenes.Length == 0)
            {
                GetLightDataPrefab();
            }
        }


        if (spawnCounter >= prefabsInScenes.Length)
        {
            // Waits while light data is required but still missing; a failed load clears
            // usesLighData, which lets finishing go ahead without it.
            if (!usesLighData || lightData != null)
            {
                if (sceneHeightMap != null)
                {
                    HeightMap.LoadFromTexture(sceneHeightMap, minHeight, maxHeight);
                }
                else
                {
                    // Each NameToLayer index becomes one bit, so the mask covers the Ground, Water
                    // and Heightmap layers.
                    LayerMask mask = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Water") | 1 << LayerMask.NameToLayer("Heightmap");
                    HeightMap.Rebuild(mask, 1000);
                }
                UpdateObstacleAndHeightmap();
                if (usesLighData)
                {
                    LoadLighData(lightData);
                }
                ableToLoad = false;
                if (onLoadFinish != null)
                {
                    onLoadFinish();
                }
                // Destroying itself ends Update after this single finishing pass, and Progress
                // then reports 1.
                DestroyImmediate(gameObject);
            }
        }
    }

    IEnumerator SceneUpdate()
    {
        ableToLoad = false;
        // Forces a garbage collection before each additive load.
        GC.Collect();
        
        float time = Time.time;
        if (spawnLog)
        {
            Debug.Log("Spawning: " + prefabsInScenes[spawnCounter]);
        }
        // The scene name combines the lowercased asset quality, the main scene name and the
        // counter: quality "High", scene "Map1" and counter 2 give "high/Map1-2".
        yield return StartCoroutine(DataLoader.instance.LoadLevelAdditiveAsync(UpdateManager.AssetsQuality.ToString().ToLower() + "/" + CurrentMainSceneName + "-" + spawnCounter));
        ableToLoad = true;
        if (spawnLog)
        {
            Debug.Log("Addtive scene spawned: " + prefabsInScenes[spawnCounter] + "\nwith time:" + (Time.time - time));
        }
        // The counter advances only after the load finishes, so both log lines above name the same
        // entry.
        spawnCounter++;

        // Light data is fetched once, right after the last scene has loaded.
        if (usesLighData && spawnCounter == prefabsInScenes.Length)
        {
            GetLightDataPrefab();
        }
    }

    private void GetLightDataPrefab()
    {
        try
        {
            // The bundle path joins the lowercased quality, the map's base folder and LightData;
            // the asset inside is named by the local player's team followed by LightData.
            string bundleName = QualityManager.instance.AssetQuality.ToString().ToLower() + "/" + Assets.maps.MapManager.GetMapBaseFolder(CurrentMainSceneName) + lighDataName;
            AssetBundle bundle = UpdateManager.instance.FindBundle(bundleName,true);
            UnityEngine.Object data = bundle.Load(NetworkManager.instance.LocalPlayer.Team.ToString() + lighDataName);
            lightData = (data as GameObject).GetComponent<LightData>();
        }
        catch (Exception e)
        {
            this.usesLighData = false;
            Debug.LogError(e);
        }
    }

    public float Progress
    {
        get
        {
            // Unity treats a destroyed component as equal to null, so progress reads 1 once
            // loading has finished.
            if (this == null)
            {
                return 1;
            }
            // Gives the fraction of scenes loaded, so 3 of 4 gives 0.75.
            return Mathf.Clamp01(1.0f*spawnCounter/prefabsInScenes.Length);
        }
    }

    public static void UpdateObstacleAndHeightmap()
    {
        int heightmapLayer = LayerMask.NameToLayer("Heightmap");
        GameObject[] go = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        for (int i = 0; i < go.Length; i++)
        {
            if (go[i].layer == heightmapLayer)
            {
                // Objects on the Heightmap layer lose their colliders, both on themselves and on
                // their children; renderers on all other objects are handed to the light manager
                // when one exists.
                Collider cl = go[i].GetComponent<Collider>();
                if (cl != null)
                {
                    Destroy(cl);
                }
                Collider[] cls = go[i].GetComponentsInChildren<Collider>();
                for (int c = 0; c < cls.Length; c++)
                {
                    Destroy(cls[c]);
                }
            }
            else
            {
                if (LightManager.instance != null)
                {
                    var rends = go[i].GetComponentsInChildren<Renderer>();
                    foreach (var r in rends)
                    {
                        LightManager.instance.AddRendererAffectedByLight(r);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes ParticleSystem components and leaves their GameObjects in place.
    /// </summary>
    public static void RemoveParticleSystems()
    {
        ParticleSystem[] ps = FindObjectsOfType(typeof(ParticleSystem)) as ParticleSystem[];
        foreach (var p in ps)
        {
            Destroy(p);
        }
    }
    
    private void OnDrawGizmosSelected()
    {
        if (staticObjects != null)
        {
            Gizmos.color = Color.grey;
            foreach (var o in staticObjects)
            {
                var renderers = o.GetComponentsInChildren<Renderer>();
                foreach (var r in renderers)
                {
                    Gizmos.DrawSphere(r.bounds.center, 0.2f);
                }
            }
        }
        if (splitAreaSize.x > 0 && splitAreaSize.y > 0)
        {
            Gizmos.color = Color.blue;
            var size = new Vector3(splitAreaSize.x, 1, splitAreaSize.y);
            Gizmos.DrawWireCube(transform.position, size);
            if (splitCount.x > 0 && splitCount.y > 0)
            {
                Gizmos.color = Color.cyan;
                var start = transform.position - 0.5f * size;
                // Counts are floored, so 2.7 cells draws 2. An area of 10 by 10 with 2 by 2 cells
                // draws four 5 by 5 wire boxes, each centered half a cell in from its corner.
                var cnt = new Vector2(Mathf.FloorToInt(splitCount.x), Mathf.FloorToInt(splitCount.y));
                var cell = new Vector3(size.x / cnt.x, 0, size.z / cnt.y);
                var end = transform.position + 0.5f * size;
                for (int j = 0; j < cnt.y; j++)
                {
                    for (int i = 0; i < cnt.x; i++)
                    {
                        Gizmos.DrawWireCube(start + cell * 0.5f, cell);
                        start.x += cell.x;
                    }
                    // Returns x to the left edge before moving one row along z.
                    start.x = (transform.position - 0.5f * size).x;
                    start.z += cell.z;
                }
            }
        }
    }
    public void TestMe()
    {
        if (this.usesLighData)
        {
            // A map that uses streamed light data must not also carry its own baked lightmaps or
            // probes.
            if (LightmapSettings.lightProbes != null || LightmapSettings.lightmaps.Length > 0)
            {
                Debug.LogError("This map uses LighMapData, please clear lighData from scene",this);
            }
        }
        
    }

    public void LoadLighData(LightData data)
    {
        //Lightmap
        LightmapData[] lightmapData = new LightmapData[data.nearLightMaps.Length];
        // Near and far lightmaps are paired by index, so the far array needs at least as many
        // entries as the near array.
        for (int i = 0; i < lightmapData.Length; i++)
        {
            lightmapData[i] = new LightmapData();
            lightmapData[i].lightmapFar = data.farLightMaps[i];
            lightmapData[i].lightmapNear = data.nearLightMaps[i];
        }
        LightmapSettings.lightmaps = lightmapData;

        //Probes
        LightmapSettings.lightProbes = data.lightProbes;

        //Material lightmap specials
        LoadMaterialLightData(data.matData);
    }

    private void LoadMaterialLightData(System.Collections.Generic.List<LightData.MaterialData> list)
    {
        Renderer[] rends = FindObjectsOfType<Renderer>();
        foreach (var m in list)
        {
            foreach (var objName in m.gameObjectNamesToSet)
            {
                foreach (var r in rends)
                {
                    // Every renderer with a matching name gets the material, not only the first
                    // one found.
                    if (r.name.Equals(objName))
                    {
                        r.sharedMaterial = m.mat;
                    }
                }
            }
        }
    }
}
