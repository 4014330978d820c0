// Stand-in of the engine's API (no engine runs here): SkinQuality, how many bones may move each
// vertex of a skinned mesh.
namespace UnityEngine {
	public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }
}
