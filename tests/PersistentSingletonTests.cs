using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The managers that stay for the whole run (GameStateManager and the other PersistentSingletons):
/// the first one made stays the instance through scene loads, and the copy the next scene brings
/// destroys itself.
/// </summary>
public class PersistentSingletonTests : IDisposable
{
    public PersistentSingletonTests()
    {
        PlayerLoop.Reset();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
    }

    [Fact]
    public void GameStateManagerKeepsItsFirstInstanceAcrossSceneLoads()
    {
        PlayerLoop.RegisterScene("main", () => new GameObject("Managers").AddComponent<GameStateManager>());
        PlayerLoop.RegisterScene("menu", () => new GameObject("Managers").AddComponent<GameStateManager>());
        Application.LoadLevel("main");
        PlayerLoop.RunFrame();
        GameStateManager first = GameStateManager.instance;
        Assert.NotNull(first);

        Application.LoadLevel("menu");
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();

        Assert.Same(first, GameStateManager.instance);
        Assert.Single(Object.FindObjectsOfType<GameStateManager>());
    }
}
