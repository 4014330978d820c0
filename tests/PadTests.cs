using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The pad controller as the input manager enables it once a pad is found: each frame it reads
/// every pad the engine lists.
/// </summary>
public class PadTests : IDisposable
{
    private readonly List<string> exceptions = new List<string>();

    public PadTests()
    {
        PlayerLoop.Reset();
        Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); });
    }

    public void Dispose()
    {
        Application.RegisterLogCallback(null);
        Input.joystickNames = new string[0];
        PlayerLoop.Reset();
    }

    // More pads listed than the controller keeps slots for, as after reconnecting them: the frames
    // run through.
    [Fact]
    public void FivePadsListedAreReadEachFrameWithoutThrowing()
    {
        Input.joystickNames = Enumerable.Repeat("Controller (XBOX 360 For Windows)", 5).ToArray();
        new GameObject("Pad").AddComponent<PadController>().Enable();
        for (int i = 0; i < 3; i++)
            PlayerLoop.RunFrame();

        Assert.Empty(exceptions);
    }
}
