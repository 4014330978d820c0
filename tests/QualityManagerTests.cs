using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The quality forced in the settings (the ForceQuality pref the settings menu and the console
/// write) wins over the device's; -1 forces none and QualityCalculator decides from the device.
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
    public void ForcedQualityWinsAndMinusOneLeavesItToTheDevice()
    {
        PlayerPrefs.SetInt("ForceQuality", (int)Quality.VeryHi);
        QualityManager manager = new GameObject("QualityManager").AddComponent<QualityManager>();

        Assert.True(manager.Inited);
        Assert.Equal(Quality.VeryHi, manager.GameQuality);
        Assert.Equal(Quality.Hi, manager.AssetQuality);
        Assert.Equal((int)Quality.VeryHi, QualitySettings.GetQualityLevel());

        PlayerPrefs.SetInt("ForceQuality", -1);
        SystemInfo.processorCount = 2;
        SystemInfo.systemMemorySize = 2000;
        manager.ReComputeQuality();

        Assert.Equal(Quality.Lo, manager.GameQuality);
        Assert.Equal(Quality.Lo, manager.AssetQuality);
    }
}
