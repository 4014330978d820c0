using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tracker;
using UnityEngine;
using Xunit;

/// <summary>
/// Console jobs the debug manager joins at its start: the benchmarks, run with what the main scene
/// holds for them. The bug tracker the benchmark posts its results to is the start's stand-in, on
/// loopback.
/// </summary>
public class ConsoleJobTests : IDisposable
{
    private readonly TrackerServer tracker = new TrackerServer(Path.Combine(AppContext.BaseDirectory, "TestIssues"), 0);
    private readonly List<string> log = new List<string>();

    public ConsoleJobTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0.5f;
        tracker.Start();
        PlayerLoop.hosts["issues.example"] = tracker.Url;
        GuiScene.MainScene();
        // The console hands on the engine's log.
        DebugConsole.logHandleEvent += Logged;
    }

    private void Logged(string text, string stack, LogType type)
    {
        log.Add(text);
    }

    public void Dispose()
    {
        DebugConsole.logHandleEvent -= Logged;
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0;
        tracker.Dispose();
    }

    // The object benchmark switches each scene object off in turn while it measures the frame time,
    // switches it on again, and posts one row per object to the bug tracker.
    [Fact]
    public void ObjectBenchmarkMeasuresEachObjectAndPostsTheResults()
    {
        var managers = new GameObject("Managers");
        var audio = new GameObject("Audio");
        audio.transform.parent = managers.transform;
        new GameObject("Main Camera").AddComponent<Camera>();

        Assert.Equal("RunBenchmark", DebugConsole.Execute("ObjectBenchmark"));
        GuiScene.RunUntil(() => log.Any(line => line.StartsWith("Bug sending")), 30);

        Assert.StartsWith("ObjBenchamrk ", GuiScene.Part(tracker.Issues.Single(), "title"));
        string results = GuiScene.Part(tracker.Issues[0], "file_log");
        Assert.StartsWith("ObjectBenchmark:", results);
        foreach (string measured in new[] { "Managers", "Audio", "Main Camera", "FileUploader" })
            Assert.Contains("\n" + measured + ";", results);
        Assert.DoesNotContain("\nDebugConsole;", results);
        Assert.True(managers.activeSelf && audio.activeSelf);
        Assert.Contains("Bug sending result: {\"result\":true}", log);
    }
}
