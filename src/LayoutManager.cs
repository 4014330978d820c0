/*
 * Loads, places and tears down the GUI layout scenes for the common, menu and game states. Each
 * Create method sizes the GUI camera from the layout's parameters and starts a load coroutine.
 * That coroutine unloads the opposite menu or game bundle, fetches the layout bundles, loads the
 * chosen layout scene additively and waits for its root object. It then parents that object under
 * the GUI container at a depth set by its state and raises the matching event. loadinProgress and
 * loadingAllLayouts are shared by overlapping loads so that only one of them fetches the bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using _GUI._Daikon;
using _GUI._Daikon.Layout;

public class LayoutManager : PersistentSingleton<LayoutManager> {

	// Layout Commons
	[Serializable]
	public class LayoutParameters
	{
		public LayoutType type;
		/// <summary>
		/// Only resolutionY is read here: half of it becomes the orthographic camera size, so 1536
		/// gives 768.
		/// </summary>
		public float resolutionX;
		public float resolutionY;
		public float density;
	}
	
	/// <summary>
	/// GetLayoutParameters scans this array in order, so with duplicate types the first entry wins,
	/// and it returns null when no entry has the type.
	/// </summary>
	public LayoutManager.LayoutParameters[] layoutParameters;
	
	// End of layout commons
	// Containers for current layouts
	public UICommonLayout currentCommonLayout;
	public UIMenuLayout currentMenuLayout;
	/// <summary>
	/// Set only by a GAME load; ShowCurrentLayout and HideCurrentLayout act on it.
	/// </summary>
	public UIGameLayout currentGameLayout;
	// End of Containers for current layouts
	
	
	public LayoutType CurrentLayoutType = LayoutType.iPad3;
	
	public delegate void OnLayoutCreatedEvent ();
	
	public event OnLayoutCreatedEvent onCommonLayoutCreatedEvent;
	public event OnLayoutCreatedEvent onMenuLayoutCreatedEvent;
	public event OnLayoutCreatedEvent onGameLayoutCreatedEvent;
	
	/// <summary>
	/// Number of load coroutines started and not yet finished. It goes up at the coroutine's start
	/// and down only after its event has fired.
	/// </summary>
	int loadinProgress = 0;
	
	bool loadingAllLayouts = false;
	
	/// <summary>
	/// State of the latest accepted request. While any load runs, a repeat request for this same
	/// state is dropped.
	/// </summary>
	LayoutState CurrentLayoutState;

	private void Start ()
	{
		// Starts from components on the persistent GUI object; a later COMMON or MENU load
		// replaces these references.
		currentCommonLayout = DontDestroyGUI.instance.gameObject.GetComponent< UICommonLayout > ();
		currentMenuLayout = DontDestroyGUI.instance.gameObject.GetComponent< UIMenuLayout > ();
	}
	
	public void ShowCurrentLayout ()
	{
		currentGameLayout.Show ();
	}
		
	public void HideCurrentLayout ()
	{
		currentGameLayout.Hide ();
	}
	
	public LayoutManager.LayoutParameters GetLayoutParameters (LayoutType type)
	{
		foreach (LayoutManager.LayoutParameters layout in this.layoutParameters)
		{
			if (layout.type == type)
			{
				return layout;
			}
		}
		return null;
	}
			
	void OnApplicationQuit ()
	{
		Resources.UnloadUnusedAssets ();
		GC.Collect ();
	}
	
	public static void DestroyUpdaterLayout ()
	{
		// Does nothing without an updater GUI. Otherwise it unloads the material named exactly
		// "Updater Skin" and destroys every texture whose name contains it, including asset
		// textures.
		if (DontDestroyUpdaterGUI.instance != null)
		{
			GameObject.Destroy (DontDestroyUpdaterGUI.instance.gameObject);
			UnityEngine.Object[] materials = Resources.FindObjectsOfTypeAll (typeof (Material));
			
			foreach (Material material in materials)
			{			
				if (material.name == "Updater Skin")
				{
					Resources.UnloadAsset (material);
				}
			}
			UnityEngine.Object[] textures = Resources.FindObjectsOfTypeAll (typeof (Texture2D));
			
			foreach (Texture2D texture in textures)
			{			
				if (texture.name.Contains ("Updater Skin"))
				{
					GameObject.DestroyImmediate (texture, true);
				}
			}
		}
	}
	
	public void DestroyCurrentLayout ()
	{
		if (currentMenuLayout != null)
		{
			UnityEngine.Object[] materials = Resources.FindObjectsOfTypeAll (typeof (Material));
			
			foreach (Material material in materials)
			{
				// "HUD Skin" is skipped here and unloaded only in the game branch below.
				if (material.name.EndsWith (" Skin") && material.name != "HUD Skin")
				{
					Resources.UnloadAsset (material);
				}
			}
			
			// Controls are destroyed before the layout root object.
			DestroyDaikonControls (currentMenuLayout);
			GameObject.Destroy (currentMenuLayout.gameObject);
			currentMenuLayout = null;
		}
		
		if (currentGameLayout != null)
		{
			UnityEngine.Object[] materials = Resources.FindObjectsOfTypeAll (typeof (Material));
			
			foreach (Material material in materials)
			{
				if (material.name == "HUD Skin")
				{
					Resources.UnloadAsset (material);
				}
			}
			
			DestroyDaikonControls (currentGameLayout);
			GameObject.Destroy (currentGameLayout.gameObject);
			currentGameLayout = null;
		}
		
		Resources.UnloadUnusedAssets ();
		GC.Collect ();
	}
	
	public void DestroyDaikonControls (UILayout layout)
	{
		// Passing true includes inactive children. Each control's component and then its
		// GameObject are destroyed, and Destroy takes effect at the end of the frame.
		dfControl[] actors = layout.gameObject.GetComponentsInChildren< dfControl > (true);
		
		foreach (dfControl c in actors)
		{
			GameObject lastGameObject = c.gameObject;
			
			GameObject.Destroy (c);
			GameObject.Destroy (lastGameObject);
		}
	}
	
	void SelectCameraSize (float size)
	{
		GUIManager.instance.guiCamera.orthographicSize = size;
	}
	
	public void CreateCommonLayout (LayoutType layoutType)
	{
		CurrentLayoutType = layoutType;
		SelectCameraSize (GetLayoutParameters (layoutType).resolutionY / 2f);
		LoadGUIAssets (LayoutState.COMMON, CurrentLayoutType, onCommonLayoutCreatedEvent);
	}
	
	public void CreateMenuLayout (LayoutType layoutType)
	{
		CurrentLayoutType = layoutType;
		SelectCameraSize (GetLayoutParameters (layoutType).resolutionY / 2f);
		LoadGUIAssets (LayoutState.MENU, CurrentLayoutType, onMenuLayoutCreatedEvent);
	}
	
	public void CreateGameLayout (LayoutType layoutType)
	{
		CurrentLayoutType = layoutType;
		SelectCameraSize (GetLayoutParameters (layoutType).resolutionY / 2f);
		LoadGUIAssets (LayoutState.GAME, CurrentLayoutType, onGameLayoutCreatedEvent);
	}
	
	public void LoadGUIAssets (LayoutState state, LayoutType type, OnLayoutCreatedEvent onLayoutCreatedEvent) 
	{
		// A request for a different state while a load runs starts a second, overlapping
		// coroutine.
		if (loadinProgress > 0 && CurrentLayoutState == state)
			return;
		
		CurrentLayoutState = state; 
						
		StartCoroutine (LoadAssets_Coroutine (state, type, onLayoutCreatedEvent));
	}
	
	IEnumerator LoadAssets_Coroutine (LayoutState state, LayoutType type, OnLayoutCreatedEvent onLayoutCreatedEvent)
	{
		// True only when no other load was running, so 0 becomes 1 and gives true, while an
		// overlapping second call sees 2 and gives false.
		bool loadAll = ++loadinProgress == 1;
		string layoutBundleName = GetLayoutFileName (state, type);
		string layoutName = SceneLoader.TakeSceneNameFromPath (layoutBundleName);
		
		if (state == LayoutState.MENU)
		{
			// Switching to the menu unloads the game bundle of the same type and quality; the GAME
			// branch does the reverse.
			UpdateManager.instance.UnLoadBundle (GetLayoutFileName (LayoutState.GAME, type), true);
		}
			
		
		if (state == LayoutState.GAME)
		{
			UpdateManager.instance.UnLoadBundle (GetLayoutFileName (LayoutState.MENU, type), true);
		}
			
		yield return 0;
		
		Resources.UnloadUnusedAssets ();
		
		// Only the first of overlapping loads, or one left alone after the yield (one started from
		// the previous load's callback), fetches every layout bundle; later ones wait for it.
		if (loadAll || loadinProgress == 1)
		{
			loadingAllLayouts = true;
			yield return StartCoroutine (LoadAllLayouts (type));
			loadingAllLayouts = false;
		}
		// Loads that skipped the fetch poll each frame until it finishes.
		while (loadingAllLayouts)
			yield return 0;
		yield return 0;
		
		Singleton<DataLoader>.instance.LoadLevelAdditive (layoutBundleName);
		yield return 0;
		
		GameObject layoutGO = GameObject.Find (layoutName);
		// Polls every 0.1 seconds, with no time limit, until an object named like the layout scene
		// exists.
		while (layoutGO == null)
		{
			layoutGO = GameObject.Find (layoutName);
			yield return new WaitForSeconds (0.1f);
		}
		
		Resources.UnloadUnusedAssets ();
		GC.Collect ();
		
		layoutGO.transform.parent = GUIManager.instance.guiContainer;
		layoutGO.transform.localPosition = Vector3.zero;
		layoutGO.name = layoutName;
		
		switch (state)
		{
		case LayoutState.COMMON:
			currentCommonLayout = layoutGO.GetComponent< UICommonLayout > ();
			// Each state gets its own z offset (common -0.2, menu -0.1, game 0), so the layers
			// stay apart in depth.
			layoutGO.transform.localPosition = new Vector3 (0f, 0f, -0.2f);
			break;	
		case LayoutState.MENU:
			currentMenuLayout = layoutGO.GetComponent< UIMenuLayout > ();
			layoutGO.transform.localPosition = new Vector3 (0f, 0f, -0.1f);
			break;
		case LayoutState.GAME:
			currentGameLayout = layoutGO.GetComponent< UIGameLayout > ();
			layoutGO.transform.localPosition = new Vector3 (0f, 0f, 0f);
			currentGameLayout.Show ();
			break;
		}
		
		if (onLayoutCreatedEvent != null)
		{
			onLayoutCreatedEvent ();
		}
		
		// Decremented after the callback, so a load started from that callback sees a count of 2
		// at its start. The check after the first yield lets it fetch anyway.
		loadinProgress--;
	}
			
	string GetLayoutFileName (LayoutState state, LayoutType type)
	{
		string stateLower = state.ToString ().ToLower ();
		// If the quality's enum name is High and the call is for iPad3 in state MENU, "menu" gets
		// a capital first letter and the result is "high/iPad3_LayoutMenu".
		return Enum.GetName (typeof (Quality), UpdateManager.AssetsQuality).ToLower () + "/" + type.ToString () + "_Layout" + stateLower [0].ToString ().ToUpper () + stateLower.Substring (1, stateLower.Length - 1);
	}
	
	IEnumerator LoadAllLayouts (LayoutType type)
	{
		// Bundles are loaded one after another, one for each LayoutState value, and each load
		// finishes before the next starts.
		Array states = Enum.GetValues (typeof (LayoutState));
		
		foreach (object state in states)
			yield return StartCoroutine (UpdateManager.instance.LoadBundleCorutine (GetLayoutFileName ((LayoutState)state, type), null));
	}
	
	void UnLoadUnUsed (LayoutType type)
	{	
		Array states = Enum.GetValues (typeof (LayoutState));
		
		foreach (object state in states)
			UpdateManager.instance.UnLoadBundle (GetLayoutFileName ((LayoutState)state, type), false);
	}
}
