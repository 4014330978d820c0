// Stand-in of the engine's API (no engine runs here, and nothing is drawn): Camera with its real
// projection math, the renderers, Material and Shader as holders of their properties, lights and the
// render and lightmap settings, Graphics and Gizmos.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	[Flags] public enum DepthTextureMode { Depth = 1 }

	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public Rect rect = new Rect(0, 0, 1, 1);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0.02f);
		public int cullingMask = -1;
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode;
		float m_Aspect = -1f;
		Matrix4x4? m_Projection;

		public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
		public static Camera current { get; internal set; }
		public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray();

		[Obsolete] public bool isOrthoGraphic { get => orthographic; set => orthographic = value; }
		[Obsolete] public float fov { get => fieldOfView; set => fieldOfView = value; }

		int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public Rect pixelRect {
			get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
			set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
		}
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public float aspect {
			get => m_Aspect > 0 ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
			set => m_Aspect = value;
		}

		public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
		public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
		public Matrix4x4 projectionMatrix {
			get => m_Projection ?? (orthographic
				? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
				: Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
			set => m_Projection = value;
		}

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
			float w = clip.w != 0 ? clip.w : 1f;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
			Vector3 cam = orthographic
				? new Vector3(x * orthographicSize * aspect, y * orthographicSize, -position.z)
				: new Vector3(x * position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * aspect, y * position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), -position.z);
			return cameraToWorldMatrix.MultiplyPoint3x4(cam);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position) {
			Rect r = pixelRect;
			return new Vector3(r.width != 0 ? (position.x - r.x) / r.width : 0, r.height != 0 ? (position.y - r.y) / r.height : 0, position.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 position) {
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
		public Ray ViewportPointToRay(Vector3 position) {
			if (orthographic) {
				Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
				return new Ray(origin, transform.forward);
			}
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

		/// <summary>
		/// Render does nothing here, and SetReplacementShader ignores its arguments. In Unity,
		/// Render draws the camera's view into targetTexture or to the screen, and
		/// SetReplacementShader makes the camera draw with the given shader, chosen by tag.
		/// </summary>
		public void Render() { }
		public void SetReplacementShader(Shader shader, string replacementTag) { }
		public void CopyFrom(Camera other) {
			CopyFields(other, this, null);
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}
	}

	public class Renderer : Component {
		[SerializeField] Material[] m_Materials = new Material[0];
		bool m_Instanced;
		public bool enabled = true;
		public bool castShadows = true;

		public Material sharedMaterial {
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
		// Reading material (or materials) gives this renderer its own copies, as the engine does.
		public Material material { get => materials.FirstOrDefault(); set { sharedMaterial = value; m_Instanced = true; } }
		public Material[] materials {
			get {
				if (!m_Instanced) {
					for (int i = 0; i < m_Materials.Length; i++)
						if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
					m_Instanced = true;
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; m_Instanced = true; }
		}

		internal virtual Mesh RenderedMesh => GetComponent<MeshFilter>()?.sharedMesh;
		public Bounds bounds => RenderedMesh == null ? new Bounds(transform.position, Vector3.zero) : RenderedMesh.bounds.Transformed(transform.localToWorldMatrix);
		// Seen when enabled on an active object whose bounds' centre is in front of an enabled camera and inside its view.
		public bool isVisible {
			get {
				if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
				Vector3 c = bounds.center;
				foreach (Camera cam in Camera.allCameras) {
					Vector3 v = cam.WorldToViewportPoint(c);
					if (v.z > 0 && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1 && (cam.cullingMask & (1 << gameObject.layer)) != 0) return true;
				}
				return false;
			}
		}
	}

	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }
	public class TrailRenderer : Renderer {
		public float time = 5f;
	}
	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();
		internal override Mesh RenderedMesh => sharedMesh;
		public void SetBlendShapeWeight(int index, float value) => blendShapeWeights[index] = value;
		/// <summary>
		/// BakeMesh copies sharedMesh unchanged, so the weights stored by SetBlendShapeWeight and
		/// the bones have no effect. Unity bakes the current skinned pose and blend shapes. With no
		/// sharedMesh, the given mesh is left as it was.
		/// </summary>
		public void BakeMesh(Mesh mesh) { if (sharedMesh != null) mesh.CopyFrom(sharedMesh); }
	}

	public class Material : Object {
		Shader m_Shader;
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		readonly HashSet<string> keywords = new HashSet<string>();

		public Material(Shader shader) {
			m_Shader = shader;
			name = shader != null ? shader.name : "";
			// Every material made from a shader starts with _Color and _MainTex, whatever the
			// shader. HasProperty knows only properties set here or later. In Unity, a material's
			// properties come from its shader.
			properties["_Color"] = Color.white;
			properties["_MainTex"] = null;
		}
		public Material(Material source) {
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}
		internal override Object CloneAsset() => new Material(this);

		public Shader shader { get => m_Shader; set => m_Shader = value; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
		public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); keywords.UnionWith(value); } }

		public bool HasProperty(string propertyName) => properties.ContainsKey(propertyName);
		T Get<T>(string propertyName) => properties.TryGetValue(propertyName, out object v) && v is T t ? t : default(T);
		public void SetFloat(string propertyName, float value) => properties[propertyName] = value;
		public float GetFloat(string propertyName) => Get<float>(propertyName);
		public void SetColor(string propertyName, Color color) => properties[propertyName] = color;
		public Color GetColor(string propertyName) => properties.TryGetValue(propertyName, out object v) && v is Vector4 x ? (Color)x : Get<Color>(propertyName);
		public void SetVector(string propertyName, Vector4 vector) => properties[propertyName] = vector;
		public Vector4 GetVector(string propertyName) => properties.TryGetValue(propertyName, out object v) && v is Color c ? (Vector4)c : Get<Vector4>(propertyName);
		public void SetMatrix(string propertyName, Matrix4x4 matrix) => properties[propertyName] = matrix;
		public void SetTexture(string propertyName, Texture texture) => properties[propertyName] = texture;
		/// <summary>
		/// An integer ID is stored under its decimal text, so a texture set by ID is not found by
		/// its property name, or the other way round. In Unity, an ID from Shader.PropertyToID and
		/// its name refer to the same property.
		/// </summary>
		public void SetTexture(int nameID, Texture texture) => SetTexture(nameID.ToString(), texture);
		public Texture GetTexture(string propertyName) => Get<Texture>(propertyName);
		public Texture GetTexture(int nameID) => GetTexture(nameID.ToString());
		public void SetTextureOffset(string propertyName, Vector2 offset) => properties[propertyName + "_Offset"] = offset;
		public Vector2 GetTextureOffset(string propertyName) => Get<Vector2>(propertyName + "_Offset");
		public void SetTextureScale(string propertyName, Vector2 scale) => properties[propertyName + "_Scale"] = scale;
		public Vector2 GetTextureScale(string propertyName) => properties.TryGetValue(propertyName + "_Scale", out object v) ? (Vector2)v : Vector2.one;
		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public void CopyPropertiesFromMaterial(Material mat) {
			m_Shader = mat.m_Shader;
			properties.Clear();
			foreach (var p in mat.properties) properties[p.Key] = p.Value;
			shaderKeywords = mat.shaderKeywords;
		}
	}

	public sealed class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		static readonly HashSet<string> globalKeywords = new HashSet<string>();

		Shader() { }
		// Every shader is found (there is no build to leave one out); the same name gives the same Shader.
		public static Shader Find(string name) {
			if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
		public static int globalMaximumLOD { get; set; } = -1;

		public static void SetGlobalFloat(string propertyName, float value) => globals[propertyName] = value;
		public static void SetGlobalVector(string propertyName, Vector4 vec) => globals[propertyName] = vec;
		public static void SetGlobalTexture(string propertyName, Texture tex) => globals[propertyName] = tex;
		public static void SetGlobalMatrix(string propertyName, Matrix4x4 mat) => globals[propertyName] = mat;
		public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
		public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
	}

	public class Light : Behaviour {
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public sealed class LightProbes : Object {
		[Obsolete] public float[] coefficients { get; set; } = new float[0];
	}
	public sealed class LightmapData {
		public Texture2D lightmapFar { get; set; }
		public Texture2D lightmapNear { get; set; }
	}
	public static class LightmapSettings {
		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
		public static LightProbes lightProbes { get; set; }
	}

	public static class RenderSettings {
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	// Nothing is drawn: Blit copies the pixels the textures hold.
	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null, -1);
		public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, mat, -1);
		/// <summary>
		/// mat and pass are ignored, and the pixels are copied with nearest-sample scaling. Unity
		/// draws the source through the material's shader pass. When neither dest nor
		/// RenderTexture.active is set, or the source holds no pixels, nothing happens.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) {
			RenderTexture target = dest ?? RenderTexture.active;
			Color[] from = (source as Texture2D)?.m_Pixels ?? (source as RenderTexture)?.m_Pixels;
			if (target == null || from == null) return;
			for (int y = 0; y < target.height; y++)
				for (int x = 0; x < target.width; x++)
					target.m_Pixels[y * target.width + x] = from[(y * source.height / target.height) * source.width + x * source.width / target.width];
		}
	}

	public static class Gizmos {
		public static Color color { get; set; } = Color.white;
		/// <summary>
		/// These draw calls do nothing here, while Unity draws gizmos in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public sealed class Terrain : Behaviour {
	}
}
