// Stand-in for the CheckDriveSpace device plug-in (free storage and memory of the phone), as
// src/UpdateManager.cs, src/SharedAndroidAssets.cs and src/ConsoleCommands.cs call it. The figures are
// read from this machine through the framework, in MB.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public static class CheckDriveSpace
{
    public static decimal getPersistentFreeSpaceInMB()
    {
        return new DriveInfo(Path.GetFullPath(Application.persistentDataPath)).AvailableFreeSpace / (1024m * 1024m);
    }

    public static long GetFreeRam()
    {
        GCMemoryInfo info = GC.GetGCMemoryInfo();
        return (info.TotalAvailableMemoryBytes - info.MemoryLoadBytes) / (1024 * 1024);
    }

    public static long GetMemoryUsedByProcess()
    {
        return Process.GetCurrentProcess().WorkingSet64 / (1024 * 1024);
    }
}
