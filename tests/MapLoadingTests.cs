using System;
using System.Collections.Generic;
using System.IO;
using Assets.maps;
using UnityEngine;
using Xunit;

/// <summary>
/// A match's map as the loading state asks MapManager for it: the map's bundles are the files of
/// its base folder in the updater's list, its scene loads, and the map reports itself loaded.
/// </summary>
public class MapLoadingTests : IDisposable
{
    private readonly string shippedDataFile = InitDataManager.InitDataJsonFileName;

    public MapLoadingTests()
    {
        PlayerLoop.Reset();
        InitDataManager.InitDataJsonFileName = Path.Combine(AppContext.BaseDirectory, "initData.json");
        new GameObject("BuildInfo").AddComponent<BuildInfo>().version = "1.0";
        new GameObject("LanguageManager").AddComponent<Assets._Manager.LanguageManager>();
        new GameObject("InitDataManager").AddComponent<InitDataManager>().LoadDataFromJson();
        // The updater as the main scene finds it: its lists done, its own start long over.
        var updater = new GameObject("UpdateManager");
        updater.SetActive(false);
        UpdateManager update = updater.AddComponent<UpdateManager>();
        update.guiContainers = new List<GameObject>();
        update.enabled = false;
        updater.SetActive(true);
        update.AllCachedBundles.Add("Icons.unity3d");
        update.AllCachedBundles.Add("hi/arena/3x3_arena_pvp.unity3d\r");
        new GameObject("MapManager").AddComponent<MapManager>().maps = new[]
        {
            new Map { mapName = "3x3_arena_pvp", mapSceneName = "3x3_arena_pvp", mapType = MapType.Map3x3, gameMode = GameMode.Classic }
        };
        PlayerLoop.RunFrame();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        InitDataManager.InitDataJsonFileName = shippedDataFile;
    }

    [Fact]
    public void MapLoadsItsSceneFromTheBundlesOfItsFolder()
    {
        bool finished = false;
        MapManager.instance.onLoadMapFinished += () => finished = true;
        MapManager.instance.LoadMap("3x3_arena_pvp");
        for (int i = 0; i < 10 && !finished; i++)
        {
            PlayerLoop.RunFrame();
        }

        Assert.True(finished);
        Assert.True(MapManager.instance.IsMapLoaded);
        Assert.Equal("3x3_arena_pvp", StaticObjectsManager.CurrentMainSceneName);
    }
}
