// Stand-in of the engine's API (no engine runs here): Object, the base of everything the engine owns.
// A destroyed Object compares equal to null and converts to false; Instantiate clones a GameObject
// hierarchy with its components' serialized field values, references inside the clone remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum Space { World, Self }
	public enum PrimitiveType { Sphere, Cube = 3 }

	public class Object {
		static int nextInstanceId;
		readonly int m_InstanceID = System.Threading.Interlocked.Increment(ref nextInstanceId);
		internal bool m_Destroyed;
		string m_Name = "";

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		static bool IsDead(Object o) => (object)o == null || o.m_Destroyed;
		public static bool operator ==(Object x, Object y) {
			bool xn = (object)x == null, yn = (object)y == null;
			if (xn && yn) return true;
			if (yn) return x.m_Destroyed;
			if (xn) return y.m_Destroyed;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => !IsDead(exists);
		public override bool Equals(object other) {
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}
		public override int GetHashCode() => m_InstanceID;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		// --- Destroying ---
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) {
			if (!IsDead(obj)) Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyObject(Object obj) => Destroy(obj, 0f);
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// This stub ignores allowDestroyingAssets, so assets are destroyed like any other object;
		/// Unity refuses to destroy an asset unless this is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
			if (!IsDead(obj)) Engine.DestroyNow(obj);
		}
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// This stub marks the root of whatever object is passed in, while Unity only keeps a
			// root GameObject or a component on one and warns for the others.
			if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// --- Finding ---
		public static Object[] FindObjectsOfType(Type type) => Engine.FindObjects(type, false);
		public static T[] FindObjectsOfType<T>() where T : Object => (T[])Engine.FindObjects(typeof(T), false);
		public static Object FindObjectOfType(Type type) { Object[] all = Engine.FindObjects(type, false); return all.Length > 0 ? all[0] : null; }
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		// --- Cloning ---
		public static Object Instantiate(Object original) => Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);

		// A copy of an asset (not a GameObject or a Component); the data holders override it to copy their contents.
		internal virtual Object CloneAsset() {
			var copy = (Object)Activator.CreateInstance(GetType(), true);
			CopyFields(this, copy, null);
			return copy;
		}

		static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
			if (IsDead(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) {
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			Engine.SuspendAwake();
			try {
				clone = CloneTree(source, null, map);
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Component && !(pair.Key is Transform))
						CopyFields(pair.Key, pair.Value, map);
				clone.name = source.name + "(Clone)";
				clone.transform.position = position ?? source.transform.position;
				clone.transform.rotation = rotation ?? source.transform.rotation;
			} finally {
				Engine.ResumeAwake();
			}
			return original is GameObject ? clone : map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map) {
			var go = new GameObject(src.name) { m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, layer = src.layer, isStatic = src.isStatic };
			Transform st = src.transform, t = go.transform;
			map[src] = go;
			map[st] = t;
			t.SetParent(parent, false);
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in src.m_Components.ToArray()) {
				if (c is Transform || IsDead(c)) continue;
				Component nc = go.AttachNew(c.GetType());
				if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
				map[c] = nc;
			}
			Engine.Added(go);
			for (int i = 0; i < st.childCount; i++)
				CloneTree(st.GetChild(i).gameObject, t, map);
			return go;
		}

		// Copies the fields the engine would serialize: for the scripts, public or [SerializeField] fields of
		// serializable types (Objects are shared or remapped into the clone, arrays, lists and [Serializable]
		// classes are copied); for the engine's own data holders, every field below the object model.
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
			for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType) {
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (CopyValue(f.GetValue(src), map, 0, engineType, out object v))
						f.SetValue(dst, v);
				}
			}
		}

		static bool CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engineType, out object result) {
			result = v;
			// Here a null field stays null in the clone, while Unity's serializer turns a null
			// string into an empty one and a null [Serializable] class field into a new default
			// instance.
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return true;
			if (v is Object o) { if (map != null && map.TryGetValue(o, out Object m)) result = m; return true; }
			Type t = v.GetType();
			if (t.IsValueType) return true;
			if (v is Array a) {
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					if (CopyValue(a.GetValue(i), map, depth + 1, engineType, out object e)) copy.SetValue(e, i);
				result = copy;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
					list.Add(CopyValue(item, map, depth + 1, engineType, out object e) ? e : null);
				result = list;
				return true;
			}
			// This stub stops nesting [Serializable] classes after seven levels, where Unity's
			// serializer allows ten.
			if (!engineType && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && depth < 7) {
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
							&& CopyValue(f.GetValue(v), map, depth + 1, false, out object fv))
							f.SetValue(copy, fv);
				result = copy;
				return true;
			}
			return false;
		}
	}

	public class ScriptableObject : Object {
		public static ScriptableObject CreateInstance(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.SendMessage(so, "Awake", null);
			Engine.SendMessage(so, "OnEnable", null);
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
	}
}
