/*
 * Persistent singleton that keeps GUI references and the player's lobby selections, and loads each
 * in-game hero's lobby data package once initial data is ready. StartLoadingRoomLobbyPackages
 * starts a coroutine that waits for the data and managers, sets a pending counter to the number of
 * heroes used in game and requests each package. Every callback decrements the counter and parents
 * the package under this object, and RoomLobbyPackagesLoaded reports when the counter reaches
 * zero. ClearLobbyPackages destroys the loaded objects, and static helpers read portraits, icons
 * and models from loaded packages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GUIManager : PersistentSingleton<GUIManager>
{
    public Camera guiCamera;
    public _GUI._Daikon.Layout.UILayout mainLayout;
    public Transform guiContainer;

    private List<GameObject> _roomLobbyPackageGameObjects;
    private int roomLobbyPackagesToLoad;

    public HeroInitValues SelectedHero;
    public MapType SelectedMapType;
    public DraftType SelectedDraftType;
    public string SelectedMap;

    #region Start

    public bool RoomLobbyPackagesLoaded { get { return roomLobbyPackagesToLoad == 0; } }

    public void Start()
    {
        _roomLobbyPackageGameObjects = new List<GameObject>();
    }

    public void StartLoadingRoomLobbyPackages()
    {
        // Set to 1 before the coroutine runs so RoomLobbyPackagesLoaded stays false while waiting
        // for data; a zero here would report loading as done too early.
        roomLobbyPackagesToLoad = 1;
        StartCoroutine(LoadRoomLobbyPackages());
    }

    private IEnumerator LoadRoomLobbyPackages()
    {
        Debug.Log("Waiting for initdata init");
        // Polls once per frame until the init data, the hero and skill lists and the package and
        // game managers all exist.
        while (InitDataManager.instance == null || !InitDataManager.instance.DataLoaded || InitDataManager.instance.Heroes == null || InitDataManager.instance.Skills == null || DataPackageManager.instance == null || Assets.game.GameManager.instance == null)
        {
            yield return new WaitForEndOfFrame();
        }

        // With three heroes marked isUsedInGame this is 3 and three callbacks bring it to 0; with
        // none it is 0 and loading counts as finished at once.
        roomLobbyPackagesToLoad = InitDataManager.instance.Heroes.Count(p => p.isUsedInGame);
        DownloadRoomLobbyPackages();
    }

    public void ClearLobbyPackages()
    {
        foreach (var roomLobbyPackageGameObject in _roomLobbyPackageGameObjects)
        {
            Destroy(roomLobbyPackageGameObject);
        }
        _roomLobbyPackageGameObjects.Clear();
    }

    private void DownloadRoomLobbyPackages()
    {
        Debug.Log("Loading RoomLobbyPackages");
        foreach (var hero in InitDataManager.instance.Heroes)
        {
            if (hero.isUsedInGame)
            {
                DataPackageManager.instance.TakeLobbyEntityPackage(hero.lobbyDataPackage, RoomLobbyPrefabCallback);
            }
        }
    }
    
    private void RoomLobbyPrefabCallback(EntityLobbyDataPackage data)
    {
        roomLobbyPackagesToLoad--;

        // Parents the package under this object and tracks it so ClearLobbyPackages can destroy it
        // later.
        data.transform.parent = transform;
        _roomLobbyPackageGameObjects.Add(data.gameObject);
    }

    #endregion

    #region RoomLobbyUtil

    /// <summary>
    /// Returns null when the package manager is missing or has no package by that name; the icon
    /// and model getters below behave the same way.
    /// </summary>
    public static Texture2D GetEntityPortrait(string lobbyDataPackageName)
    {
        if (DataPackageManager.instance == null)
        {
            return null;
        }
        var e = DataPackageManager.instance.GetEntityLobbyPackage(lobbyDataPackageName);
        return e == null ? null : e.portait;
    }
    
    public static Texture2D GetEntityIcon(string lobbyDataPackageName)
    {
        if (DataPackageManager.instance == null)
        {
            return null;
        }
        var e = DataPackageManager.instance.GetEntityLobbyPackage(lobbyDataPackageName);
        return e == null ? null : e.icon;
    }
    
    public static GameObject GetLobbyEntityModel(string lobbyDataPackageName)
    {
        if (DataPackageManager.instance == null)
        {
            return null;
        }
        var e = DataPackageManager.instance.GetEntityLobbyPackage(lobbyDataPackageName);
        return e == null ? null : e.skin.gameObject;
    }
    #endregion

    public _GUI._Daikon.Layout.UICommonLayout CommonLayout
    {
        get
        {
            return LayoutManager.instance.currentCommonLayout;
        }
    }

    public _GUI._Daikon.Layout.UIMenuLayout MenuLayout
    {
        get
        {
            return LayoutManager.instance == null ? null : LayoutManager.instance.currentMenuLayout;
        }
    }

    public _GUI._Daikon.Layout.UIGameLayout GameLayout
    {
        get
        {
            return LayoutManager.instance == null ? null : LayoutManager.instance.currentGameLayout;
        }
    }

    public static bool IsHUDShopVisible()
    {
        if (PersistentSingleton<GUIManager>.instance == null ||
            PersistentSingleton<GUIManager>.instance.GameLayout == null ||
            PersistentSingleton<GUIManager>.instance.GameLayout.HUDShop == null)
        {
            return false;
        }
        return PersistentSingleton<GUIManager>.instance.GameLayout.HUDShop.IsVisible;
    }
}
