// Stand-in of the engine's API (no engine runs here, and nothing is drawn): the immediate-mode GUI.
// No OnGUI pass runs, so no control is ever clicked: buttons read false and fields give back what they hold.
namespace UnityEngine {
	public enum EventType { KeyDown = 4, Layout = 8, Used = 12, keyDown = 4 }

	public sealed class Event {
		public static Event current { get; set; } = new Event { type = EventType.Layout };
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public void Use() => type = EventType.Used;
	}

	public sealed class GUIStyle {
		public GUIStyle() { }
	}

	public sealed class GUILayoutOption {
		internal GUILayoutOption() { }
	}

	public static class GUIUtility {
		// The system clipboard: no device here, so the text is held in memory.
		public static string systemCopyBuffer { get; set; } = "";
	}

	public static class GUI {
		public delegate void WindowFunction(int id);
		public static bool enabled { get; set; } = true;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static bool Button(Rect position, string text) => false;
		public static string TextField(Rect position, string text) => text;
		public static void DragWindow() { }
		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { }
	}

	public static class GUILayout {
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) => false;
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
		public static string TextField(string text, params GUILayoutOption[] options) => text;
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => text;
		public static string TextArea(string text, params GUILayoutOption[] options) => text;
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => selected;
		public static float HorizontalScrollbar(float value, float size, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
		/// <summary>
		/// The window function is never called here, so nothing inside the window runs, and the
		/// rectangle comes back unchanged; Unity calls it to lay out the window's contents.
		/// </summary>
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;
	}
}
