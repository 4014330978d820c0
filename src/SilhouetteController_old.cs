/*
 * Draws silhouettes through a second camera. On each game start it creates a camera from
 * silhouetteCameraPrefab, copies the main camera's settings but keeps the prefab's culling mask
 * and layer, and attaches it to the camera controller's transform. The camera renders into a
 * screen-sized render texture that is exposed to shaders as _SilhouetteCameraTex. Each added
 * MainRenderer gets a child SilhouetteRenderer_old, and Update enables the camera only while at
 * least one of those main renderers is visible.
 */
using UnityEngine;

using System.Collections.Generic;

public class SilhouetteController_old : Singleton<SilhouetteController>
{
	public Camera silhouetteCameraPrefab;
	public Transform silhouetteRenderPrefab;
	
	private Dictionary<MainRenderer, SilhouetteRenderer_old> silhouettes;
	private Camera silhouetteCamera;

	protected override void Awake()
	{
		base.Awake();

		silhouettes = new Dictionary<MainRenderer, SilhouetteRenderer_old>();
	}

	void Start()
	{
		// Needs the GameManager singleton to exist by Start.
		Singleton<Assets.game.GameManager>.instance.onGameStartEvent += OnGameStart;
	}

	void OnGameStart()
	{
		// Destroys the camera from a previous game start, so restarts do not pile up cameras.
		if(silhouetteCamera != null)
			Destroy(silhouetteCamera.gameObject);

		silhouetteCamera = (Camera)Instantiate(silhouetteCameraPrefab);

		// CopyFrom also overwrites the culling mask and the GameObject layer, so both are saved
		// here and restored afterwards.
		System.Int32 cullingMask = (System.Int32)silhouetteCamera.cullingMask;
		System.Int32 layer = silhouetteCamera.gameObject.layer;
		silhouetteCamera.CopyFrom(Singleton<CameraController>.instance.cam);
		silhouetteCamera.cullingMask = cullingMask;
		silhouetteCamera.gameObject.layer = layer;
		
		// Zero local offset, rotation and unit scale make it match the main camera exactly.
		silhouetteCamera.transform.parent = Singleton<CameraController>.instance.trans;
		silhouetteCamera.transform.localPosition = Vector3.zero;
		silhouetteCamera.transform.localScale = Vector3.one;
		silhouetteCamera.transform.localRotation = Quaternion.identity;
		silhouetteCamera.clearFlags = CameraClearFlags.Color;
		silhouetteCamera.depthTextureMode = DepthTextureMode.Depth;
		// Sized from Screen at the moment the game starts, with a 16-bit depth buffer.
		RenderTexture rt = new RenderTexture(Screen.width,Screen.height,16,RenderTextureFormat.ARGB32);
		rt.name = "SilhouetteRT";
		rt.filterMode  = FilterMode.Bilinear;
		rt.generateMips = false;
		rt.isPowerOfTwo = false;
		silhouetteCamera.targetTexture = rt;
		
		Shader.SetGlobalTexture( "_SilhouetteCameraTex", silhouetteCamera.targetTexture );
	}
	
	void Update()
	{
		if(silhouetteCamera == null) return;

		System.Boolean neededEnable = false;
		foreach(KeyValuePair<MainRenderer, SilhouetteRenderer_old> tuple in silhouettes)
		{	
			// Only mainRenderer is tested; otherImportant renderers do not count.
			if(tuple.Key.mainRenderer.isVisible)
			{
				neededEnable = true;
				break;
			}
		}
		if(silhouetteCamera.enabled != neededEnable)
			silhouetteCamera.enabled = neededEnable;
	}
	
	public void AddSilhouette(MainRenderer mainRenderer, Color color)
	{
		if(silhouettes.ContainsKey(mainRenderer))
			return;

		GameObject silhouetteRendererGO = new GameObject("SilhouetteRenderer");
		// Parented under the target, so destroying the target also destroys this object.
		silhouetteRendererGO.transform.parent = mainRenderer.transform;
		
		SilhouetteRenderer_old silhouetteRenderer = silhouetteRendererGO.AddComponent<SilhouetteRenderer_old>();
		silhouetteRenderer.Init(mainRenderer, silhouetteRenderPrefab, color);
		
		silhouettes.Add(mainRenderer, silhouetteRenderer);
	}
	
	public void RemoveSilhouette(MainRenderer mainRenderer)
	{
		SilhouetteRenderer_old silhouetteRendererGO = null;
		if(silhouettes.TryGetValue(mainRenderer, out silhouetteRendererGO))
		{
			// Destroying the GameObject triggers SilhouetteRenderer_old.OnDestroy, which removes
			// the prefab and the renderer clones it made.
			Destroy(silhouetteRendererGO.gameObject);
			silhouettes.Remove(mainRenderer);
		}
	}
}
