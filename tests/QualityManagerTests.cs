using System;
using UnityEngine;
using Xunit;

/// <summary>
/// A ForceQuality pref of -1 (the settings menu and the console write it) forces no quality, and
/// QualityCalculator decides from the device.
/// </summary>
public class QualityManagerTests : IDisposable
{
    private readonly int processors = SystemInfo.processorCount;
    private readonly int memory = SystemInfo.systemMemorySize;

    public QualityManagerTests()
    {
        PlayerLoop.Reset();
    }

    public void Dispose()
    {
        PlayerPrefs.DeleteKey("ForceQuality");
        SystemInfo.processorCount = processors;
        SystemInfo.systemMemorySize = memory;
        PlayerLoop.Reset();
    }

    [Fact]
    public void MinusOneLeavesTheQualityToTheDevice()
    {
        PlayerPrefs.SetInt("ForceQuality", -1);
        SystemInfo.processorCount = 2;
        SystemInfo.systemMemorySize = 2000;
        QualityManager manager = new GameObject("QualityManager").AddComponent<QualityManager>();

        Assert.Equal(Quality.Lo, manager.GameQuality);
        Assert.Equal(Quality.Lo, manager.AssetQuality);
    }
}
