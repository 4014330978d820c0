/*
 * Keeps the Unity cache under persistent data in step with a copy in the app's Android OBB
 * directory. CopyFilesFromOBBDirectory restores the cache from the OBB copy, and
 * CopyFilesToOBBDirectory backs it up there. Both copy on background threads with the same
 * recursive copier, which skips files whose size already matches. GetObbPath reaches the Android
 * activity through JNI.
 */
using System.IO;
using System.Linq;
using System.Threading;

using Assets._Debug;

using UnityEngine;

public static class SharedAndroidAssets
{
	/// <summary>
	/// Set to true just before the restore thread starts and back to false when it finishes, so it
	/// reads true while a restore is running.
	/// </summary>
	public static bool FilesAreCopied = false;
	
	public static void CopyFilesFromOBBDirectory()
	{
		string obbpCachepath = GetObbPath() + "/files";
		if (Directory.Exists(obbpCachepath))
		{
			string userCache = Application.persistentDataPath + "/UnityCache";
			
			// Compares only the subfolder names under Shared. If both sides have the same count
			// and every OBB name exists in the user cache, it returns without copying.
			if (Directory.Exists(obbpCachepath + "/Shared") && Directory.Exists(userCache + "/Shared"))
			{			
                var userfiles = new DirectoryInfo(userCache + "/Shared").GetDirectories();
                var obbfiles = new DirectoryInfo(obbpCachepath + "/Shared").GetDirectories();

				if (userfiles.Length == obbfiles.Length)
				{
					bool eq = obbfiles.All(obbFile => userfiles.Any(s => s.Name == obbFile.Name));

					if (eq)
					{
						return;
					}
				}

				// User cache folders with no matching name in the OBB copy are deleted before the
				// restore.
				foreach (var file in userfiles)
				{
					if (obbfiles.All(s => s.Name != file.Name))
					{
						file.Delete(true);
					}
				}
			}

            FilesAreCopied = true;

            // If either Shared folder is missing, no comparison is made and the whole OBB copy is
            // restored.
            var thr = new Thread(() => CopyFilesFromOBBDirectoryWorker(obbpCachepath, userCache)) { Priority = System.Threading.ThreadPriority.Highest };
            thr.Start();
		}

	}

    private static void CopyFilesFromOBBDirectoryWorker(string from, string to)
    {
        CopyFolderContents(from, to);
        FilesAreCopied = false;
    }

	public static void CopyFilesToOBBDirectory()
	{
		// Reads the two characters after "API-" in the OS string as the API level. For example,
		// "API-23" gives 23. Level 20 or below skips the backup.
		string[] os = SystemInfo.operatingSystem.Split(new string[]{"API-"}, System.StringSplitOptions.None);
		if (os.Length < 2) return;
		int a;
		bool r = int.TryParse(string.Empty + os[1][0] + os[1][1], out a);
		if (r && a <= 20) return;

		string obbpCachepath = GetObbPath() + "/files";
		decimal persistentFreeSpaceInMB = CheckDriveSpace.getPersistentFreeSpaceInMB();
		string userCache = Application.persistentDataPath + "/UnityCache";
		bool dirExists = Directory.Exists(obbpCachepath);
		// The backup needs 1500 MB free, or over 1000 MB when an OBB copy already exists. For
		// example, 1200 MB free copies only if the folder exists.
		if (persistentFreeSpaceInMB >= 1500 || (persistentFreeSpaceInMB > 1000 && dirExists))
		{
            var thr = new Thread(() => CopyFilesToOBBDirectoryWorker(userCache, obbpCachepath));
			thr.Start();
		}
	}

    /// <summary>
    /// Deletes the existing OBB copy first, so the backup mirrors the current cache.
    /// </summary>
    private static void CopyFilesToOBBDirectoryWorker(string from, string to)
    {
        if (Directory.Exists(to))
        {
            Directory.Delete(to, true);
        }

        CopyFolderContents(from, to);
    }

	/// <summary>
	/// Calls getObbDir on the current UnityPlayer activity and returns its path.
	/// </summary>
	private static string GetObbPath()
	{
		AndroidJavaClass up = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject obbDir = currentActivity.Call<AndroidJavaObject>("getObbDir");
		return obbDir.Call<string>("getPath");
	}

	private static void ExecuteCommand(string command)
	{
		AndroidJavaObject runtimeObject = new AndroidJavaClass("java.lang.Runtime").CallStatic<AndroidJavaObject>("getRuntime");
		AndroidJavaObject process = runtimeObject.Call<AndroidJavaObject>("exec", command);
	}

	/// <summary>
	/// Both paths get a trailing slash. A missing source returns true without doing anything.
	/// </summary>
	private static bool CopyFolderContents(string SourcePath, string DestinationPath)
	{
		SourcePath = SourcePath.EndsWith(@"/") ? SourcePath : SourcePath + "/";
		DestinationPath = DestinationPath.EndsWith(@"/") ? DestinationPath : DestinationPath + "/";
		
		try
		{
			if (Directory.Exists(SourcePath))
			{
				if (Directory.Exists(DestinationPath) == false)
				{
					Directory.CreateDirectory(DestinationPath);
				}
				
				foreach (string fls in Directory.GetFiles(SourcePath))
				{
					FileInfo flinfo = new FileInfo(fls);
					string file = string.Format("{0}/{1}", DestinationPath, flinfo.Name);
					// A file is copied only when it is missing at the destination or its byte
					// length differs. Same-size changed files are not copied.
					if (!File.Exists(file) || flinfo.Length != new FileInfo(file).Length)
					{
						flinfo.CopyTo(string.Format("{0}/{1}", DestinationPath, flinfo.Name), true);
					}
				}
				
				foreach (string drs in Directory.GetDirectories(SourcePath))
				{
					DirectoryInfo drinfo = new DirectoryInfo(drs);
					// Recurses into each subfolder and stops at the first one that fails.
					if (CopyFolderContents(drs, DestinationPath + drinfo.Name) == false)
					{
						return false;
					}
				}
			}
			
			return true;
		}
		catch (System.Exception ex)
		{
			DebugManager.LogError("[OBB] exception: " + ex);
			return false;
		}
	}

	public static void ClearCache()
	{
		var obbCache = SharedAndroidAssets.GetObbPath() + "/files";

		if (Directory.Exists(obbCache))
			Directory.Delete(obbCache, true);
	}
}
