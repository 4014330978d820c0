// Stand-in of the engine's API (no engine runs here): RectOffset, the four edge offsets of a rectangle
// (the GUI library's padding values are of this type).
namespace UnityEngine {
	[System.Serializable]
	public sealed class RectOffset {
		public RectOffset() { }
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal => left + right;
		public int vertical => top + bottom;
	}
}
