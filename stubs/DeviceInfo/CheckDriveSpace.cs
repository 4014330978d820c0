// Stand-in for the device plugin that reports the free storage and memory (CheckDriveSpace), read from
// this machine: the drive that holds Application.persistentDataPath, the memory the runtime may still
// take and the memory this process uses, in megabytes.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public static class CheckDriveSpace
{
	const decimal MB = 1024 * 1024;

	public static decimal getPersistentFreeSpaceInMB()
	{
		return new DriveInfo(Path.GetFullPath(Application.persistentDataPath)).AvailableFreeSpace / MB;
	}

	public static decimal GetFreeRam()
	{
		GCMemoryInfo memory = GC.GetGCMemoryInfo();
		return Math.Round((memory.TotalAvailableMemoryBytes - memory.MemoryLoadBytes) / MB);
	}

	public static decimal GetMemoryUsedByProcess()
	{
		return Math.Round(Process.GetCurrentProcess().WorkingSet64 / MB);
	}
}
