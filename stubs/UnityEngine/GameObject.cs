// Stand-in for Unity's GameObject: its components, activation with the life-cycle messages, tags and Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool active = true, asset, keep; // asset: a prefab root, outside the scene; keep: DontDestroyOnLoad
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			// Every object here gets a RectTransform, while Unity gives a plain Transform to
			// objects outside a UI hierarchy.
			transform = new RectTransform { gameObject = this };
			comps.Add(transform);
			HostLoop.Register(this);
		}

		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent ? transform.parent.gameObject.activeInHierarchy : !asset);
		internal bool InScene => transform.parent ? transform.parent.gameObject.InScene : !asset;

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy)
				Notify(!was);
		}

		// activeInHierarchy of this object and of its active children has changed to on.
		internal void Notify(bool on)
		{
			foreach (var m in comps.OfType<MonoBehaviour>().ToArray())
				m.Activate(on);
			foreach (Transform t in transform)
				if (t.gameObject.active)
					t.gameObject.Notify(on);
		}

		internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(t => t.gameObject.Tree()).Prepend(this);

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
				return transform;
			var c = (Component)Activator.CreateInstance(componentType);
			c.gameObject = this;
			comps.Add(c);
			if (c is TextMesh && !GetComponent<Renderer>())
				AddComponent(typeof(MeshRenderer)); // as Unity's TextMesh requires
			if (c is MonoBehaviour m && activeInHierarchy)
				m.Activate(true);
			return c;
		}
		public Component AddComponent(string className)
		{
			var type = Resources.FindType(className);
			if (type != null)
				return AddComponent(type);
			Debug.LogError("AddComponent: no component type named " + className);
			return null;
		}

		public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
		public Component GetComponent(string type) => comps.FirstOrDefault(c => c.GetType().Name == type);
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().ToArray();
		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
		public Component GetComponentInParent(Type type)
		{
			for (var t = transform; t; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.GetComponent(type) is Component c)
					return c;
			return null;
		}

		public void SendMessage(string methodName, object value = null)
		{
			foreach (var m in comps.OfType<MonoBehaviour>().ToArray())
				m.Call(methodName, value);
		}

		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();

		/// <summary>
		/// This gives a bare object with only the name, whereas Unity adds a mesh filter, a
		/// renderer and a collider for the primitive.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());

		// Active scene objects only; "a/b" finds an active b under an active a.
		public static GameObject Find(string name)
		{
			var parts = name.TrimStart('/').Split('/', 2);
			foreach (var g in HostLoop.Objects())
				if (g.name == parts[0] && g.activeInHierarchy) {
					var t = parts.Length == 1 ? g.transform : g.transform.Find(parts[1]);
					if (t && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
			return null;
		}

		internal override void Kill()
		{
			foreach (Transform t in transform)
				t.gameObject.Kill();
			for (int i = comps.Count - 1; i >= 0; i--)
				comps[i].Kill();
			base.Kill();
			transform.SetParent(null, false);
			HostLoop.Unregister(this);
		}
	}
}
