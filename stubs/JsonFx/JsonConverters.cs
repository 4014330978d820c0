// Stand-in for the A* Pathfinding Project's JsonFx type converters (Pathfinding.Serialization):
// vectors as their components, and engine objects as their name and type, found again by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace Pathfinding.Serialization {
	public class VectorConverter : JsonConverter {
		public override bool CanConvert(Type type) => type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4);

		public override Dictionary<string, object> WriteJson(Type type, object value) {
			Vector4 v = value is Vector2 v2 ? new Vector4(v2.x, v2.y, 0, 0) : value is Vector3 v3 ? new Vector4(v3.x, v3.y, v3.z, 0) : (Vector4)value;
			Dictionary<string, object> result = new Dictionary<string, object> { { "x", v.x }, { "y", v.y } };
			if (type != typeof(Vector2)) result["z"] = v.z;
			if (type == typeof(Vector4)) result["w"] = v.w;
			return result;
		}

		public override object ReadJson(Type type, Dictionary<string, object> value) {
			// A missing or null component reads as 0 here, where A*'s converter indexes the key
			// and throws.
			float x = Component(value, "x"), y = Component(value, "y"), z = Component(value, "z");
			if (type == typeof(Vector2)) return new Vector2(x, y);
			if (type == typeof(Vector3)) return new Vector3(x, y, z);
			return new Vector4(x, y, z, Component(value, "w"));
		}

		static float Component(Dictionary<string, object> value, string name) =>
			value.TryGetValue(name, out object v) && v != null ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : 0;
	}

	public class UnityObjectConverter : JsonConverter {
		public override bool CanConvert(Type type) => typeof(UnityEngine.Object).IsAssignableFrom(type);

		public override Dictionary<string, object> WriteJson(Type type, object value) {
			UnityEngine.Object obj = (UnityEngine.Object)value;
			return new Dictionary<string, object> { { "Name", obj.name }, { "Type", obj.GetType().FullName } };
		}

		public override object ReadJson(Type type, Dictionary<string, object> value) {
			string name = value.TryGetValue("Name", out object n) ? (string)n : null;
			Type stored = value.TryGetValue("Type", out object t) && t != null ? typeof(UnityObjectConverter).Assembly.GetType((string)t) ?? typeof(UnityEngine.Object).Assembly.GetType((string)t) : null;
			if (stored == null || !type.IsAssignableFrom(stored)) stored = type;
			if (name == null) return null;
			return Find(name, stored);
		}

		/// <summary>The resource of that name and type, else a loaded object of them; null when there is none.</summary>
		internal static UnityEngine.Object Find(string name, Type type) {
			UnityEngine.Object found = Resources.Load(name, type);
			if (found != null) return found;
			foreach (UnityEngine.Object candidate in Resources.FindObjectsOfTypeAll(type))
				if (candidate.name == name) return candidate;
			return null;
		}
	}
}
