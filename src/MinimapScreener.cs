/*
 * Publishes the minimap's world rectangle to MapManager and keeps the terrain plane's minimap
 * texture matched to the local hero's team. Awake writes the size, the lower-left corner and a
 * centre point at height 0, and caches the plane's MeshRenderer. Every five seconds Update
 * reapplies the texture and republishes the rectangle. Start lifts the object tagged "Selector" to
 * selectorOffset above the plane and subscribes to game quit, which destroys the child cameras.
 * The editor gizmo draws the same rectangle.
 */
using Assets._Client;
using Assets.game;
using Assets.maps;
using UnityEngine;
using Assets._Manager;

public class MinimapScreener : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake and reset to null in OnDestroy, so it is null before Awake runs and after
    /// this object is destroyed.
    /// </summary>
    public static MinimapScreener instance;

    public Texture minmapTex;

    public Texture minimapBG;
    public Texture minimapBGFlipped;

	public Transform fullViewMapPlane;
	public float pawnOffset;
	public float selectorOffset;

	public PawnDrawer pawnDrawer;
	public MinimapEffectDrawer effectDrawer;

	public Transform voiceSignEffect;

	public Vector2 dragScale = new Vector2(1f, 1f);
	public Vector2 clickOffset = Vector2.zero;

    private float fowSystemUpFreq;

    /// <summary>
    /// Starting at -4 makes the throttle check -4 + 5 &lt; Time.time pass once Time.time exceeds 1,
    /// so the first texture swap comes about one second in rather than five.
    /// </summary>
    private float lastUpTime = -4.0f;
    private MeshRenderer _miniMapTerrainMeshRenderer;

    /// <summary>
    /// The Vector2 y component is used as world Z (see the centre in Awake and DrawMapRect), so the
    /// rectangle lies in the XZ plane.
    /// </summary>
    public Vector2 mapLeftBot;
    public Vector2 mapSize;

	void Awake () {
        instance = this;

        MapManager.instance.currentMapSize = mapSize;
        MapManager.instance.currentMapLeftBot = mapLeftBot;
        // Example: mapLeftBot (-50, -20) and mapSize (100, 40) give a centre of (0, 0, 0).
        MapManager.instance.currentMapMiddle3D = new Vector3(mapLeftBot.x + mapSize.x * 0.5f, 0, mapLeftBot.y + mapSize.y * 0.5f);

        // Falls back to a PawnDrawer on this GameObject; if none is found it only logs a warning
        // and carries on with a null drawer.
        if (pawnDrawer == null)
        {
            pawnDrawer = GetComponent<PawnDrawer>();
        }
        if (pawnDrawer == null)
        {
            Debug.LogWarning("Unable to find PawnDrawer!");
        }
        // fullViewMapPlane must be assigned, because Update writes to this cached renderer every
        // five seconds.
        _miniMapTerrainMeshRenderer = fullViewMapPlane.GetComponent<MeshRenderer>();
	}

    void Start()
    {
        // FindGameObjectWithTag returns null when nothing has the tag, and then this step is
        // skipped; otherwise only the height changes and x and z are kept.
        GameObject selector = GameObject.FindGameObjectWithTag("Selector");
        if (selector != null)
        {
            selector.transform.position = new Vector3(selector.transform.position.x, fullViewMapPlane.position.y + selectorOffset, selector.transform.position.z);
        }
        GameManager.instance.onGameQuit += OnGameQuit;
    }

    void OnGameQuit()
    {
        // Removes itself first so the cameras are destroyed only on the first quit notification.
        GameManager.instance.onGameQuit -= OnGameQuit;

        // Finds the active cameras on this object and its children; DestroyImmediate removes them
        // at once rather than at the end of the frame.
        var cams = transform.GetComponentsInChildren<Camera>();

        foreach (Camera cam in cams) //mm cameras
        {
            DestroyImmediate(cam.gameObject);
        }
    }

    void OnDestroy()
    {
        instance = null;
    }
    
    void Update()
	{
	    // Throttles the refresh to one run every five seconds of game time.
	    if (lastUpTime + 5.0f < Time.time)
	    {
	        lastUpTime = Time.time;
            
            // Reading .material gives this renderer its own material instance, so the texture
            // change does not touch a shared material.
            _miniMapTerrainMeshRenderer.material.mainTexture = SelectTexture();

	        MapManager.instance.currentMinimap = SelectTexture();
	        MapManager.instance.currentMapSize = mapSize;
	        MapManager.instance.currentMapLeftBot = mapLeftBot;
           
	    }
	}

    private Texture SelectTexture()
    {
        // The flipped background is chosen only when a local hero exists and its team is East;
        // with no hero, or any other team, the normal one is used.
        return PlayerManager.instance.LocalHero != null && PlayerManager.instance.LocalHeroTeam == Team.East ? minimapBGFlipped : minimapBG;
    }

    void OnDrawGizmosSelected()
    {
        DrawMapRect();
   
    }

    public void DrawMapRect()
    {
        Gizmos.color = Color.red;
        
        // The box is centred on the rectangle at a fixed height of 2 and is 0.01 thick, so it
        // shows as a flat outline.
        var x = mapLeftBot.x + 0.5f * mapSize.x;

        float y;
       
            y = 2.0f;
      
        var z = mapLeftBot.y + 0.5f * mapSize.y;
        Gizmos.DrawWireCube(new Vector3(x, y, z), new Vector3(mapSize.x, 0.01f, mapSize.y));
    }
}
