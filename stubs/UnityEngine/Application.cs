// Stand-in of the engine's API (no engine runs here): Application (paths, platform, scene loading,
// quitting, the log callback), Time, Debug (to the console and the log callback) and PlayerPrefs (kept in
// a file under Application.persistentDataPath). The paths come from settable properties, defaulting to
// folders under $PLAYER_DATA_DIR, or under the working directory when that is not set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine {
	public enum RuntimePlatform {
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
		WP8Player = 21
	}
	public enum NetworkReachability { ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage {
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown, Hungarian = Hugarian
	}
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum ThreadPriority { Normal = 2, High = 4 }

	public class UnityException : Exception {
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback logCallback;
		[ThreadStatic] static bool inLogCallback;
		static string m_DataPath, m_PersistentDataPath, m_TemporaryCachePath, m_StreamingAssetsPath;

		static string Root => Environment.GetEnvironmentVariable("PLAYER_DATA_DIR") ?? Directory.GetCurrentDirectory();
		static string Folder(string path) { Directory.CreateDirectory(path); return path; }
		public static string dataPath { get => Folder(m_DataPath ?? Path.Combine(Root, "Data")); set => m_DataPath = value; }
		public static string persistentDataPath { get => Folder(m_PersistentDataPath ?? Path.Combine(Root, "PersistentData")); set => m_PersistentDataPath = value; }
		public static string temporaryCachePath { get => Folder(m_TemporaryCachePath ?? Path.Combine(Root, "Cache")); set => m_TemporaryCachePath = value; }
		public static string streamingAssetsPath { get => m_StreamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets"); set => m_StreamingAssetsPath = value; }

		/// <summary>
		/// Settable here and defaulting to the player of the host operating system; Unity's
		/// Application.platform can only be read.
		/// </summary>
		public static RuntimePlatform platform { get; set; } =
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
			RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		/// <summary>
		/// Settable here and false unless set; Unity's isEditor is read-only and true only inside
		/// the editor.
		/// </summary>
		public static bool isEditor { get; set; }
		public static bool isPlaying => true;
		/// <summary>
		/// Reports a local-area connection unless set, where Unity reads the device's actual
		/// network state.
		/// </summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } =
			Enum.TryParse(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "iv" ? "English" : CultureInfo.CurrentUICulture.Parent.EnglishName, out SystemLanguage l) ? l : SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static void Quit() => PlayerLoop.quitRequested = true;
		/// <summary>
		/// Only logs the address; Unity opens it with the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		public static void CaptureScreenshot(string filename, int superSize) {
			// Nothing is drawn here: the screenshot is a blank image of the screen's size.
			string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
			File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
		}

		// --- Scenes (registered with PlayerLoop.RegisterScene); a load happens at the start of the next frame ---
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";
		public static void LoadLevel(int index) => Engine.QueueLoad(index, false);
		public static void LoadLevel(string name) => Engine.QueueLoad(name, false);
		public static void LoadLevelAdditive(string name) => Engine.QueueLoad(name, true);
		public static AsyncOperation LoadLevelAsync(string name) => Engine.QueueLoad(name, false);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => Engine.QueueLoad(name, true);

		// --- Log callback: one handler at a time, as in the engine ---
		public static void RegisterLogCallback(LogCallback handler) => logCallback = handler;
		internal static void CallLogCallback(string condition, string stackTrace, LogType type) {
			LogCallback handler = logCallback;
			if (handler == null || inLogCallback) return;
			inLogCallback = true;
			try { handler(condition, stackTrace, type); }
			catch (Exception e) { Console.Error.WriteLine("Exception in the log callback: " + e); }
			finally { inLogCallback = false; }
		}
	}

	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float realtimeSinceStartup => PlayerLoop.Clock();
		internal static float levelLoadTime;
		public static float timeSinceLevelLoad => time - levelLoadTime;
	}

	public static class Debug {
		static void Write(LogType type, object message, string stackTrace) {
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log) Console.Out.WriteLine(text);
			else Console.Error.WriteLine(type + ": " + text);
			Application.CallLogCallback(text, stackTrace ?? (type == LogType.Log ? "" : new System.Diagnostics.StackTrace(2, true).ToString()), type);
		}
		public static void Log(object message) => Write(LogType.Log, message, null);
		/// <summary>
		/// The context object is ignored here, as in each overload below that takes one; Unity uses
		/// it to select that object when the message is clicked in the editor's Console.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, message, null);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

		// Nothing is drawn, and there is no editor to pause.
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void Break() { }
		public static void DebugBreak() { }
	}

	// Kept in PlayerPrefs.json under Application.persistentDataPath, written by Save and on quitting.
	public static class PlayerPrefs {
		static Dictionary<string, string> values;
		static string loadedFrom;
		static readonly object gate = new object();

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, string> Store {
			get {
				string path = FilePath;
				if (values == null || loadedFrom != path) {
					values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
					loadedFrom = path;
				}
				return values;
			}
		}
		static void Set(string key, string value) { lock (gate) Store[key] = value; }
		static string Get(string key, char kind) {
			lock (gate) return Store.TryGetValue(key, out string v) && v.Length > 1 && v[0] == kind ? v.Substring(2) : null;
		}

		public static void SetInt(string key, int value) => Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));
		public static void SetFloat(string key, float value) => Set(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture));
		public static void SetString(string key, string value) => Set(key, "s:" + value);
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Get(key, 's') ?? defaultValue;
		public static bool HasKey(string key) { lock (gate) return Store.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (gate) Store.Remove(key); }
		public static void DeleteAll() { lock (gate) Store.Clear(); }
		public static void Save() {
			lock (gate) {
				if (values == null) return;
				Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
				File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
			}
		}
	}
}
