// Stand-in of the engine's API (no engine runs here, and nothing is drawn): Mesh as a holder of its
// vertex data (bounds, normals and combining computed for real), MeshFilter, BoneWeight, CombineInstance.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public struct BoneWeight {
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
	}

	public struct CombineInstance {
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class Mesh : Object {
		Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		BoneWeight[] m_BoneWeights = new BoneWeight[0];
		Matrix4x4[] m_Bindposes = new Matrix4x4[0];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
		// As in the engine, the arrays are copied in and out.
		public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
		public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
		public Vector2[] uv { get => Copy(m_Uv); set => m_Uv = Copy(value); }
		public BoneWeight[] boneWeights { get => Copy(m_BoneWeights); set => m_BoneWeights = Copy(value); }
		public Matrix4x4[] bindposes { get => Copy(m_Bindposes); set => m_Bindposes = Copy(value); }
		public int[] triangles { get => m_SubMeshes.SelectMany(t => t).ToArray(); set { m_SubMeshes = new List<int[]> { Copy(value) }; RecalculateBounds(); } }
		public int vertexCount => m_Vertices.Length;
		public int subMeshCount {
			get => m_SubMeshes.Count;
			set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); if (value > 0 && value < m_SubMeshes.Count) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); }
		}
		public Bounds bounds { get; set; }

		public void RecalculateBounds() {
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals() {
			var n = new Vector3[m_Vertices.Length];
			foreach (int[] tris in m_SubMeshes)
				for (int i = 0; i + 2 < tris.Length; i += 3) {
					Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
					Vector3 face = Vector3.Cross(b - a, c - a);
					n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
		/// <summary>
		/// Optimize does nothing in this stub; Unity reorders the vertex and index data for
		/// rendering, so vertex and triangle order may change there.
		/// </summary>
		public void Optimize() { }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) {
			var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var subs = new List<int[]>();
			foreach (CombineInstance ci in combine) {
				if (ci.mesh == null) continue;
				Matrix4x4 m = useMatrices ? ci.transform : Matrix4x4.identity;
				int offset = verts.Count;
				verts.AddRange(ci.mesh.m_Vertices.Select(v => m.MultiplyPoint3x4(v)));
				norms.AddRange(ci.mesh.m_Normals.Select(v => m.MultiplyVector(v).normalized));
				uvs.AddRange(ci.mesh.m_Uv);
				subs.Add(ci.mesh.m_SubMeshes[Math.Min(ci.subMeshIndex, ci.mesh.subMeshCount - 1)].Select(i => i + offset).ToArray());
			}
			m_Vertices = verts.ToArray();
			m_Normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
			m_Uv = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0];
			m_SubMeshes = mergeSubMeshes ? new List<int[]> { subs.SelectMany(s => s).ToArray() } : subs;
			RecalculateBounds();
		}
		internal void CopyFrom(Mesh other) {
			m_Vertices = Copy(other.m_Vertices); m_Normals = Copy(other.m_Normals);
			m_Uv = Copy(other.m_Uv);
			m_BoneWeights = Copy(other.m_BoneWeights); m_Bindposes = Copy(other.m_Bindposes);
			m_SubMeshes = other.m_SubMeshes.Select(Copy).ToList();
			bounds = other.bounds;
		}
		internal override Object CloneAsset() { var m = new Mesh(); m.CopyFrom(this); return m; }
	}

	public sealed class MeshFilter : Component {
		[SerializeField] Mesh m_Mesh;
		bool m_Instanced;
		public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }
		// Reading mesh gives this filter its own copy, as the engine does.
		public Mesh mesh {
			get {
				if (!m_Instanced) {
					var copy = new Mesh { name = m_Mesh != null ? m_Mesh.name + " Instance" : "" };
					if (m_Mesh != null) copy.CopyFrom(m_Mesh);
					m_Mesh = copy;
					m_Instanced = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instanced = true; }
		}
	}
}
