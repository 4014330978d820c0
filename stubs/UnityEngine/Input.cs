// Stand-in of the engine's API (no engine runs here): Input, Screen, SystemInfo and QualitySettings.
// There is no device: the start program or a test sets the touches, mouse and screen size and the scripts
// read them; nothing presses a key or button or moves an axis.
using System;

namespace UnityEngine {
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceType { Desktop = 3 }

	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode {
		Return = 13, Escape = 27, Space = 32,
		Plus = 43, Minus = 45,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		BackQuote = 96,
		A = 97, C = 99, D, E, H = 104, I, J, K, L, P = 112, Q, R, S, W = 119, Z = 122,
		Keypad2 = 258, Keypad4 = 260, Keypad6 = 262, Keypad8 = 264,
		KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9,
		LeftShift = 304
	}

	public static class Input {
		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
		public static string[] joystickNames { get; set; } = new string[0];
		public static string[] GetJoystickNames() => (string[])joystickNames.Clone();

		// No key, button or axis is ever pressed or moved here.
		public static bool GetKey(KeyCode key) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetKeyUp(KeyCode key) => false;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetMouseButtonUp(int button) => false;
		public static bool GetButton(string buttonName) => false;
		public static float GetAxis(string axisName) => 0f;
	}

	public static class Screen {
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 160f;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		/// <summary>
		/// In this stub, resolutions lists only the current size, while Unity lists every
		/// full-screen mode the monitor supports.
		/// </summary>
		public static Resolution[] resolutions => new[] { currentResolution };
		public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
		/// <summary>
		/// This stub ignores preferredRefreshRate, and currentResolution always reports 60 Hz,
		/// whereas Unity passes the requested rate on to the display.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) {
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo {
		public static string deviceModel { get; set; } = "PC";
		public static string deviceName { get; set; } = Environment.MachineName;
		public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
		public static string deviceUniqueIdentifier { get; set; } = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
		public static string operatingSystem { get; set; } = System.Runtime.InteropServices.RuntimeInformation.OSDescription;
		public static int processorCount { get; set; } = Environment.ProcessorCount;
		public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static int graphicsMemorySize { get; set; } = 1024;
		public static string graphicsDeviceName { get; set; } = "Null Device";
		public static int graphicsDeviceVendorID { get; set; }
		public static string graphicsDeviceVersion { get; set; } = "NULL 1.0";
		public static int graphicsShaderLevel { get; set; } = 30;
		public static bool supportsImageEffects { get; set; } = true;
		public static bool supportsRenderTextures { get; set; } = true;
		public static bool supportsShadows { get; set; } = true;
	}

	public static class QualitySettings {
		public static int vSyncCount { get; set; }
		// Nothing renders, so no level changes anything.
		public static void SetQualityLevel(int index) { }
	}

	public static class Handheld {
		/// <summary>
		/// Vibrate does nothing in this stub; in Unity it vibrates a handheld device that supports
		/// it.
		/// </summary>
		public static void Vibrate() { }
	}
}
