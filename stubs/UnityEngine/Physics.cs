// Stand-in of the engine's API (no engine runs here, and there is no physics engine): colliders as
// boxes around their shapes, which Physics' ray and sphere casts test for real; CharacterController
// moves its transform directly, and Rigidbody holds its flags.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	/// <summary>
	/// Every collider is tested as the box around its shape, so unlike Unity a sphere or character
	/// capsule is hit on a flat box face rather than its curved surface.
	/// </summary>
	public struct RaycastHit {
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Vector2 textureCoord { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;

		// The box, in the collider's own space, around its shape.
		internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);
		public Bounds bounds => LocalBox.Transformed(transform.localToWorldMatrix);
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			Bounds b = bounds;
			if (!b.IntersectRay(ray, out float d) || d > maxDistance) return false;
			Vector3 p = ray.GetPoint(d), rel = p - b.center, size = b.size;
			Vector3 normal = Vector3.zero;
			int axis = 0;
			float best = -1;
			for (int i = 0; i < 3; i++) {
				float f = b.extents[i] > 0 ? Math.Abs(rel[i]) / b.extents[i] : 1f;
				if (f > best) { best = f; axis = i; }
			}
			normal[axis] = rel[axis] >= 0 ? 1 : -1;
			int thin = size.y <= size.x && size.y <= size.z ? 1 : size.z <= size.x ? 2 : 0;
			int u = thin == 0 ? 2 : 0, v = thin == 1 ? 2 : 1;
			hitInfo = new RaycastHit {
				point = p, distance = d, normal = normal, collider = this,
				textureCoord = new Vector2(size[u] > 0 ? (p[u] - b.min[u]) / size[u] : 0, size[v] > 0 ? (p[v] - b.min[v]) / size[v] : 0)
			};
			return true;
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBox => new Bounds(center, size);
	}
	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2f);
	}

	public class CharacterController : Collider {
		public float radius = 0.5f;
		public float height = 2f;
		public Vector3 center;
		internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));

		// Moves at speed (per second) along the ground; there is no gravity to fall with.
		public bool SimpleMove(Vector3 speed) {
			transform.position += new Vector3(speed.x, 0, speed.z) * Time.deltaTime;
			return true;
		}
	}

	public class Rigidbody : Component {
		public bool isKinematic;
		public bool useGravity = true;
	}

	public static class Physics {
		public const int DefaultRaycastLayers = -5;

		static IEnumerable<Collider> Colliders(int layerMask) =>
			Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
		static RaycastHit[] Hits(Ray ray, float maxDistance, int layerMask, float radius) {
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask)) {
				RaycastHit hit;
				if (radius > 0) {
					Bounds b = c.bounds;
					b.Expand(radius * 2f);
					if (!b.IntersectRay(ray, out float d) || d > maxDistance) continue;
					// A sphere cast tests the collider's box grown by radius on each side. Unlike
					// Unity, which reports the contact point and surface normal, the point here is
					// where the ray enters that grown box and the normal is the reversed ray
					// direction.
					hit = new RaycastHit { point = ray.GetPoint(d), distance = d, normal = -ray.direction, collider = c };
				} else if (!c.Raycast(ray, out hit, maxDistance)) continue;
				hits.Add(hit);
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit[] hits = Hits(ray, maxDistance, layerMask, 0f);
			hitInfo = hits.FirstOrDefault();
			return hits.Length > 0;
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layermask = DefaultRaycastLayers) => Hits(new Ray(origin, direction), maxDistance, layermask, 0f);
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Hits(ray, maxDistance, layerMask, radius);
	}
}
