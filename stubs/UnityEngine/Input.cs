// Stand-in of the engine's API (no engine runs here): Input, Screen, SystemInfo and QualitySettings.
// There is no device: the start program or a test sets the state (keys, buttons, axes, touches, mouse,
// screen size) and the scripts read it; a key set down this frame reads as GetKeyDown for one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode {
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
		JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
		JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
	}

	public static class Input {
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
		static readonly HashSet<string> buttons = new HashSet<string>(), lastButtons = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		// --- Set by the start program or a test ---
		public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
		public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
		public static void SetButton(string buttonName, bool down) { if (down) buttons.Add(buttonName); else buttons.Remove(buttonName); }
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;
		internal static void EndFrame() {
			lastKeys.Clear(); lastKeys.UnionWith(keys);
			lastButtons.Clear(); lastButtons.UnionWith(buttons);
		}

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static Vector3 acceleration { get; set; }
		public static string inputString { get; set; } = "";
		public static string[] joystickNames { get; set; } = new string[0];
		public static string[] GetJoystickNames() => (string[])joystickNames.Clone();

		public static bool anyKey => keys.Count > 0;
		public static bool anyKeyDown => keys.Any(k => !lastKeys.Contains(k));
		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !lastKeys.Contains(key);
		public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && lastKeys.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
		public static bool GetButtonDown(string buttonName) => buttons.Contains(buttonName) && !lastButtons.Contains(buttonName);
		public static bool GetButtonUp(string buttonName) => !buttons.Contains(buttonName) && lastButtons.Contains(buttonName);
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);
		public static void ResetInputAxes() { keys.Clear(); buttons.Clear(); axes.Clear(); }
	}

	public static class Screen {
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 160f;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool showCursor { get; set; } = true;
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[] { currentResolution };
		public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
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
		public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName.GetHashCode().ToString("x8");
		public static string operatingSystem { get; set; } = System.Runtime.InteropServices.RuntimeInformation.OSDescription;
		public static int processorCount { get; set; } = Environment.ProcessorCount;
		public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static int graphicsMemorySize { get; set; } = 1024;
		public static string graphicsDeviceName { get; set; } = "Null Device";
		public static string graphicsDeviceVendor { get; set; } = "";
		public static int graphicsDeviceVendorID { get; set; }
		public static int graphicsDeviceID { get; set; }
		public static string graphicsDeviceVersion { get; set; } = "NULL 1.0";
		public static int graphicsShaderLevel { get; set; } = 30;
		public static bool supportsImageEffects { get; set; } = true;
		public static bool supportsRenderTextures { get; set; } = true;
		public static bool supportsShadows { get; set; } = true;
		public static bool supportsVibration { get; set; }
	}

	public static class QualitySettings {
		static int level;
		public static string[] names { get; set; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int vSyncCount { get; set; }
		public static int antiAliasing { get; set; }
		public static float shadowDistance { get; set; } = 150f;
		public static int GetQualityLevel() => level;
		public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Mathf.Clamp(index, 0, names.Length - 1);
	}

	public static class Handheld {
		public static void Vibrate() { }
	}
}
