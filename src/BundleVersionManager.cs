/*
 * Parses a text list of asset bundle versions into a static lookup, and picks an Android texture
 * compression suffix from the GPU name to form the versions file name.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class BundleVersionManager {

	public const string versionsFileName = "versions";

	
	public class AssetVersionData {
		public int assetVersion;
		public string buildVersion;
		public string assetHash;
		public float fileSize;
	}

	
	protected static Dictionary<string, AssetVersionData> assetVersions;

	public static Dictionary<string, AssetVersionData> LoadAssetVersions(string text) {
		assetVersions = new Dictionary<string, AssetVersionData>();

		// Each line reads name:assetVersion:buildVersion, optionally followed by :hash and :size.
		// Lines with fewer than three fields are skipped; a missing or empty hash becomes "NONE"
		// and a missing or empty size 0.
		string[] lines = text.Split(new char[] { '\n' });
		
		foreach (string line in lines) {
			string[] split = line.Split(new char[] { ':' });

			if(split.Length < 3)
				continue;

			// Dictionary.Add throws on a repeated name, and Convert.ToInt32 throws on a
			// non-numeric version.
			assetVersions.Add(split[0], new AssetVersionData() {
				assetVersion = Convert.ToInt32(split[1]),
				buildVersion = split[2],
				assetHash = split.Length< 4 || string.IsNullOrEmpty(split[3]) ? "NONE" : split[3],
				fileSize = split.Length< 5 || string.IsNullOrEmpty(split[4]) ? 0f : float.Parse(split[4])
			});
		}

		return assetVersions;
	}

	public static string GetAndroidAssetCompression() {
		string gpu = SystemInfo.graphicsDeviceName;

		if (gpu.Contains("adreno", true))
			return "ATC";
		if (gpu.Contains("powervr", true))
			return "PVRTC";
		if (gpu.Contains("tegra", true) || gpu.Contains("intel", true))
			return "DXT";

		// An unmatched GPU yields an empty suffix, so the plain versions name is used.
		return string.Empty;
	}

	public static string GetAndroidAssetVersionFileName() {
		return versionsFileName + GetAndroidAssetCompression();
	}
}
