/*
 * Groups the unload steps run around switching between the menu and a game. Every method ends with
 * Resources.UnloadUnusedAssets, which frees assets that nothing references. In all but
 * ClearAfterLoadingMain it follows manager calls that release lobby, gameplay, texture, map or
 * loader data, so those assets can be freed in the same pass.
 */
using Assets.game;
using Assets.maps;
using UnityEngine;

public static class MemoryManager
{
    public static void ClearBeforeLoadingGame()
    {
        Singleton<DataPackageManager>.instance.UnloadLobbyData(true);

        Singleton<TextureManager>.instance.UnloadTexturesFromIconsBundle();
        Resources.UnloadUnusedAssets();
    }

    public static void ClearAfterLoadedGame()
    {
        PersistentSingleton<GUIManager>.instance.ClearLobbyPackages();
        Singleton<DataPackageManager>.instance.UnloadLobbyData(false); //all unloads menus
        Resources.UnloadUnusedAssets();
    }

    public static void ClearBeforeLoadingMain()
    {
        Singleton<DataPackageManager>.instance.UnloadGameplayData();

        Singleton<DataLoader>.instance.ClearMemory(true);
        Singleton<TextureManager>.instance.ClearDictionaries();

        Singleton<MapManager>.instance.UnloadBundles();
        Resources.UnloadUnusedAssets();
    }

    public static void ClearAfterLoadingMain()
    {
        Resources.UnloadUnusedAssets();
    }
}
