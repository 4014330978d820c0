// Stand-in of the engine's API (no engine runs here, and nothing is drawn): the immediate-mode GUI.
// No OnGUI pass runs, so no control is ever clicked: buttons read false and fields give back what they hold.
namespace UnityEngine {
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12, keyDown = 4, keyUp = 5, mouseDown = 0, mouseUp = 1 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public sealed class Event {
		public static Event current { get; set; } = new Event { type = EventType.Layout };
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public Vector2 mousePosition { get; set; }
		public int button { get; set; }
		public char character { get; set; }
		public bool shift { get; set; }
		public bool control { get; set; }
		public bool alt { get; set; }
		public void Use() => type = EventType.Used;
	}

	public sealed class GUIStyleState {
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public sealed class GUIStyle {
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) {
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
			fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
		}
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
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
		public static bool changed { get; set; }
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		static string focused = "";

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, Texture image) { }
		public static void Box(Rect position, string text) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static bool Button(Rect position, string text) => false;
		public static bool Button(Rect position, string text, GUIStyle style) => false;
		public static bool Toggle(Rect position, bool value, string text) => value;
		public static string TextField(Rect position, string text) => text;
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;
		public static void DragWindow() { }
		public static void DragWindow(Rect position) { }
		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) => focused = name ?? "";
		public static string GetNameOfFocusedControl() => focused;
	}

	public static class GUILayout {
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();
		public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption();
		public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption();
		public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
		public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) => false;
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
		public static string TextField(string text, params GUILayoutOption[] options) => text;
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => text;
		public static string TextArea(string text, params GUILayoutOption[] options) => text;
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => selected;
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => selected;
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
		public static float HorizontalScrollbar(float value, float size, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;
	}
}
