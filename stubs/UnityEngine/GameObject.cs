// Stand-in of the engine's API (no engine runs here): GameObject, Component and Behaviour. A GameObject
// holds its Transform first and then the components added to it; activating it wakes its scripts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroyOnLoad;
		internal bool m_AwakePending;
		internal bool m_IsPrefab;
		string m_Name;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			m_Name = name ?? "";
			var t = new Transform();
			t.m_GameObject = this;
			m_Components.Add(t);
			Engine.Register(this);
		}
		internal override string GetName() => m_Name;
		internal override void SetName(string value) { m_Name = value ?? ""; }

		public GameObject gameObject => this;
		public Transform transform => (Transform)m_Components[0];
		/// <summary>
		/// Any string is taken as a tag here; Unity throws a UnityException when the tag is not
		/// defined in its tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy {
			get {
				if (m_Destroyed || !m_ActiveSelf || m_IsPrefab) return false;
				Transform p = transform.m_Parent;
				return p == null || p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value) {
			if (value == m_ActiveSelf || m_Destroyed) return;
			bool before = activeInHierarchy;
			m_ActiveSelf = value;
			Engine.ActiveChanged(this, before);
		}

		// --- Components ---
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType) {
			if (componentType == typeof(Transform)) return null;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			Component c = AttachNew(componentType);
			Engine.Added(this);
			return c;
		}
		internal Component AttachNew(Type componentType) {
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
				throw new ArgumentException("Can't add component '" + componentType.Name + "' because it is abstract or not a Component");
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour mb) Engine.RegisterBehaviour(mb);
			return c;
		}

		internal IEnumerable<Component> Live(Type type) {
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
		}
		public T GetComponent<T>() { foreach (Component c in m_Components) if (!c.m_Destroyed && c is T t) return t; return default(T); }
		public Component GetComponent(Type type) => Live(type).FirstOrDefault();
		public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();

		internal IEnumerable<GameObject> Tree(bool includeInactive) {
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			Transform t = transform;
			for (int i = 0; i < t.m_Children.Count; i++)
				foreach (GameObject go in t.m_Children[i].m_GameObject.Tree(includeInactive)) yield return go;
		}
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) {
			foreach (GameObject go in Tree(includeInactive)) { T c = go.GetComponent<T>(); if (c != null) return c; }
			return default(T);
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.m_Parent)
				if (t.m_GameObject.activeInHierarchy) { T c = t.m_GameObject.GetComponent<T>(); if (c != null) return c; }
			return default(T);
		}

		// The Unity 4 shortcut properties.
		public Renderer renderer => GetComponent<Renderer>();
		public Camera camera => GetComponent<Camera>();

		// --- Messages ---
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			if (!Engine.SendToObject(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// --- Finding ---
		public static GameObject Find(string name) {
			if (name == null) return null;
			if (name.Contains("/")) {
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject root in Engine.AllObjects())
					if (root.transform.m_Parent == null && root.name == parts[0] && root.activeInHierarchy) {
						Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
						if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
					}
				return null;
			}
			foreach (GameObject go in Engine.AllObjects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
		/// <summary>
		/// A tag that is not defined finds nothing here (an empty array, or null below), where
		/// Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.AllObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
		public static GameObject FindGameObjectWithTag(string tag) => Engine.AllObjects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

		public static GameObject CreatePrimitive(PrimitiveType type) {
			var go = new GameObject(type.ToString());
			// The mesh is an empty, named Mesh, unlike the engine's primitives, which carry their
			// built-in geometry.
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			switch (type) {
			case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
			// Every shape but the sphere gets a BoxCollider here; in Unity a capsule or cylinder
			// gets a CapsuleCollider, and a plane or quad a MeshCollider.
			default: go.AddComponent<BoxCollider>(); break;
			}
			return go;
		}
	}

	public class Component : Object {
		internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }
		public bool CompareTag(string tag) => m_GameObject.tag == tag;

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

		public Renderer renderer => GetComponent<Renderer>();
		public Camera camera => GetComponent<Camera>();
		public Collider collider => GetComponent<Collider>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
		public AudioSource audio => GetComponent<AudioSource>();

		public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
	}

	public class Behaviour : Component {
		internal bool m_Enabled = true;
		public bool enabled {
			get => m_Enabled;
			set {
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
			}
		}
	}
}
